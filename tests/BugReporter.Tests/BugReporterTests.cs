/*
 * xUnit tests that run BugReporter and BugReportLogger against an in-process HTTP listener, which
 * records every request and echoes the posted report back. A module initializer starts the
 * listener and sets TELMERIA_DISPATCHER before any test runs. Each test uses its own reference and
 * looks up only those reports, because the recorded queue is shared and never cleared. Parallel
 * runs are off because AllowReportSending is static and one test switches it off.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Telmeria.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telmeria.Tests {
    public class BugReporterTests
    {
        /// <summary>
        /// This holds the path and parsed report of each request in arrival order. The listener
        /// task fills it, so it is a concurrent queue.
        /// </summary>
        private static readonly ConcurrentQueue<(string Path, Report Report)> _received = new ConcurrentQueue<(string, Report)>();

        // The dispatcher's stand-in, started before BugReporter reads TELMERIA_DISPATCHER.
        [ModuleInitializer]
        internal static void StartDispatcher()
        {
            // HttpListener prefixes must end with "/". The test expects reports to arrive at
            // /dispatcher/report under this base.
            var address = "http://127.0.0.1:18080/dispatcher/";
            Environment.SetEnvironmentVariable("TELMERIA_DISPATCHER", address);
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(() => {
                while (true) {
                    var context = listener.GetContext();
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var report = JsonSerializer.Deserialize<Report>(body);
                    _received.Enqueue((context.Request.Url.AbsolutePath, report));
                    // The reference Unanswered makes the listener abort the connection, so the
                    // sender gets no reply. The warning test depends on this.
                    if (report.reference == "Unanswered") {
                        context.Response.Abort();
                    } else {
                        context.Response.Close(JsonSerializer.SerializeToUtf8Bytes(report), false);
                    }
                }
            });
        }

        public BugReporterTests()
        {
            // This runs before every test and undoes the switch-off made in
            // NothingIsSentWhileSendingIsOff.
            BugReporter.AllowReportSending = true;
        }

        /// <summary>
        /// Filtering by a reference unique to one test keeps reports from other tests out of the
        /// result.
        /// </summary>
        private static Report[] Sent(string reference)
        {
            return _received.Select(r => r.Report).Where(r => r.reference == reference).ToArray();
        }

        [Fact]
        public void LoggerSendsTheLastEntriesOnceItsLevelIsReached()
        {
            BugReportLogger.CurrentNic = "nic";
            var logger = new BugReportLogger("App", "1.2", "uuid", LogLevel.Warn, 3);
            foreach (var message in new[] { "one", "two", "three", "four" }) {
                logger.Log(message, "LoggerJob", LogLevel.Info);
            }
            // Four Info entries stay below the Warn level, so nothing is expected to be sent yet.
            Assert.Empty(Sent("LoggerJob"));

            logger.Log("five", "LoggerJob", LogLevel.Error);

            var report = Assert.Single(Sent("LoggerJob"));
            Assert.Equal(("App", "1.2", "uuid", "nic", "Error"), (report.applicationName, report.applicationVersion, report.customerUuid, report.nichandle, report.reportType));
            // Each entry is expected inside <pre> tags. With a count of 3, only the last three of
            // the five entries remain, so "one" and "two" are gone.
            Assert.Equal(new[] { "three", "four", "five" }, Regex.Matches(report.report, "<pre>(.*?)</pre>").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ReporterSendsEachReferenceOnce()
        {
            BugReporter.Report("os", "nic", "uuid", "App", "2.0", "session", "ReporterJob", "Error", "text", "comment");
            // This repeats the same reference with different text. Only the first report is
            // expected to be sent.
            BugReporter.Report("os", "nic", "uuid", "App", "2.0", "session", "ReporterJob", "Error", "again", "comment");

            var (path, report) = Assert.Single(_received, r => r.Report.reference == "ReporterJob");
            Assert.Equal("/dispatcher/report", path);
            // The test expects the nic to fill both nichandle and account.
            Assert.Equal(
                ("os", "nic", "nic", "uuid", "App", "2.0", "session", "Error", "text", "comment"),
                (report.plateform, report.nichandle, report.account, report.customerUuid, report.applicationName, report.applicationVersion, report.session, report.reportType, report.report, report.customerComment));
        }

        [Fact]
        public void NothingIsSentWhileSendingIsOff()
        {
            BugReporter.AllowReportSending = false;
            BugReporter.Report("os", "nic", "uuid", "App", "1", "", "SendingOff", "Error", "text", "");

            Assert.Empty(Sent("SendingOff"));
        }

        [Fact]
        public void AnUnansweredReportLeavesAWarning()
        {
            var warnings = new Warnings();
            // Log.Main is static, so this logger stays registered for the tests that run after
            // this one.
            Log.Main.AddLogger(warnings);

            BugReporter.Report("os", "nic", "uuid", "App", "1", "", "Unanswered", "Error", "text", "");

            Assert.NotEmpty(Sent("Unanswered"));
            // Warnings formats entries as level, method and message, so this expects the warning
            // to reach Log with the method name Report.
            Assert.StartsWith("Warn Report: Failed to send bug report", warnings.Last);
        }

        private class Warnings : ILogger
        {
            public string Last;

            public void Log(string message, String method, LogLevel level)
            {
                Last = level + " " + method + ": " + message;
            }
        }
    }
}
