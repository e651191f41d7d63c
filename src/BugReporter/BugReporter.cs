/*
 * Builds a Report from loose strings and sends it to a dispatcher endpoint through a request
 * factory, at most once per reference string for the life of the process. A single static lock
 * serialises reports. Sending only happens when AllowReportSending is set, and a failure is logged
 * as a warning rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using Telmeria.Utility;
using Telmeria.WS;

namespace Telmeria {
    public class BugReporter
    {
        /// <summary>
        /// The endpoint comes from the TELMERIA_DISPATCHER environment variable, read once when the
        /// class is initialised, and falls back to a built-in default address when the variable is
        /// unset.
        /// </summary>
        private static readonly string dispatcher = Environment.GetEnvironmentVariable("TELMERIA_DISPATCHER") ?? "https://api.vendor.example/_applications/common/r1/rest.dispatcher/";

        /// <summary>
        /// A static bool defaults to false, so nothing is sent until a caller enables it.
        /// </summary>
        public static bool AllowReportSending { get; set; }

        private static Object _reportLock = new Object();
        /// <summary>
        /// C# locks are reentrant, so this flag is what stops a nested Report call on the same
        /// thread, such as one made while a send is under way, from starting a second report.
        /// </summary>
        private static bool _reportInProgress = false;
        private static readonly ISet<String> _reportedReferences = new HashSet<String>();

        private BugReporter()
        {
        }

        private static void Report(Report report)
        {
            lock (_reportLock) {
                if (_reportedReferences.Contains(report.reference) || _reportInProgress) {
                    return;
                } else {
                    _reportInProgress = true;
                    // The reference is recorded before sending, so it is never retried even if
                    // sending is disabled or the request throws; for example, a second error
                    // logged from the same method is dropped.
                    _reportedReferences.Add(report.reference);
                }

                try {
                    if (AllowReportSending) {
                        SessionLessRequestFactory.Instance.Request<Report>(dispatcher, "report", report);
                    }
                } catch (Exception e) {
                    Log.Main.Warn("Failed to send bug report: " + e.ToString());
                } finally {
                    _reportInProgress = false;
                }
            }
        }

        public static void Report(
            String platform,
            String nichandle,
            String customerUuid,
            String applicationName,
            String applicationVersion,
            String session,
            String reference,
            String reportType,
            String report,
            String customerComment)
        {
            // The nichandle value fills both the nichandle and the account fields.
            var reportObject = new Report {
                plateform = platform,
                applicationName = applicationName,
                applicationVersion = applicationVersion,
                customerUuid = customerUuid,
                customerComment = customerComment,
                nichandle = nichandle,
                account = nichandle,
                reference = reference,
                report = report,
                reportType = reportType,
                session = session
            };

            Report(reportObject);
        }
    }

    public class Report
    {
        public String plateform { get; set; }

        public String applicationName { get; set; }

        public String applicationVersion { get; set; }

        public String customerUuid { get; set; }

        public String account { get; set; }

        public String nichandle { get; set; }

        public String session { get; set; }

        public String reference { get; set; }

        public String reportType { get; set; }

        public String report { get; set; }

        public String customerComment { get; set; }
    }
}
