/*
 * Relays audio between two serial ports with one thread per direction. Each thread reads a
 * 320-byte block from its source, writes it to its destination, and paces itself to 20 ms frames
 * the same way Thread1 does. The two threads share only the volatile stop flag, and Stop joins
 * both.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace TwoGSMModems.RWThreads
{
    sealed class Thread2 : IRWThread
    {
        const int AudioBlockSize = 320;
        const int AudioPortBlockTimeOut = 20;
        Thread thread1;
        Thread thread2;
        volatile bool isStopRequest;

        public void Start(System.IO.Ports.SerialPort modem1, System.IO.Ports.SerialPort modem2)
        {
            isStopRequest = false;
            thread1 = new Thread(() => ThreadMethod("1", modem1, modem2));
            // The second thread gets the ports swapped, so together the two threads carry audio
            // both ways.
            thread2 = new Thread(() => ThreadMethod("2", modem2, modem1));
            thread1.Start();
            thread2.Start();
        }

        public void Stop()
        {
            // Like Thread1, this waits for both loops to finish, so it can block for as long as
            // a pending read or write takes.
            isStopRequest = true;
            thread1.Join();
            thread2.Join();
        }

        // 320 clks in the modem, pause 20ms
        void ThreadMethod(string name, System.IO.Ports.SerialPort modemSource, System.IO.Ports.SerialPort modemDestination)
        {
            AutoResetEvent resetEventRW = new AutoResetEvent(false);

            byte[] sourceBuffer = new byte[AudioBlockSize];

            var timeOut = AudioPortBlockTimeOut;

            int timerFrameCounter = 0;

            // Only the source port's stale input is discarded, since each thread reads from just
            // one port.
            modemSource.ReadExisting();

            Thread.Sleep(AudioBlockSize);

            Stopwatch t0 = Stopwatch.StartNew();

            while (!isStopRequest)
            {
                try
                {
                    // sourceBuffer is not cleared, so after a failed read the previous block is
                    // written again.
                    modemSource.Read(sourceBuffer, 0, AudioBlockSize);
                }
                catch (Exception e)
                {
                }

                try
                {
                    modemDestination.Write(sourceBuffer, 0, AudioBlockSize);
                }
                catch (Exception e)
                {
                }


                // Same catch-up pacing as Thread1: the wait is 20 minus (elapsed minus 20 times
                // the frame count), clamped at 0.
                var deltaT1 = t0.Elapsed.TotalMilliseconds - ((double)timerFrameCounter) * AudioPortBlockTimeOut;
                timeOut = AudioPortBlockTimeOut - (int)deltaT1;
                if (timeOut < 0)
                    timeOut = 0;

                resetEventRW.WaitOne(timeOut);

                timerFrameCounter++;
            }
        }
    }
}
