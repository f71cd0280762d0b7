// Stand-in for a Huawei 3G USB modem, a device that is not on this machine. Its command and audio
// ports are socat pseudo-terminal pairs: Modem opens one end, this class holds the far end. The far
// command end answers each AT command with OK; without a SIM, AT+CPIN? and ATD answer ERROR. A test
// can make it stay silent, as a busy modem does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace TwoGSMModems.Stubs
{
    public sealed class HuaweiModemStub : IDisposable
    {
        public HuaweiModemStub( bool hasSim = true )
        {
            this.hasSim = hasSim;
            directory = Path.Combine( Path.GetTempPath(), "modem-" + Guid.NewGuid().ToString( "N" ) );
            Directory.CreateDirectory( directory );

            CommandPortName = Path.Combine( directory, "command" );
            AudioPortName = Path.Combine( directory, "audio" );
            commandSocat = StartPair( CommandPortName, commandFarName = Path.Combine( directory, "command-far" ) );
            audioSocat = StartPair( AudioPortName, audioFarName = Path.Combine( directory, "audio-far" ) );

            commandFar = OpenFar( commandFarName );
            commandFar.DataReceived += CommandFar_DataReceived;
            audioFar = OpenFar( audioFarName );
        }

        /// <summary>
        /// Names to hand to Modem.SetPortNames.
        /// </summary>
        public string CommandPortName { get; private set; }
        public string AudioPortName { get; private set; }

        /// <summary>
        /// Every command received so far, in order, without its trailing CR.
        /// </summary>
        public List<string> Commands
        {
            get
            {
                lock( commands )
                {
                    return new List<string>( commands );
                }
            }
        }

        /// <summary>
        /// While false, commands are still recorded but get no answer.
        /// </summary>
        public bool Answers { get; set; } = true;

        /// <summary>
        /// Sends an unsolicited line such as RING, ^CONN:1,0 or ^CEND:1,0,104,16.
        /// </summary>
        public void SendUnsolicited( string line )
        {
            commandFar.Write( "\r\n" + line + "\r\n" );
        }

        public void WriteAudio( byte[] data )
        {
            audioFar.Write( data, 0, data.Length );
        }

        /// <summary>
        /// Returns the audio bytes that have arrived since the last call.
        /// </summary>
        public byte[] ReadAudio()
        {
            byte[] data = new byte[audioFar.BytesToRead];
            int count = data.Length > 0 ? audioFar.Read( data, 0, data.Length ) : 0;
            Array.Resize( ref data, count );
            return data;
        }

        /// <summary>
        /// Ends both socat processes and removes the port names, as when the modem is unplugged.
        /// </summary>
        public void Unplug()
        {
            foreach( Process socat in new[] { commandSocat, audioSocat } )
            {
                try
                {
                    socat.Kill();
                    socat.WaitForExit();
                }
                catch( InvalidOperationException )
                {
                }
            }

            commandFar.DataReceived -= CommandFar_DataReceived;
            commandFar.Dispose();
            audioFar.Dispose();

            foreach( string name in new[] { CommandPortName, AudioPortName, commandFarName, audioFarName } )
            {
                File.Delete( name );
            }
        }

        public void Dispose()
        {
            Unplug();
            Directory.Delete( directory, true );
        }

        private static Process StartPair( string nearName, string farName )
        {
            Process socat = Process.Start( new ProcessStartInfo( "socat",
                string.Format( "pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", nearName, farName ) ) { UseShellExecute = false } );

            for( int i = 0; i < 100 && !( File.Exists( nearName ) && File.Exists( farName ) ); i++ )
            {
                Thread.Sleep( 50 );
            }

            return socat;
        }

        private static SerialPort OpenFar( string name )
        {
            SerialPort port = new SerialPort( name, 115200, Parity.None, 8, StopBits.One );
            port.Open();
            return port;
        }

        private void CommandFar_DataReceived( object sender, SerialDataReceivedEventArgs e )
        {
            received += commandFar.ReadExisting();

            int end;
            while( ( end = received.IndexOf( '\r' ) ) != -1 )
            {
                string command = received.Substring( 0, end ).Trim();
                received = received.Substring( end + 1 );
                if( command.Length == 0 )
                {
                    continue;
                }

                lock( commands )
                {
                    commands.Add( command );
                }

                bool needsSim = command == "AT+CPIN?" || command.StartsWith( "ATD" );
                if( Answers )
                {
                    commandFar.Write( needsSim && !hasSim ? "\r\nERROR\r\n" : "\r\nOK\r\n" );
                }
            }
        }

        private readonly bool hasSim;
        private readonly string directory;
        private readonly string commandFarName;
        private readonly string audioFarName;
        private readonly Process commandSocat;
        private readonly Process audioSocat;
        private readonly SerialPort commandFar;
        private readonly SerialPort audioFar;
        private readonly List<string> commands = new List<string>();
        private string received = "";
    }
}
