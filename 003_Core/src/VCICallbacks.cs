/*
 * Delegate signatures for lost connections, please-wait messages and DTC progress updates, taking
 * either an error string or a JSON message object.
 */
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics
{
	#region Delegates
	public delegate void ConnectionLostDelegate(string error);
	public delegate void DisplayPleaseWaitMessage(JsonPleaseWait jsonPleaseWait);
	public delegate void DtcUpdateReceivedDelegate(JsonDtcProgressUpdate dtcProgressUpdate);
	#endregion Delegates
}
