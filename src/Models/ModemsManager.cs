/*
 * Bridges a call arriving on one modem to a number dialled on the other. Both Modem objects report
 * state changes and call events on their own threads, and the handlers turn these into messages on
 * a concurrent queue. A single queue thread applies the messages in order to the state machine
 * held in ModemsManagerState. Entering a state issues that state's commands: dialling out,
 * answering the incoming call, switching both modems to voice and starting the worker on their
 * audio ports, or hanging both up. When the program is not activated, a timer ends each bridged
 * call after 12 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;
using TwoGSMModems.Internals;
using TwoGSMModems.Properties;
using TwoGSMModems.RWThreads;

namespace TwoGSMModems.Models
{
    public sealed class ModemsManager
    {
        enum ModemMessageType
        {
            Empty,
            Connected,
            Disconnected,
            Ring,
            CallStart,
            CallEnd
        }

        enum ModemType
        {
            ModemIn,
            ModemOut
        }

        struct ModemTypeMessage
        {
            public ModemType ModemType;
            public ModemMessageType Message;
        }

        /// <summary>
        /// The queue thread is a foreground thread, so Stop is needed for the process to exit. The
        /// licence timer is only configured here; StartTimer starts it.
        /// </summary>
        public ModemsManager()
        {
            Thread queueWorkerThread = new Thread( QueueWorkerThreadMethod );
            queueWorkerThread.Start();

            modemIn = new Modem( "ModemIN" );
            modemOut = new Modem( "ModemOUT" );
            modemIn.OnModemStateChanged += ModemIn_OnModemStateChanged;
            modemIn.OnGSMMessage += ModemIn_OnGSMMessage;
            modemOut.OnModemStateChanged += ModemOut_OnModemStateChanged;
            modemOut.OnGSMMessage += ModemOut_OnGSMMessage;

            UpdatePortNamesFromSettings();

            licenseTimer.Interval = TimeSpan.FromSeconds( 12 );
            licenseTimer.Tick += LicenseTimer_Tick;
        }

        /// <summary>
        /// Changed only through the ModemsManagerState setter, and only an actual change runs the
        /// entry actions.
        /// </summary>
        private ModemsManagerState modemsManagerState;

        private volatile bool isStopRequest = false;

        private Modem modemIn;
        public Modem ModemIn
        {
            get { return modemIn; }
        }

        private Modem modemOut;
        public Modem ModemOut
        {
            get { return modemOut; }
        }

        /// <summary>
        /// The modems apply the new names on their own threads, and SetPortNames ignores a pair
        /// that is unchanged.
        /// </summary>
        public void UpdatePortNamesFromSettings()
        {
            Settings s = Settings.Default;
            modemIn.SetPortNames( s.CommandPortIn, s.AudioPortIn );
            modemOut.SetPortNames( s.CommandPortOut, s.AudioPortOut );
        }

        /// <summary>
        /// The modems and the audio relay are stopped first; then the flag is set and the event
        /// signalled so the queue thread wakes and exits.
        /// </summary>
        public void Stop()
        {
            modemIn.Stop();
            modemOut.Stop();
            worker.Stop();
            isStopRequest = true;
            queueEvent.Set();
        }


        #region private methods

        /// <summary>
        /// An AutoResetEvent can merge several Set calls into one wake-up, so each wake drains the
        /// whole queue. Messages are handled one at a time on this thread, in arrival order.
        /// </summary>
        private void QueueWorkerThreadMethod()
        {
            while( isStopRequest == false )
            {
                queueEvent.WaitOne();

                ModemTypeMessage message;
                while( isStopRequest == false && queue.TryDequeue( out message ) == true )
                {
                    ProcessMessage( message );
                }
            }
        }

        private void ProcessMessage( ModemTypeMessage message )
        {
            Log.Info( string.Format( "Message [{0}] {1}", message.ModemType, message.Message ) );

            switch( message.ModemType )
            {
                case ModemType.ModemIn:
                    ProcessMessageIn( message.Message );
                    break;

                case ModemType.ModemOut:
                    ProcessMessageOut( message.Message );
                    break;
            }
        }

        /// <summary>
        /// Incoming-side flow: a Ring in WaitModemInCall dials out, and CONN here while waiting for
        /// the incoming side starts the audio bridge. CEND from either side resets to
        /// WaitModemInCall, unless a modem is disconnected (WaitModems).
        /// </summary>
        private void ProcessMessageIn( ModemMessageType message )
        {
            switch( message )
            {
                case ModemMessageType.Disconnected:
                    ModemsManagerState = ModemsManagerState.WaitModems;
                    break;
                // Both modems must be Connected, so whichever one reports second moves WaitModems
                // to WaitModemInCall.
                case ModemMessageType.Connected:
                    if( ModemsManagerState == ModemsManagerState.WaitModems && ModemOut.ModemState == ModemState.Connected )
                    {
                        ModemsManagerState = ModemsManagerState.WaitModemInCall;
                    }
                    break;
                case ModemMessageType.Ring:
                    if( ModemsManagerState == ModemsManagerState.WaitModemInCall )
                    {
                        ModemsManagerState = ModemsManagerState.WaitModemOutConnected;
                    }
                    break;
                // An incoming CONN only counts after AcceptCall was issued on entering
                // WaitModemInConnected.
                case ModemMessageType.CallStart:
                    if( ModemsManagerState == ModemsManagerState.WaitModemInConnected )
                    {
                        ModemsManagerState = ModemsManagerState.Calling;
                    }
                    break;
                case ModemMessageType.CallEnd:
                    if( ModemsManagerState != ModemsManagerState.WaitModems )
                    {
                        ModemsManagerState = ModemsManagerState.WaitModemInCall;
                    }
                    break;
            }
        }

        private void ProcessMessageOut( ModemMessageType message )
        {
            switch( message )
            {
                case ModemMessageType.Disconnected:
                    ModemsManagerState = ModemsManagerState.WaitModems;
                    break;
                case ModemMessageType.Connected:
                    if( ModemsManagerState == ModemsManagerState.WaitModems && ModemIn.ModemState == ModemState.Connected )
                    {
                        ModemsManagerState = ModemsManagerState.WaitModemInCall;
                    }
                    break;
                // A CONN from the dialled side while dialling moves on to WaitModemInConnected,
                // whose entry action answers the incoming call.
                case ModemMessageType.CallStart:
                    if( ModemsManagerState == ModemsManagerState.WaitModemOutConnected )
                    {
                        ModemsManagerState = ModemsManagerState.WaitModemInConnected;
                    }
                    break;
                case ModemMessageType.CallEnd:
                    if( ModemsManagerState != ModemsManagerState.WaitModems )
                    {
                        ModemsManagerState = ModemsManagerState.WaitModemInCall;
                    }
                    break;
            }
        }

        private void ModemIn_OnModemStateChanged( ModemState modemState )
        {
            AddModemStateChanged( ModemType.ModemIn, modemState );
        }
        
        private void ModemIn_OnGSMMessage( GSMMessage gsmMessage )
        {
            AddModemGSMMessage( ModemType.ModemIn, gsmMessage );
        }

        private void ModemOut_OnModemStateChanged( ModemState modemState )
        {
            AddModemStateChanged( ModemType.ModemOut, modemState );
        }

        private void ModemOut_OnGSMMessage( GSMMessage gsmMessage )
        {
            AddModemGSMMessage( ModemType.ModemOut, gsmMessage );
        }

        /// <summary>
        /// Every state other than Connected, including ConnectedNoSIM, counts as Disconnected.
        /// </summary>
        private void AddModemStateChanged( ModemType modemType, ModemState modemState )
        {
            ModemMessageType message = modemState == ModemState.Connected ? ModemMessageType.Connected : ModemMessageType.Disconnected;

            AddMessageToQueue( new ModemTypeMessage { ModemType = modemType, Message = message } );
        }

        private void AddModemGSMMessage( ModemType modemType, GSMMessage gsmMessage )
        {
            // GSMMessage values other than the three mapped ones stay Empty and are dropped.
            ModemMessageType message = ModemMessageType.Empty;
            switch( gsmMessage )
            {
                case GSMMessage.Ring:
                    message = ModemMessageType.Ring;
                    break;
                case GSMMessage.CONN:
                    message = ModemMessageType.CallStart;
                    break;
                case GSMMessage.CEND:
                    message = ModemMessageType.CallEnd;
                    break;
            }

            if( message != ModemMessageType.Empty )
            {
                AddMessageToQueue( new ModemTypeMessage { ModemType = modemType, Message = message } );
            }
        }

        private ConcurrentQueue<ModemTypeMessage> queue = new ConcurrentQueue<ModemTypeMessage>();
        private AutoResetEvent queueEvent = new AutoResetEvent( false );
        /// <summary>
        /// Runs on the modems' threads. The message is enqueued before the signal, so the queue
        /// thread finds it when it wakes.
        /// </summary>
        private void AddMessageToQueue( ModemTypeMessage message )
        {
            queue.Enqueue( message );
            queueEvent.Set();
        }

        /// <summary>
        /// Entry actions run inside the setter and block on modem commands for up to 10 s each.
        /// Example path: a Ring on the in modem gives WaitModemOutConnected and Dial. CONN on the
        /// out modem gives WaitModemInConnected and AcceptCall. CONN on the in modem gives Calling:
        /// both switch to voice, the worker starts, and the licence timer may start.
        /// </summary>
        private ModemsManagerState ModemsManagerState
        {
            get
            {
                return modemsManagerState;
            }

            set
            {
                if( modemsManagerState != value )
                {
                    modemsManagerState = value;
                    Log.Info( string.Format( "ModemsManagerState: {0}", modemsManagerState ) );

                    switch( modemsManagerState )
                    {
                        case ModemsManagerState.WaitModemInCall:
                        // WaitModems shares these actions, and HangUp on a modem that is not open
                        // sends nothing.
                        case ModemsManagerState.WaitModems:
                            StopTimer();
                            worker.Stop();
                            modemIn.HangUp();
                            modemOut.HangUp();
                            break;
                        case ModemsManagerState.WaitModemOutConnected:
                            if( modemOut.Dial( Settings.Default.LocalAbonentPhone ) == false )
                            {
                                // A failed command re-enters the setter with WaitModemInCall,
                                // which hangs both modems up and raises the event. The outer call
                                // then raises it again with the field's current value, so
                                // subscribers see WaitModemInCall twice and never the failed
                                // state.
                                ModemsManagerState = ModemsManagerState.WaitModemInCall;
                            }
                            break;
                        case ModemsManagerState.WaitModemInConnected:
                            if( modemIn.AcceptCall() == false )
                            {
                                ModemsManagerState = ModemsManagerState.WaitModemInCall;
                            }
                            break;
                        case ModemsManagerState.Calling:

                            bool hasError = false;
                            // The out modem is switched only if the in modem succeeded, and the
                            // worker and timer start only after both have.
                            if( modemIn.SwitchToVoiceMode() == false )
                            {
                                hasError = true;
                            }
                            else
                            {
                                if( modemOut.SwitchToVoiceMode() == false )
                                {
                                    hasError = true;
                                }
                                else
                                {
                                    worker.Start( modemIn.AudioPort, modemOut.AudioPort );
                                    StartTimer();
                                }
                            }

                            if( hasError == true )
                            {
                                ModemsManagerState = ModemsManagerState.WaitModemInCall;
                            }
                            break;
                    }

                    if( OnModemsManagerStateChanged != null )
                    {
                        OnModemsManagerStateChanged( modemsManagerState );
                    }
                }
            }
        }

        public event Action<ModemsManagerState> OnModemsManagerStateChanged;

        private void StartTimer()
        {
            // IsActivated caches its first answer, so activation made later takes effect only
            // through Activator.SaveToFile setting that cache.
            if( Internals.Activator.IsActivated == false )
            {
                licenseTimer.Start();
            }
        }

        private void StopTimer()
        {
            licenseTimer.Stop();
        }

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, which is
        /// the thread constructing ModemsManager.
        /// </summary>
        private DispatcherTimer licenseTimer = new DispatcherTimer();
        /// <summary>
        /// Receives both audio ports on entering Calling. It is stopped whenever the state returns
        /// to WaitModemInCall or WaitModems, and in Stop.
        /// </summary>
        private IRWThread worker = new Thread1();
        /// <summary>
        /// Fires once, 12 s after StartTimer, and ends the call only if the state is still Calling.
        /// This state change runs on the dispatcher thread, not on the queue thread.
        /// </summary>
        private void LicenseTimer_Tick( object sender, EventArgs e )
        {
            licenseTimer.Stop();            
            if( ModemsManagerState == ModemsManagerState.Calling )
            {
                ModemsManagerState = ModemsManagerState.WaitModemInCall;
            }
        }
        #endregion
    }    
}
