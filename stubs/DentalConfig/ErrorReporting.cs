// Replacement for the maker's DentalConfig library (not to be had): the error report. The maker's
// reporting service is not rebuilt: a report is shown to the user.
using System;
using System.Collections.Generic;
using System.Text;

namespace DentalConfig
{
    public static class ErrorReporting
    {
        private static readonly List<string> _sessionEvents = new List<string>();
        private static readonly Dictionary<string, object> _metaData = new Dictionary<string, object>();

        /// <summary>
        /// Notes an event of this session; later error reports list the events.
        /// </summary>
        public static void AddSessionEvent(string text)
        {
            lock (_sessionEvents)
            {
                _sessionEvents.Add(DateTime.Now.ToString("HH:mm:ss") + " " + text);
            }
        }

        /// <summary>
        /// Reports an exception to the user with the information of an error report.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            SolverenMessageBox.Show(GenerateReportErrorInfoString(exception.ToString(), null), ConfigBase.Translation["Error.Title"]);
        }

        /// <summary>
        /// Reports an exception; a silent report (the user was told already) is only kept with the
        /// session's events and written to the trace.
        /// </summary>
        public static void HandleException(Exception exception, bool silent)
        {
            if (!silent)
            {
                HandleException(exception);
                return;
            }
            AddSessionEvent("Error: " + exception.Message);
            System.Diagnostics.Trace.WriteLine(GenerateReportErrorInfoString(exception.ToString(), null));
        }

        /// <summary>
        /// The text of an error report: the title, the time, the program and the machine, and the
        /// given values (key: value, one a line).
        /// </summary>
        public static string GenerateReportErrorInfoString(string title, Dictionary<string, object> arguments)
        {
            var report = new StringBuilder();
            report.AppendLine(title);
            report.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            report.AppendLine("Command line: " + Environment.CommandLine);
            report.AppendLine("Operating system: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " (64-bit)" : ""));
            report.AppendLine("Runtime: " + Environment.Version + (Environment.Is64BitProcess ? " (64-bit process)" : ""));
            report.AppendLine("Machine: " + Environment.MachineName + ", user: " + Environment.UserName);
            lock (_metaData)
            {
                foreach (KeyValuePair<string, object> value in _metaData)
                {
                    report.AppendLine(value.Key + ": " + value.Value);
                }
            }
            if (arguments != null)
            {
                foreach (KeyValuePair<string, object> argument in arguments)
                {
                    report.AppendLine(argument.Key + ": " + argument.Value);
                }
            }
            lock (_sessionEvents)
            {
                foreach (string sessionEvent in _sessionEvents)
                {
                    report.AppendLine("Event: " + sessionEvent);
                }
            }
            return report.ToString();
        }

        /// <summary>
        /// Text of the message shown when an error report could not be made.
        /// </summary>
        public static string ErrorOccured
        {
            get { return ConfigBase.Translation["ErrorReporting.ErrorOccured"]; }
        }

        public static string ErrorReportHeader
        {
            get { return ConfigBase.Translation["ErrorReporting.ErrorReportHeader"]; }
        }

        /// <summary>
        /// Starts the session: earlier session events are dropped.
        /// </summary>
        public static void OnApplicationStartup()
        {
            lock (_sessionEvents)
            {
                _sessionEvents.Clear();
            }
            AddSessionEvent("Application started");
        }

        /// <summary>
        /// A value every later error report lists (e.g. the build).
        /// </summary>
        public static void AddMetaData(string key, object value)
        {
            lock (_metaData)
            {
                _metaData[key] = value;
            }
        }
    }
}
