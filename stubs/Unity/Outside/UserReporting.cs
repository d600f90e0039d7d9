// Stand-in for Unity Cloud User Reporting (Unity.Cloud.UserReporting and .Plugin, and the global
// UserReportingMonitor): events and reports are printed to stdout; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cloud.UserReporting
{
    public enum UserReportEventLevel
    {
        Warning = 2,
        Error = 3
    }

    public struct UserReportNamedValue
    {
        public string Name;
        public string Value;

        public UserReportNamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class UserReport
    {
        public string Summary;
        public List<UserReportNamedValue> Dimensions = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> Fields = new List<UserReportNamedValue>();
    }

    public class UserReportingClient
    {
        public void LogEvent(UserReportEventLevel level, string message)
        {
            Console.WriteLine("[UserReporting] " + level + ": " + message);
        }

        public void CreateUserReport(Action<UserReport> callback)
        {
            callback(new UserReport());
        }

        // The report is printed, which is all this stand-in of the service does with it; that counts as sent.
        public void SendUserReport(UserReport report, Action<bool, UserReport> callback)
        {
            Console.WriteLine("[UserReporting] report: " + report.Summary);
            foreach (UserReportNamedValue value in report.Dimensions)
            {
                Console.WriteLine("  " + value.Name + ": " + value.Value);
            }
            foreach (UserReportNamedValue value in report.Fields)
            {
                Console.WriteLine("  " + value.Name + ": " + value.Value);
            }
            callback(true, report);
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    public static class UnityUserReporting
    {
        private static UserReportingClient currentClient;

        // Configured on first use, so callers that log before Configure still have a client.
        public static UserReportingClient CurrentClient
        {
            get
            {
                if (currentClient == null)
                {
                    Configure();
                }
                return currentClient;
            }
        }

        public static void Configure()
        {
            currentClient = new UserReportingClient();
        }
    }
}

public class UserReportingMonitor : MonoBehaviour
{
    protected void Trigger()
    {
        Console.WriteLine("[UserReporting] report triggered by " + GetType().Name);
    }
}
