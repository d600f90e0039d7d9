/*
 * On Start, calls UnityUserReporting.Configure only when no current client is set yet.
 */
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

public class UserReportingConfigureOnly : MonoBehaviour
{
  private void Start()
  {
    if (UnityUserReporting.CurrentClient != null)
      return;
    UnityUserReporting.Configure();
  }
}
