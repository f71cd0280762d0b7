/*
 * Relays audio between two serial ports in both directions on one background thread, one 320-byte
 * block per 20 ms frame. Start launches the loop, and Stop sets a volatile flag and then joins the
 * thread. Each pass reads a block from each port, writes each block to the other port, then waits
 * out the rest of its frame. The wait is measured against one stopwatch, so timing drift does not
 * build up across frames.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TwoGSMModems.RWThreads
{
    sealed class Thread1 : IRWThread
    {
        const int AudioBlockSize = 320;
        const int AudioPortBlockTimeOut = 20;
        Thread thread;
        /// <summary>
        /// Volatile so the loop thread sees the flag written by Stop instead of a cached value.
        /// </summary>
        volatile bool isStopRequest;

        public void Start(SerialPort modem1, SerialPort modem2)
        {
            isStopRequest = false;
            thread = new Thread(() => ThreadMethod(modem1, modem2));
            thread.Start();
        }

        public void Stop()
        {
            // Waits for the loop to leave, so a Start that follows never leaves the old loop
            // running; this can take as long as one frame's reads and writes.
            isStopRequest = true;
            if (thread != null)
                thread.Join();
        }

        void ThreadMethod(SerialPort modemSource, SerialPort modemDestination)
        {
            AutoResetEvent resetEventRW = new AutoResetEvent(false);

            bool readError1 = false;
            bool readError2 = false;

            byte[] emptyBuffer = new byte[AudioBlockSize];

            byte[] sourceBuffer = new byte[AudioBlockSize];

            byte[] destinationBuffer = new byte[AudioBlockSize];

            var timeOut = AudioPortBlockTimeOut;

            int timerFrameCounter = 0;

            // Discards whatever already sits in both input buffers so stale audio is not forwarded
            // in the first frame.
            modemSource.ReadExisting();
            modemDestination.ReadExisting();

            // Pauses 320 ms before the stopwatch starts; the frame schedule counts from after this
            // pause.
            Thread.Sleep(AudioBlockSize);

            Stopwatch t0 = Stopwatch.StartNew();

            while (!isStopRequest)
            {
                try
                {
                    modemSource.Read(sourceBuffer, 0, AudioBlockSize);
                    readError1 = false;
                }
                catch (Exception e)
                {
                    // A failed read makes the matching write send emptyBuffer, which is never
                    // filled, instead of whatever sourceBuffer last held.
                    readError1 = true;
                }

                try
                {
                    modemDestination.Read(destinationBuffer, 0, AudioBlockSize);
                    readError2 = false;
                }
                catch (Exception e)
                {
                    readError2 = true;
                }

                try
                {
                    modemDestination.Write(readError1 ? emptyBuffer : sourceBuffer, 0, AudioBlockSize);
                }
                catch (Exception e)
                {
                }

                try
                {
                    modemSource.Write(readError2 ? emptyBuffer : destinationBuffer, 0, AudioBlockSize);
                }
                catch (Exception e)
                {
                }

                // Frame n should end at (n+1)*20 ms, and deltaT1 is how far into frame n the reads
                // and writes already ran. Example: frame 5 at 103 ms gives deltaT1 3 and a 17 ms
                // wait. At 130 ms the result -10 is clamped to 0, and the next frame starts at
                // once to catch up rather than being skipped.
                var deltaT1 = t0.Elapsed.TotalMilliseconds - ((double)timerFrameCounter) * AudioPortBlockTimeOut;
                timeOut = AudioPortBlockTimeOut - (int)deltaT1;
                if (timeOut < 0)
                    timeOut = 0;

                // The event is local and never set, so this is a plain timed wait of timeOut
                // milliseconds.
                resetEventRW.WaitOne(timeOut);

                timerFrameCounter++;
            }
        }
    }
}
