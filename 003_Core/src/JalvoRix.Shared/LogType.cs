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
		JavaScript = 5
    }
}
