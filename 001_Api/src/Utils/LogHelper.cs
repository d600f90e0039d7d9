/*
 * Logs HTTP traffic and collects Unity console output for error reporting. ProcessResponse turns a
 * finished UnityWebRequest's relative URL, request body and response text into one console line,
 * and sends failures to Unity User Reporting as error events. Init subscribes to
 * Application.logMessageReceived, so most console messages, those lines included, are appended to
 * the shared logs buffer. SendCurrentLogsToSoroban passes that buffer to ErrorApi.Save, and DeInit
 * unsubscribes. SendUserReportToSoroban builds a user report from a failed request when
 * UserReportingScript_Ex accepts its response code.
 */
using System.Collections.Generic;
using System.Text;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.Networking;

namespace Utils
{
    public static class LogHelper
    {
        /// <summary>
        /// Relative URLs whose request bodies are logged as "Disabled" instead of their content.
        /// </summary>
        static readonly List<string> disabledLogs = new List<string>()
        {
            "panel/error/save"
        };

        /// <summary>
        /// Extension for a completed request. When goodResponse is false, the response text is also
        /// sent as an error event, and the authorization note is added outside the editor too.
        /// </summary>
        public static void ProcessResponse(this UnityWebRequest req, bool goodResponse = true)
        {
            var responseData = string.Empty;

            try
            {
                // Text is not read from asset bundle handlers. For them responseData stays empty
                // unless the authorization note is appended, so the console line is usually
                // skipped.
                if (!(req.downloadHandler is DownloadHandlerAssetBundle))
                {
                    responseData = "Response: " + req.downloadHandler.text;
                }
            }
            catch (System.Exception e)
            {
                // If reading the response text throws, only the exception message is reported and
                // nothing is logged.
                UnityUserReporting.CurrentClient.LogEvent(UserReportEventLevel.Error, e.Message);
                return;
            }

            // Removing the server address leaves the relative path that disabledLogs is matched
            // against, e.g. serverUrl followed by "panel/error/save" gives "panel/error/save".
            var url = req.url.Replace(Api.ApiHelper.serverUrl, "");

            if (!goodResponse)
                UnityUserReporting.CurrentClient.LogEvent(UserReportEventLevel.Error, "WrongResponse\n" + responseData);

            var requestData = string.Empty;

            // Only requests with an upload handler have a body to show.
            if (req.uploadHandler != null)
            {
                if (disabledLogs.Contains(url))
                {
                    requestData = "Disabled";
                }
                else
                {
                    // The body bytes are decoded as UTF-8 and URL-unescaped. Each & then starts a
                    // new line, e.g. "a=1&b=2" becomes "a=1" and "&b=2" on two lines.
                    requestData = UnityWebRequest.UnEscapeURL(System.Text.Encoding.UTF8.GetString(req.uploadHandler.data));

                    requestData = requestData.Replace("&", "\n&");
                }
            }

            var requestBody = string.Empty;
            // The authorization value is never written; only its presence is noted, in the editor
            // or for bad responses.
            if (Application.isEditor || !goodResponse)
            {
                var auth = req.GetRequestHeader("authorization");
                if (!string.IsNullOrEmpty(auth))
                    responseData += "\nauthorization = [hidden]";
            }

            if (!string.IsNullOrEmpty(requestData))
                requestBody = "Body: \"" + requestData + "\"\n";

            if (!string.IsNullOrEmpty(responseData))
                ExDebug.Log(url + ", " + requestBody + responseData);

            // This runs whatever goodResponse is, so a bad response that is also an HTTP error
            // sends two error events.
            if (req.isHttpError || req.isNetworkError)
            {
                var str = $"HttpError. ResponseCode: {req.responseCode}\n" + "NetworkError: " + req.error + "Url: " + url + "\n" + responseData;
                ExDebug.Log(str);
                UnityUserReporting.CurrentClient.LogEvent(UserReportEventLevel.Error, str);
            }
        }

        public static void ReportWarning(string message)
        {
            Debug.LogWarning(message);
            UnityUserReporting.CurrentClient.LogEvent(UserReportEventLevel.Warning, "Warning: " + message);
        }

        /// <summary>
        /// Shared buffer filled by the log listener after Init. Nothing in this class clears it, so
        /// it keeps growing while subscribed.
        /// </summary>
        public static readonly StringBuilder logs = new StringBuilder();

        /// <summary>
        /// Sends the whole collected log under the given error id.
        /// </summary>
        public static void SendCurrentLogsToSoroban(string id_error)
        {
            Api.ErrorApi.Save(id_error, logs.ToString());
        }

        /// <summary>
        /// Only after this call does logs collect anything. Calling it twice subscribes twice and
        /// doubles every line.
        /// </summary>
        public static void Init()
        {
            Application.logMessageReceived += ApplicationOnlogMessageReceived;
        }

        static void ApplicationOnlogMessageReceived(string condition, string stacktrace, LogType type)
        {
            // Messages about the error-save URL, after their time prefix, are not collected.
            if (condition.Contains("panel/error/save")) return;
            // Everything from the last "&transactionKey=" on is cut off, e.g.
            // "a?x=1&transactionKey=abc" keeps "a?x=1". A match at index 0 leaves the text whole.
            var index = condition.LastIndexOf("&transactionKey=", System.StringComparison.InvariantCulture);
            string text;
            if (index > 0)
            {
                text = condition.Substring(0, index);
            }
            else
                text = condition;

            // Each line starts with the log type, e.g. "Error Something failed".
            logs.AppendLine(type + " " + text);
        }

        /// <summary>
        /// Removes the listener added by Init; logs keeps what it already holds.
        /// </summary>
        public static void DeInit()
        {
	        Application.logMessageReceived -= ApplicationOnlogMessageReceived;
        }
        
        /// <summary>
        /// Unlike ProcessResponse, this uses the full URL and reads the response text outside any
        /// try block.
        /// </summary>
        public static void SendUserReportToSoroban(string summary, string category, UnityWebRequest request)
        {
	        var hasTextResponse = !(request.downloadHandler is DownloadHandlerAssetBundle);
	        var responseData = string.Empty;
	        if (hasTextResponse)
		        responseData = "Response: " + request.downloadHandler.text;
	        
	        var body = $"HttpError. ResponseCode: {request.responseCode}\n" + "NetworkError: " + request.error + "Url: " + request.url + "\n" + responseData;
			// responseCode is a long, and Convert.ToInt32 throws if it does not fit in an int.
			if(UserReportingScript_Ex.I.CheckCanSendReportCode(System.Convert.ToInt32(request.responseCode)))
				UserReportingScript_Ex.I.CreateUserReport(summary, category, body);
        }
    }
}
