namespace GARTARO.FirmwareUpdater.Utilities
{
	/// <summary>
	/// Severity of a log line. Debug lines are written only while debug logging is on.
	/// </summary>
	enum LogMsgType
	{
		LogMsgDebug,
		LogMsgInfo,
		LogMsgWarning,
		LogMsgError
	}
}
