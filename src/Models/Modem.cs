/*
 * Controls one GSM modem through two serial ports: a command port for AT commands and an audio
 * port exposed through AudioPort. The constructor starts a thread that applies pending port names,
 * opens and sets up a closed modem, and pings an open one, closing it on failure so the next pass
 * reopens it. SendATCommand writes a command and waits for the OK or ERROR that Port_DataReceived
 * detects on the serial port's event thread. That handler also raises OnGSMMessage for RING, ^CONN
 * and ^CEND.
 */
using System;
using System.IO.Ports;
using System.Threading;
using TwoGSMModems.Internals;
using TwoGSMModems.Properties;

namespace TwoGSMModems.Models
{
    public sealed class Modem
    {        
        /// <summary>
        /// The thread starts before any port names are set, so its opening attempts fail and repeat
        /// until SetPortNames supplies them. It is a foreground thread, so it keeps the process
        /// alive until Stop.
        /// </summary>
        public Modem( string logName )
        {
            this.logName = logName;

            Thread modemConnectAndPingThread = new Thread( ModemConnectAndPingThreadMethod );
            modemConnectAndPingThread.Start();
        }        

        /// <summary>
        /// Compares against the names in use, not pending ones, and only records the new pair. The
        /// worker thread applies it on its next pass, closing an open modem so it reopens on the
        /// new ports. The names are written before the volatile flag, and the worker reads the flag
        /// first, so it sees them.
        /// </summary>
        public void SetPortNames( string commandPortName, string audioPortName )
        {
            if( this.commandPortName == commandPortName && this.audioPortName == audioPortName )
            {
                // Same port names.
                return;
            }

            commandPortNameNew = commandPortName;
            audioPortNameNew = audioPortName;
            isReopenRequest = true;
        }

        /// <summary>
        /// Setting the event releases any SendATCommand that is waiting, instead of leaving it
        /// until the 10 s timeout. The worker thread ends after its current sleep slice.
        /// </summary>
        public void Stop()
        {
            isStopRequest = true;
            dataReceivedResetEvent.Set();
        }

        public bool Dial( string phone )
        {
            // The trailing semicolon in the ATD dial string asks for a voice call rather than
            // data, following the usual AT dial syntax. Like every command here, this blocks until
            // a reply or the timeout.
            return SendATCommand( string.Format( ATCommandDialFormat, phone ) );
        }

        public bool AcceptCall()
        {
            return SendATCommand( ATCommandAccept );
        }

        public bool SwitchToVoiceMode()
        {
            return SendATCommand( ATCommandSwitchToVoiceMode );
        }

        /// <summary>
        /// The reply is ignored, and when the modem is not open nothing is sent.
        /// </summary>
        public void HangUp()
        {
            SendATCommand( ATCommandHangUp );
        }

        public string CommandPortName
        {
            get { return commandPortName; }
        }

        public string AudioPortName
        {
            get { return audioPortName; }
        }

        /// <summary>
        /// Only a real change logs and raises OnModemStateChanged, so repeated failed openings that
        /// set the same state stay silent. Every assignment here happens on the worker thread, so
        /// handlers run there.
        /// </summary>
        public ModemState ModemState
        {
            get
            {
                return modemState;
            }

            private set
            {
                if( modemState != value )
                {
                    modemState = value;

                    // Write to log.
                    Log.Info( string.Format( "{0}State: {1}", logName, modemState ) );

                    if( OnModemStateChanged != null )
                    {
                        OnModemStateChanged( modemState );
                    }
                }
            }
        }

        public SerialPort AudioPort
        {
            get { return audioPort; }
        }

        public event Action<ModemState> OnModemStateChanged;

        public event Action<GSMMessage> OnGSMMessage;

        #region private methods

        private OpenPortResult OpenCommandPort()
        {
            try
            {
                // Fixed at 115200 baud, 8 data bits, no parity and one stop bit.
                commandPort = new SerialPort( commandPortName, 115200, Parity.None, 8, StopBits.One );
            }
            catch( Exception ex )
            {
                if( Settings.Default.FullDetailsLog == true )
                {
                    Log.ErrorException( string.Format( "Init command port {0}: ", commandPortName ), ex );
                }
                return OpenPortResult.InitError;
            }

            // The handler is attached before Open so no early reply is missed. If Open fails, the
            // object stays in commandPort, and the CloseModem call that follows detaches and
            // disposes it.
            commandPort.DataReceived += Port_DataReceived;
            try
            {
                commandPort.Open();
            }
            catch( Exception ex )
            {
                if( Settings.Default.FullDetailsLog == true )
                {
                    Log.ErrorException( string.Format( "Open command port {0}: ", commandPortName ), ex );
                }
                return OpenPortResult.OpenError;
            }

            return OpenPortResult.OK;
        }

        private void CloseCommandPort()
        {
            if( commandPort == null )
            {
                return;
            }

            // Detaching first stops the handler from being called for this port once it is
            // closing.
            commandPort.DataReceived -= Port_DataReceived;
            try
            {
                commandPort.Close();
            }
            catch
            {
            }

            commandPort.Dispose();

            // Cleared so that a repeated close returns at once and the next open starts fresh.
            commandPort = null;
        }        

        private OpenPortResult OpenAudioPort()
        {
            try
            {
                // Only the name is set; baud rate and other settings stay at the SerialPort
                // defaults. The 500 ms timeouts limit reads and writes made by whatever uses
                // AudioPort.
                audioPort = new SerialPort( audioPortName );
                audioPort.ReadTimeout = AudioPortReadTimeOut;
                audioPort.WriteTimeout = AudioPortWriteTimeOut;
            }
            catch( Exception ex )
            {
                if( Settings.Default.FullDetailsLog == true )
                {
                    Log.ErrorException( string.Format( "Init audio port {0}: ", audioPortName ), ex );
                }
                return OpenPortResult.InitError;
            }

            try
            {
                audioPort.Open();
            }
            catch( Exception ex )
            {
                if( Settings.Default.FullDetailsLog == true )
                {
                    Log.ErrorException( string.Format( "Open audio port {0}: ", audioPortName ), ex );
                }
                return OpenPortResult.OpenError;
            }

            return OpenPortResult.OK;
        }

        private void CloseAudioPort()
        {
            if( audioPort == null )
            {
                return;
            }

            try
            {
                audioPort.Close();
            }
            catch
            {
            }

            audioPort.Dispose();

            audioPort = null;
        }

        /// <summary>
        /// Returns false only when the RSSI or voice setup commands fail. CLIP is retried up to 10
        /// times, 500 ms apart, and its failure is tolerated. A failed SIM check yields ConnectedNoSIM
        /// instead of an error.
        /// </summary>
        private bool SetupModem( out bool isSimInserted )
        {
            isSimInserted = false;

            if( DisableRSSI() == false ) // AT^CURC=0
            {
                // Break initialization.
                return false;
            }

            if( EnableVoiceMode() == false ) // AT^CVOICE=0
            {
                // Break initialization.
                return false;
            }

            // The inner break only cuts the wait short. After Stop the remaining tries still run,
            // but SendATCommand returns false at once, so they cost nothing.
            for( int tryCount = 0; tryCount < 10; tryCount++ )
            {
                if( EnableShowPhoneOnRING() == true ) // AT+CLIP=1
                {
                    break;
                }

                for( int i = 0; i < 5; i++ )
                {
                    // Wait 500 ms.
                    if( isStopRequest == true )
                    {
                        break;
                    }
                    Thread.Sleep( DefaultSettings.SleepPartMs );
                }
            }

            // True whenever AT+CPIN? is answered with OK; the reply text itself is not examined.
            isSimInserted = CheckSIM(); // AT+CPIN?

            return true;
        }

        /// <summary>
        /// A failure to create a port maps to Undefined and a failure to open one maps to
        /// Disconnected. The audio port is tried only after the command port opens. Ports left
        /// behind by a failure are released by the worker thread's following CloseModem call.
        /// </summary>
        private void OpenModem()
        {
            OpenPortResult commandPortResult = OpenCommandPort();
            switch( commandPortResult )
            {
                case OpenPortResult.InitError:
                    ModemState = ModemState.Undefined;
                    break;
                case OpenPortResult.OpenError:
                    ModemState = ModemState.Disconnected;
                    break;
            }
            if( commandPortResult != OpenPortResult.OK )
            {
                return;
            }

            OpenPortResult audioPortResult = OpenAudioPort();
            switch( audioPortResult )
            {
                case OpenPortResult.InitError:
                    ModemState = ModemState.Undefined;
                    break;
                case OpenPortResult.OpenError:
                    ModemState = ModemState.Disconnected;
                    break;
            }
            if( audioPortResult != OpenPortResult.OK )
            {
                return;
            }

            // Must be set before SetupModem, because SendATCommand refuses to send while
            // isModemOpened is false.
            isModemOpened = true;

            bool isSimInserted = false;
            if( SetupModem( out isSimInserted ) == false )
            {
                ModemState = ModemState.Disconnected;
                isModemOpened = false;
                return;
            }
            
            ModemState = isSimInserted ? ModemState.Connected : ModemState.ConnectedNoSIM;
        }

        /// <summary>
        /// Clearing isModemOpened first makes new SendATCommand calls return false before the ports
        /// go away, and the event releases one that is already waiting. ModemState is left
        /// unchanged here; the next OpenModem attempt sets it.
        /// </summary>
        private void CloseModem()
        {
            // Flags.
            isModemOpened = false;

            // Out SendATCommand.
            dataReceivedResetEvent.Set();

            // Ports.
            CloseCommandPort();
            CloseAudioPort();

            // Garbage collector.
            GC.Collect();

            // Wait 1 sec.
            for( int i = 0; i < 10; i++ )
            {
                // The pause is ten sleep slices, cut short by Stop.
                if( isStopRequest == true )
                {
                    break;
                }
                Thread.Sleep( DefaultSettings.SleepPartMs );
            }
        }

        /// <summary>
        /// Each pass handles one reopen request if there is one, then either an opening attempt or
        /// a ping, and then sleeps twenty slices. A failed opening is followed by CloseModem so
        /// that half-opened ports are released before the next try.
        /// </summary>
        private void ModemConnectAndPingThreadMethod()
        {
            while( isStopRequest == false )
            {
                // Check port reopen request.
                if( isReopenRequest == true )
                {
                    // The flag is cleared before the names are copied. A SetPortNames call that
                    // arrives during the copy sets it again and is applied on the next pass.
                    isReopenRequest = false;
                    commandPortName = commandPortNameNew;
                    audioPortName = audioPortNameNew;
                    if( isModemOpened == true )
                    {
                        CloseModem();
                    }
                }

                if( isModemOpened == false )
                {
                    OpenModem();
                    if( isModemOpened == false )
                    {
                        CloseModem();
                    }
                }
                else
                {
                    // A failed ping, including a 10 s timeout, closes the modem, and the next pass
                    // opens and sets it up again.
                    if( Ping() == false )
                    {
                        CloseModem();
                    }
                }

                for( int i = 0; i < 20; i++ )
                {
                    // Wait 2 sec.
                    if( isStopRequest == true )
                    {
                        break;
                    }
                    Thread.Sleep( DefaultSettings.SleepPartMs );
                }
            }
        }

        private void Port_DataReceived( object sender, SerialDataReceivedEventArgs e )
        {
            // The event may still be running when CloseCommandPort closes the port and clears
            // commandPort, so the port is taken from the sender and a failed read is dropped.
            string data;
            try
            {
                data = ( (SerialPort)sender ).ReadExisting();
            }
            catch
            {
                return;
            }

            if( Settings.Default.FullDetailsLog == true )
            {
                Log.Info( string.Format( "{0} [r] {1}", logName, data ) );
            }

            // Each check is independent, so one chunk can both finish a command and raise events.
            // ERROR is checked after OK, so a chunk that carries both leaves dataReceivedResult
            // false.
            if( data.Contains( ATResponseOK ) == true )
            {
                dataReceivedResult = true;
                dataReceivedResetEvent.Set();
            }

            if( data.Contains( ATResponseError ) == true )
            {
                dataReceivedResult = false;
                dataReceivedResetEvent.Set();
            }

            // An event fires once for each received chunk that contains the token, and it runs on
            // the serial port's event thread.
            if( data.Contains( ATResponseRing ) == true )
            {
                if( OnGSMMessage != null )
                {
                    OnGSMMessage( GSMMessage.Ring );
                }
            }

            if( data.Contains( ATResponseConnect ) == true )
            {
                if( OnGSMMessage != null )
                {
                    OnGSMMessage( GSMMessage.CONN );
                }
            }

            if( data.Contains( ATResponseDisconnect ) == true )
            {
                if( OnGSMMessage != null )
                {
                    OnGSMMessage( GSMMessage.CEND );
                }
            }
        }

        /// <summary>
        /// Only one command runs at a time. The reset comes before the write so that only an OK or
        /// ERROR arriving after this point can release the wait. Returns false on a write error, on
        /// no reply within 10 s, on ERROR, or when Stop or CloseModem releases the wait.
        /// </summary>
        private bool SendATCommand( string command )
        {
            if( isModemOpened == false || isStopRequest == true )
            {
                return false;
            }

            lock( atCommandLocker )
            {                
                dataReceivedResetEvent.Reset();
                dataReceivedResult = false;

                // Rechecked after Reset. Otherwise a Stop or CloseModem that signalled just before
                // the reset would be wiped out, and the call would wait out the full timeout.
                if( isModemOpened == false || isStopRequest == true )
                {
                    return false;
                }

                if( Settings.Default.FullDetailsLog == true )
                {
                    Log.Info( string.Format( "{0} [w] {1}", logName, command ) );
                }

                bool hasError = false;
                try
                {
                    // The carriage return terminates the AT command line.
                    commandPort.Write( command + "\r" );
                }
                catch
                {
                    hasError = true;
                }

                // Wait response.
                if( hasError == false )
                {
                    // Waits at most DataReceiveTimeout, 10000 ms. A signal from Stop or CloseModem
                    // returns the false set above, unless an OK arrived first.
                    hasError = !dataReceivedResetEvent.WaitOne( DataReceiveTimeout );
                }
                if( hasError == true )
                {
                    return false;
                }

                return dataReceivedResult;
            }
        }

        private bool Ping()
        {
            return SendATCommand( ATCommandPing );
        }

        private bool DisableRSSI()
        {
            return SendATCommand( ATCommandDisableRSSI );
        }

        private bool EnableVoiceMode()
        {
            return SendATCommand( ATCommandVoiceMode );
        }

        private bool EnableShowPhoneOnRING()
        {
            return SendATCommand( ATCommandShowPhoneOnRing );
        }

        private bool CheckSIM()
        {
            return SendATCommand( ATCommandCheckSim );
        }
        #endregion

        enum OpenPortResult
        {
            OK,
            InitError,
            OpenError,
        }

        #region constants
        private const int AudioPortReadTimeOut = 500;
        private const int AudioPortWriteTimeOut = 500;
        private const int DataReceiveTimeout = 10000;

        private const string ATCommandPing = "AT";
        private const string ATCommandAccept = "ATA";
        private const string ATCommandDialFormat = "ATD{0};";
        private const string ATCommandHangUp = "AT+CHUP";
        private const string ATCommandVoiceMode = "AT^CVOICE=0";
        /// <summary>
        /// In the standard GSM AT command set, +CLIP=1 turns on caller number presentation with
        /// RING and +CPIN? queries SIM PIN status.
        /// </summary>
        private const string ATCommandShowPhoneOnRing = "AT+CLIP=1";
        private const string ATCommandDisableRSSI = "AT^CURC=0";
        private const string ATCommandSwitchToVoiceMode = "AT^DDSETEX=2";
        private const string ATCommandCheckSim = "AT+CPIN?";

        private const string ATResponseConnect = "^CONN";
        private const string ATResponseDisconnect = "^CEND";
        private const string ATResponseRing = "RING";
        /// <summary>
        /// Replies are matched by substring, so any received chunk that contains these texts
        /// counts.
        /// </summary>
        private const string ATResponseOK = "OK";
        private const string ATResponseError = "ERROR";
        #endregion

        #region fields
        /// <summary>
        /// Written on the serial port's event thread and read by the thread inside SendATCommand.
        /// </summary>
        private volatile bool dataReceivedResult = false;

        /// <summary>
        /// Signalled by the port handler on OK or ERROR, and by Stop and CloseModem. Each command
        /// resets it first, so an old signal cannot end the next wait.
        /// </summary>
        private AutoResetEvent dataReceivedResetEvent = new AutoResetEvent( false ); 
        /// <summary>
        /// Serializes commands from the worker thread and from outside callers such as
        /// ModemsManager, so one command's reply is not taken for another's.
        /// </summary>
        private object atCommandLocker = new object();

        private SerialPort commandPort;
        private SerialPort audioPort;

        private volatile bool isStopRequest = false;

        private string commandPortName;
        private string audioPortName;
        private volatile bool isModemOpened = false;

        // New port names.
        private volatile bool isReopenRequest = false;
        private string commandPortNameNew;
        private string audioPortNameNew;

        private ModemState modemState;

        private string logName;
        #endregion
    }
}
