using System.Collections.Generic;
using TwoGSMModems.Models;
using Xunit;

namespace TwoGSMModems.Tests
{
    public class ModemTests : StubbedModemTest
    {
        [Fact]
        public void ReachesConnectedAfterSetupCommandsInOrder()
        {
            var stub = NewStub();
            Connect(stub);

            // Only the first four recorded commands are compared; whatever Modem sends after
            // AT+CPIN? is not checked here.
            Assert.Equal(new[] { "AT^CURC=0", "AT^CVOICE=0", "AT+CLIP=1", "AT+CPIN?" }, stub.Commands.GetRange(0, 4));
        }

        [Fact]
        public void FailedSimCheckGivesConnectedNoSIM()
        {
            // The stub answers AT+CPIN? with ERROR when it has no SIM, and that is expected to
            // give ConnectedNoSIM.
            Connect(NewStub(hasSim: false), ModemState.ConnectedNoSIM);
        }

        [Fact]
        public void MissingPortGivesDisconnected()
        {
            // No stub is made, so these paths do not exist and opening the ports cannot succeed.
            var modem = NewModem("/nonexistent/command", "/nonexistent/audio");

            WaitFor(() => modem.ModemState == ModemState.Disconnected, "Disconnected");
        }

        [Fact]
        public void PulledPortsGiveDisconnected()
        {
            var stub = NewStub();
            var modem = Connect(stub);

            stub.Unplug();

            WaitFor(() => modem.ModemState == ModemState.Disconnected, "Disconnected");
        }

        [Fact]
        public void UnsolicitedLinesRaiseGSMMessages()
        {
            var stub = NewStub();
            var modem = Connect(stub);
            var messages = new List<GSMMessage>();
            modem.OnGSMMessage += m => { lock (messages) messages.Add(m); };

            var lines = new[] { "RING", "^CONN:1,0", "^CEND:1,0,104,16" };
            // Each line is sent only after the previous message has arrived, so the final list
            // order follows the send order and a lost line shows up as a timeout naming that line.
            for (int i = 0; i < lines.Length; i++)
            {
                stub.SendUnsolicited(lines[i]);
                WaitFor(() => { lock (messages) return messages.Count == i + 1; }, lines[i]);
            }

            Assert.Equal(new[] { GSMMessage.Ring, GSMMessage.CONN, GSMMessage.CEND }, messages);
        }

        [Fact]
        public void DialSendsNumberAndReturnsModemAnswer()
        {
            var stub = NewStub();
            var modem = Connect(stub);
            var modemNoSim = Connect(NewStub(hasSim: false), ModemState.ConnectedNoSIM);

            Assert.True(modem.Dial("+79001234567"));
            Assert.Contains("ATD+79001234567;", stub.Commands);
            // The SIM-less stub answers every ATD with ERROR, so Dial is expected to return false.
            Assert.False(modemNoSim.Dial("+79001234567"));
        }

        [Fact]
        public void DialCutShortByStopReturnsFalse()
        {
            var stub = NewStub();
            var modem = Connect(stub);
            // With answers off, the stub still records the ATD but never replies, so Dial is left
            // waiting.
            stub.Answers = false;

            var dial = System.Threading.Tasks.Task.Run(() => modem.Dial("+79001234567"));
            // Stop is called only after the ATD has reached the stub, so it cuts short a dial
            // already in progress rather than one not yet sent.
            WaitFor(() => stub.Commands.Contains("ATD+79001234567;"), "ATD");
            modem.Stop();

            Assert.False(dial.Result);
        }
    }
}
