/*
 * Defines the log levels, a logger interface and a fan-out Log that passes each warning to every
 * registered logger. Registering and dispatching share one lock on the logger list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Telmeria.Utility {
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public interface ILogger
    {
        void Log(string message, String method, LogLevel level);
    }

    public class Log
    {
        public static readonly Log Main = new Log();

        private readonly List<ILogger> _loggers = new List<ILogger>();

        public void AddLogger(ILogger logger)
        {
            lock (_loggers) {
                _loggers.Add(logger);
            }
        }

        /// <summary>
        /// CallerMemberName fills in method with the calling member's name when the caller leaves
        /// it out.
        /// </summary>
        public void Warn(string message, [CallerMemberName] string method = "")
        {
            ILogger[] loggers;
            lock (_loggers) {
                // The copy is taken under the lock and the loggers are called outside it, so a
                // logger added during dispatch doesn't disturb the loop.
                loggers = _loggers.ToArray();
            }

            foreach (var logger in loggers) {
                logger.Log(message, method, LogLevel.Warn);
            }
        }
    }
}
