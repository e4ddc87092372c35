/*
 * Categories for ILogger.Log, valued -2 through 11; Error and ERROR are distinct members.
 */
namespace JalvoRix.Shared
{
	public enum LogType
    {
		Performance = -2,
		VCI = -1,
		Info = 0,
		Error = 1,
		Sensors = 2,
		Callback = 3,
		Battery = 4,
		JavaScript = 5,
		DEBUG = 6,
		ERROR = 7,
		VERBOSE = 8,
		System = 9,
		APP_DEBUG = 10,
		APP_DEBUG_NO_LOGCAT = 11
    }
}
