/*
 * Stages of the manager's call flow; WaitModems is the zero default.
 */
namespace TwoGSMModems.Models
{
	public enum ModemsManagerState
	{
		WaitModems,
		WaitModemInCall,
		WaitModemOutConnected,
		WaitModemInConnected,
		Calling
	}
}
