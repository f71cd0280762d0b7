/*
 * Holds the command and audio serial port names found for one modem. ToString shows them for
 * display, command port first.
 */
namespace TwoGSMModems.Models
{
    internal sealed class ModemInfo
    {
        public string CommandPortName;
        public string AudioPortName;

        override public string ToString()
        {
            return string.Format( "HUAWEI Mobile Connect - 3G Modem [{0} : {1}]", CommandPortName, AudioPortName );
        }
    }
}
