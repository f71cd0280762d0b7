/*
 * Checks Thread1, which is given two modems' audio ports. Audio written at each stub must arrive
 * at the other stub, and Stop must end relaying even after a second Start. Both tests join real
 * modems to stubs first, so the relay works on ports that Modem has opened.
 */
using System.Linq;
using TwoGSMModems.RWThreads;
using Xunit;

namespace TwoGSMModems.Tests
{
    public class Thread1Tests : StubbedModemTest
    {
        [Fact]
        public void RelaysAudioBothWays()
        {
            var stubIn = NewStub();
            var stubOut = NewStub();
            var modemIn = Connect(stubIn);
            var modemOut = Connect(stubOut);
            var relay = new Thread1();
            int fromInAtOut = 0, fromOutAtIn = 0;

            relay.Start(modemIn.AudioPort, modemOut.AudioPort);
            try
            {
                // Each pass writes 320 bytes per side and waits 100 ms. Only bytes carrying the
                // other side's value are counted, and the counts accumulate across passes, so
                // relayed audio split over several reads still adds up to 320.
                WaitFor(() =>
                {
                    stubIn.WriteAudio(Enumerable.Repeat((byte)0x55, 320).ToArray());
                    stubOut.WriteAudio(Enumerable.Repeat((byte)0xAA, 320).ToArray());
                    System.Threading.Thread.Sleep(100);
                    fromInAtOut += stubOut.ReadAudio().Count(b => b == 0x55);
                    fromOutAtIn += stubIn.ReadAudio().Count(b => b == 0xAA);
                    return fromInAtOut >= 320 && fromOutAtIn >= 320;
                }, "audio both ways");
            }
            finally
            {
                // Stop is in finally so that a timed-out assertion does not leave the relay
                // running.
                relay.Stop();
            }
        }

        [Fact]
        public void StopEndsTheLoopBeforeTheNextStart()
        {
            var stubIn = NewStub();
            var stubOut = NewStub();
            var modemIn = Connect(stubIn);
            var modemOut = Connect(stubOut);
            var relay = new Thread1();

            relay.Start(modemIn.AudioPort, modemOut.AudioPort);
            // Two Start/Stop rounds of 700 ms each. A loop left over from the first round would
            // keep writing to stubOut after the second Stop.
            System.Threading.Thread.Sleep(700);
            relay.Stop();
            relay.Start(modemIn.AudioPort, modemOut.AudioPort);
            System.Threading.Thread.Sleep(700);
            relay.Stop();
            System.Threading.Thread.Sleep(300);
            // Drains whatever was relayed before Stop took effect, so only bytes arriving during
            // the next 1.5 seconds are checked.
            stubOut.ReadAudio();
            System.Threading.Thread.Sleep(1500);

            Assert.Empty(stubOut.ReadAudio());
        }
    }
}
