/*
 * Reply with response text and a slash-separated cycle string.
 */
using System;

namespace Api {
  [Serializable]
  public class AutoHWMapAltResponse : ApiError {
    public string response = "";
    public string cycles_done = "";

    public int AllCyclesCount
    {
      get
      {
        // Total after the slash: "3/10" gives 10, and a value with no slash or a non-number gives
        // 0.
        string[] parts = cycles_done.Split('/');
        if (parts.Length > 1 && int.TryParse(parts[1], out int result)) return result;
        return 0; 
      }
    }
  }
}
