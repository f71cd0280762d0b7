/*
 * Contract for a worker started on two serial ports and stopped later.
 */
using System.IO.Ports;

namespace TwoGSMModems.RWThreads
{
    internal interface IRWThread
    {
        void Start(SerialPort modem1, SerialPort modem2);
        void Stop();
    }
}
