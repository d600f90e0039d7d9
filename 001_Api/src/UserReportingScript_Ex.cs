using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

/// <summary>
/// Sends user reports of server errors through Unity's user reporting client.
/// </summary>
public class UserReportingScript_Ex : Singleton<UserReportingScript_Ex>
{
	/// <summary>
	/// Only server failures (HTTP 5xx) are reported; the game handles the other errors itself.
	/// </summary>
	public bool CheckCanSendReportCode(int responseCode)
	{
		return responseCode >= 500 && responseCode < 600;
	}

	public void CreateUserReport(string summary, string category, string body)
	{
		UnityUserReporting.CurrentClient.CreateUserReport(report =>
		{
			report.Summary = summary;
			report.Dimensions.Add(new UserReportNamedValue("Category", category));
			report.Fields.Add(new UserReportNamedValue("Description", body));
			UnityUserReporting.CurrentClient.SendUserReport(report, (success, sentReport) =>
			{
				Debug.Log(success ? "User report sent: " + summary : "User report not sent: " + summary);
			});
		});
	}
}
