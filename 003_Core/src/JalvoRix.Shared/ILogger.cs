/*
 * Logging contract with an on/off switch, plain and typed messages, JavaScript event logging, and
 * separate performance start and measure calls.
 */
namespace JalvoRix.Shared
{
	public interface ILogger
    {
		bool Enabled { get; set; }
		void Log (string msg, LogType type);
		void Log (string msg);
		void LogJavaScriptEvent (string msg);
		bool PerformanceEnabled { get; set; }
		void PerformanceSetStart ();
		void PerformanceMeasure (string taskName);
		void PerformanceMeasure ();
    }
}
