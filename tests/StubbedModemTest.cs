/*
 * Base for tests that need modems joined to stubs. It creates and records both, and xUnit calls
 * Dispose after each test. Dispose stops every modem and then disposes every stub, which kills its
 * socat processes and deletes its port links and temp directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TwoGSMModems.Models;
using TwoGSMModems.Stubs;
using Xunit;

namespace TwoGSMModems.Tests
{
    /// <summary>
    /// Modems joined to modem stand-ins; all of them are stopped and pulled after each test.
    /// </summary>
    public abstract class StubbedModemTest : IDisposable
    {
        readonly List<Modem> modems = new List<Modem>();
        readonly List<HuaweiModemStub> stubs = new List<HuaweiModemStub>();

        protected HuaweiModemStub NewStub(bool hasSim = true)
        {
            var stub = new HuaweiModemStub(hasSim);
            stubs.Add(stub);
            return stub;
        }

        protected Modem NewModem(string commandPortName, string audioPortName)
        {
            var modem = new Modem("Test");
            modems.Add(modem);
            modem.SetPortNames(commandPortName, audioPortName);
            return modem;
        }

        protected Modem Connect(HuaweiModemStub stub, ModemState expected = ModemState.Connected)
        {
            var modem = NewModem(stub.CommandPortName, stub.AudioPortName);
            // Blocks until the modem reaches the expected state, and fails with the state named if
            // it never does.
            WaitFor(() => modem.ModemState == expected, "modem state " + expected);
            return modem;
        }

        protected static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Checked only while the condition is false, so a condition that is already true
                // returns at once, and a stuck one fails after about 20 seconds naming what was
                // awaited.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Modems are stopped before any stub is unplugged, so each Stop runs while the ports
            // still exist.
            foreach (var modem in modems)
                modem.Stop();
            foreach (var stub in stubs)
                stub.Dispose();
        }
    }
}
