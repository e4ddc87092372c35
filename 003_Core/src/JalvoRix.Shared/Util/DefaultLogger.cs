/*
 * Logger whose log and measure calls discard their input. Both flags start false, and Log(msg)
 * forwards to the typed overload with LogType.VCI.
 */
using System;

namespace JalvoRix.Shared.Util
{
    public class DefaultLogger : ILogger
    {
        public bool Enabled { get; set; }

        public DefaultLogger()
        {
            Enabled = false;
            PerformanceEnabled = false;
        }

        public void LogJavaScriptEvent(string msg)
        {
        }

        public void Log(string msg)
        {
            Log(msg, LogType.VCI);
        }

        public void Log(string msg, LogType type)
        {
        }

        protected DateTime startTime;

        public bool PerformanceEnabled { get; set; }

        /// <summary>
        /// Records the start time only while PerformanceEnabled is true; otherwise startTime keeps
        /// its earlier value.
        /// </summary>
        public void PerformanceSetStart()
        {
            if (PerformanceEnabled)
            {
                startTime = DateTime.Now;
            }
        }

        public void PerformanceMeasure()
        {
            PerformanceMeasure("Task");
        }

        public void PerformanceMeasure(string taskName)
        {
        }
    }
}
