/*
 * Turns on report sending, registers a BugReportLogger at level Warn with a count of 3, logs each
 * command-line argument at Info, then raises one warning through the shared Log.
 */
using System;
using Telmeria.Utility;

namespace Telmeria.Examples {
    public class LoggerExample
    {
        public static void Main(string[] args)
        {
            BugReporter.AllowReportSending = true;
            BugReportLogger.CurrentNic = "example-nic";
            var logger = new BugReportLogger("LoggerExample", "1.0", Guid.NewGuid().ToString(), LogLevel.Warn, 3);
            Log.Main.AddLogger(logger);
            foreach (var arg in args) {
                logger.Log(arg, "Main", LogLevel.Info);
            }
            // Log.Main fills in the method name Main, and the logger added above receives this at
            // level Warn.
            Log.Main.Warn("Something went wrong");
        }
    }
}
