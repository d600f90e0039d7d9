/*
 * Fetches AR access status, reading the whole payload as AccessStatus.
 */
using Api.Types;

namespace Api {
  class ArApi {
    
    public static void GetAccess(
      System.Action<AccessStatus> callback
    ) {
      Api.ApiHelper.Get<AccessStatus>("panel/ar/access", callback, "");
    }

  }
}
