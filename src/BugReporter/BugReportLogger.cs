/*
 * Buffers every log entry in a bounded queue and, when an entry reaches the configured threshold
 * level, turns the buffered entries into an HTML fragment and passes it to BugReporter.Report
 * along with platform, customer and application details. The calling method name doubles as the
 * report reference, which BugReporter uses to skip repeat reports.
 */
using System;
using System.Globalization;
using System.Linq;
using Telmeria.Utility;

namespace Telmeria {
    public class BugReportLogger : ILogger, IDisposable
    {
        private string _applicationName;
        private string _applicationVersion;
        private string _platformInfo;
        private string _customerUuid;

        private LogLevel _actualLogLevel;
        /// <summary>
        /// Holds recent entries of any level so that a report also carries the messages leading up
        /// to the one that triggered it; its capacity comes from messageBufferSize.
        /// </summary>
        private FixedSizedQueue<LogEntry> _buffer;

        /// <summary>
        /// Static, so all instances share it, and it is read when each report is built, so a later
        /// assignment affects only later reports.
        /// </summary>
        public static string CurrentNic = "<unknown>";

        public BugReportLogger(string applicationName, string applicationVersion, string customerUuid, LogLevel actualLogLevel, int messageBufferSize)
        {
            _applicationName    = applicationName;
            _applicationVersion = applicationVersion;
            _customerUuid       = customerUuid;
            _actualLogLevel     = actualLogLevel;
            _buffer             = new FixedSizedQueue<LogEntry>(messageBufferSize);
            // Computed once per instance; for example, a 64-bit process on a 64-bit OS under the
            // en-US culture yields "<OS version string> (64 bits OS, 64 bits app, en-US)".
            _platformInfo = string.Format(
                "{0} ({1}, {2}, {3})",
                Environment.OSVersion.VersionString,
                Environment.Is64BitOperatingSystem ? "64 bits OS" : "32 bits OS",
                Environment.Is64BitProcess ? "64 bits app" : "32 bits app",
                CultureInfo.CurrentCulture.Name
            );
        }

        public void Log(string message, String method, LogLevel level)
        {
            // Entries are enqueued whatever their level and before the threshold check, so the
            // triggering entry is the last one in the report.
            _buffer.Enqueue(new LogEntry {
                Date    = DateTime.Now,
                Message = message,
                Method  = method,
                Level   = level,
            });

            if (level >= _actualLogLevel) {
                // Each buffered entry becomes one <p> block, with level, date and method in
                // bold-led brackets and the message inside <pre>, and the blocks are joined with
                // newlines.
                string report = string.Join(
                    "\n",
                    _buffer.Select(e => string.Format("<p>[<strong>{0}</strong> | {1} | {2}]<br/><pre>{3}</pre></p>", e.Level, e.Date, e.Method, e.Message))
                );
                // The method name is passed as the reference, and the session and customer comment
                // are left empty.
                BugReporter.Report(
                    _platformInfo,
                    BugReportLogger.CurrentNic,
                    _customerUuid,
                    _applicationName,
                    _applicationVersion,
                    "",
                    method,
                    level.ToString(),
                    report,
                    ""
                );
            }
        }

        public void Dispose()
        {
        }
    }

    struct LogEntry
    {
        public DateTime Date;
        public String   Method;
        public String   Message;
        public LogLevel Level;
    }
}
