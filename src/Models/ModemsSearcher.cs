/*
 * Periodically lists the modems attached, as pairs of COM port names. A background thread queries
 * WMI for Win32_PnPEntity devices of one device class, splits each caption into a name and a port,
 * and groups the entries by a segment of their DeviceID. Each group holding both captionPC and
 * captionApp entries becomes a ModemInfo, with the first as command port and the second as audio
 * port. ModemsUpdated receives a fresh list on every pass, even an empty one.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using TwoGSMModems.Internals;

namespace TwoGSMModems.Models
{
    internal sealed class ModemsSearcher
    {
        struct DeviceInfo
        {
            /// <summary>
            /// The default struct has NotEmpty false and null strings. Only the constructor sets
            /// NotEmpty, which marks a parsed entry.
            /// </summary>
            public static readonly DeviceInfo Empty = new DeviceInfo();
            public readonly bool NotEmpty;

            public DeviceInfo( string deviceIDShort, string captionShort, string portName )
            {
                NotEmpty = true;
                DeviceIDShort = deviceIDShort;
                CaptionShort = captionShort;
                PortName = portName;
            }

            public string DeviceIDShort
            {
                get;
                private set;
            }

            public string CaptionShort
            {
                get;
                private set;
            }

            public string PortName
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Each call starts a new foreground thread, so Stop must be called for the process to end.
        /// </summary>
        public void Start()
        {
            searcherThread = new Thread( SearcherThreadMethod );
            searcherThread.Start();
        }

        /// <summary>
        /// Takes effect between sleep slices or after the current WMI query finishes.
        /// </summary>
        public void Stop()
        {
            isStopRequest = true;
        }

        public event Action<IEnumerable<ModemInfo>> ModemsUpdated;

        #region Private methods

        private void SearcherThreadMethod()
        {
            while( isStopRequest == false )
            {
                List<ModemInfo> list = GetAllModems();

                if( ModemsUpdated != null )
                {
                    ModemsUpdated( list );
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

        /// <summary>
        /// Returns the text between the first '&amp;' at or after index 28 and the next '&amp;'. It
        /// returns null when the ID is 28 characters or shorter or when either '&amp;' is missing.
        /// Example: with '&amp;' at 30 and 37, it returns the six characters at 31 through 36.
        /// </summary>
        private string ParseDeviceID( string deviceID )
        {
            string str = null;

            if( deviceID.Length > 28 )
            {
                int idx1 = deviceID.IndexOf( '&', 28 );
                if( idx1 != -1 )
                {
                    idx1++;
                    int idx2 = deviceID.IndexOf( '&', idx1 );
                    if( idx2 != -1 )
                    {
                        str = deviceID.Substring( idx1, idx2 - idx1 );
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Splits a caption of the form name (port) at the last ')' and the '(' before it. Example:
        /// in Foo Bar (COM5), '(' is at 8 and ')' at 13, giving Foo Bar from the 7 characters
        /// before the space and COM5 from the 4 characters starting at 9. A caption without both
        /// brackets, or one starting with '(', gives null.
        /// </summary>
        private Tuple<string, string> ParseCaption( string caption )
        {
            int i2 = caption.LastIndexOf( ')' );
            if( i2 != -1 )
            {
                int i1 = caption.LastIndexOf( '(', i2 - 1 );
                if( i1 != -1 )
                {
                    if( i1 > 0 )
                    {
                        // i1 - 1 drops the character just before '(', the space in the expected
                        // format.
                        string c1 = caption.Substring( 0, i1 - 1 );
                        string c2 = caption.Substring( i1 + 1, i2 - i1 - 1 );
                        return new Tuple<string, string>( c1, c2 );
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A missing Caption or DeviceID makes the indexer or ToString throw, which yields Empty. A
        /// caption or ID that does not parse also yields Empty.
        /// </summary>
        private DeviceInfo ParseInfo( ManagementObject queryObj )
        {
            string caption = null;
            string deviceID = null;

            try
            {
                caption = queryObj["Caption"].ToString();
                deviceID = queryObj["DeviceID"].ToString();
            }
            catch
            {
                return DeviceInfo.Empty;
            }

            Tuple<string, string> captionPair = ParseCaption( caption );
            if( captionPair != null )
            {
                string captionShort = captionPair.Item1;
                string portName = captionPair.Item2;
                string deviceIDShort = ParseDeviceID( deviceID );
                if( deviceIDShort != null )
                {
                    return new DeviceInfo( deviceIDShort, captionShort, portName );
                }
            }

            return DeviceInfo.Empty;
        }

        /// <summary>
        /// Within a group, the last entry with each caption wins, and groups missing either
        /// interface are left out.
        /// </summary>
        private List<ModemInfo> DictToList( Dictionary<string, List<DeviceInfo>> devices )
        {
            List<ModemInfo> result = new List<ModemInfo>();

            foreach( string key in devices.Keys )
            {
                string commandPortName = null;
                string audioPortName = null;

                foreach( DeviceInfo info in devices[key] )
                {
                    if( info.CaptionShort == captionPC )
                    {
                        commandPortName = info.PortName;
                    }
                    else if( info.CaptionShort == captionApp )
                    {
                        audioPortName = info.PortName;
                    }
                }

                if( commandPortName != null && audioPortName != null )
                {
                    result.Add( new ModemInfo { CommandPortName = commandPortName, AudioPortName = audioPortName } );
                }
            }

            return result;
        }

        private List<ModemInfo> GetAllModems()
        {
            Dictionary<string, List<DeviceInfo>> devices = new Dictionary<string, List<DeviceInfo>>();

            // The ClassGuid filter limits results to a single device class, and the query runs
            // fresh on every pass.
            using( ManagementObjectSearcher searcher = new ManagementObjectSearcher( @"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"" ) )
            {
                using( ManagementObjectCollection collection = searcher.Get() )
                {
                    foreach( ManagementObject obj in collection )
                    {
                        DeviceInfo deviceInfo = ParseInfo( obj );
                        if( deviceInfo.NotEmpty == true )
                        {
                            // Entries that share DeviceIDShort are grouped as the interfaces of
                            // one modem.
                            if( devices.ContainsKey( deviceInfo.DeviceIDShort ) == false )
                            {
                                devices.Add( deviceInfo.DeviceIDShort, new List<DeviceInfo>() );
                            }

                            devices[deviceInfo.DeviceIDShort].Add( deviceInfo );
                        }

                        obj.Dispose();
                    }
                }
            }

            return DictToList( devices );
        }
        #endregion

        #region Fields & Constants
        /// <summary>
        /// The exact caption texts, once the port suffix is removed, that mark the command
        /// interface and the audio interface.
        /// </summary>
        private const string captionPC = "HUAWEI Mobile Connect - 3G PC UI Interface";
        private const string captionApp = "HUAWEI Mobile Connect - 3G Application Interface";

        private Thread searcherThread;
        private volatile bool isStopRequest = false;
        #endregion
    }
}
