/*
 * Connection states of one modem; Undefined is the zero default.
 */
namespace TwoGSMModems.Models
{
	public enum ModemState
	{
		Undefined,
		Disconnected,
		Connected,
		ConnectedNoSIM
	}
}
