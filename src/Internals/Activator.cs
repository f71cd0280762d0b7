/*
 * Decides whether the program is activated by checking an RSA signature over a hardware-derived
 * computer ID, and stores an accepted key in an XML file. The static constructor loads the public
 * key from an application resource into RSA. UpdateComputerID builds the ID from the first
 * processor's ID and drive C's volume serial. IsActivated reads the license file once, verifies
 * its root text with CheckKey and caches the answer. Check verifies a key supplied elsewhere, and
 * SaveToFile writes a key into the file and marks the cached state activated. UpdateComputerID
 * must run before the first IsActivated read or Check, since both verify against ComputerID.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace TwoGSMModems.Internals
{
    /// <summary>
    /// Аквивация ключом.
    /// </summary>
    static class Activator
    {
        /// <summary>
        /// The path is the bare file name, so XmlDocument.Load and the writer resolve it against
        /// the process's current directory.
        /// </summary>
        private static readonly string LicenseFileName = "License.xml";
        private static string LicenseFilePath;
        private static string RSAPublicKey;

        internal static string ComputerID
        {
            get;
            private set;
        }

        /// <summary>
        /// The first read computes the result and caches it in isActivated, and later reads never
        /// open the file again. A license written after that first read only counts through
        /// SaveToFile, which sets the cache directly.
        /// </summary>
        internal static bool IsActivated
        {
            get
            {
                if( isActivated.HasValue == false )
                {
                    isActivated = CheckActivation();
                    if( isActivated.Value == true )
                    {
                        // Set only when a valid license was read. A missing or invalid file leaves
                        // the property at its last assigned value.
                        IsLicenseFileExists = true;
                    }
                }

                return isActivated.Value;
            }
        }

        internal static bool IsLicenseFileExists
        {
            get;
            set;
        }

        private static RSACryptoServiceProvider RSA;
        private static SHA1CryptoServiceProvider SHA;
        private static bool? isActivated = null;

        /// <summary>
        /// Runs before the first use of any member, so the key resource must be readable by then.
        /// RSA holds only the public key, so it can verify signatures but not create them.
        /// </summary>
        static Activator()
        {
            LicenseFilePath = LicenseFileName;

            LoadPublicKey();

            RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString( RSAPublicKey );

            SHA = new SHA1CryptoServiceProvider();
        }

        static private void LoadPublicKey()
        {
            // The pack URI resolves a resource compiled into the WPF application. The whole text
            // must be the XML key form that FromXmlString expects.
            using( Stream stream = System.Windows.Application.GetResourceStream( new Uri( "pack://application:,,,/Keys/PublicKey.txt" ) ).Stream )
            {
                using( StreamReader reader = new StreamReader( stream ) )
                {
                    RSAPublicKey = reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// A missing, unreadable or malformed file, or a root element not named computerid, is
        /// swallowed and yields false. Otherwise the root's inner text is taken as the Base64
        /// signature.
        /// </summary>
        static private bool CheckActivation()
        {
            bool result = false;

            XmlDocument xmlDoc = new XmlDocument();

            bool hasElement = false;
            try
            {
                xmlDoc.Load( LicenseFilePath );
                hasElement = xmlDoc.DocumentElement.Name == "computerid";
            }
            catch
            {
            }

            if( hasElement == true )
            {
                string key = xmlDoc.DocumentElement.InnerText;
                if( CheckKey( ComputerID, key ) == true )
                {
                    result = true;
                }
            }

            return result;
        }

        static internal bool Check( string key )
        {
            return CheckKey( ComputerID, key );
        }

        /// <summary>
        /// The ID is encoded as UTF-16 (Encoding.Unicode) and hashed with SHA-1, and the
        /// Base64-decoded key is checked as the RSA signature over it. Bad Base64, a null ID or
        /// key, or any other exception gives false instead of throwing.
        /// </summary>
        static private bool CheckKey( string id, string key )
        {
            bool result = false;

            try
            {
                result = RSA.VerifyData( System.Text.Encoding.Unicode.GetBytes( id ), SHA, Convert.FromBase64String( key ) );
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Queries the hardware through WMI on every call. The result replaces ComputerID for all
        /// later Check and IsActivated work.
        /// </summary>
        static internal void UpdateComputerID()
        {
            ComputerID = GetComputerID();
        }

        static private string GetComputerID()
        {
            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

            // Returned unchanged if any step throws, so a failure after the processor query still
            // discards cpuId.
            string result = "Не удалось получить ID";

            try
            {
                #region CPU
                string cpuId = string.Empty;
                System.Management.ManagementClass mc = new System.Management.ManagementClass( "win32_processor" );

                // Only the first processor instance is read. With none, cpuId stays empty and the
                // ID is just the volume serial.
                foreach( System.Management.ManagementObject item in mc.GetInstances() )
                {
                    cpuId = item.Properties["processorID"].Value.ToString();
                    break;
                }

                timer.Stop();
                timer.Restart();
                #endregion

                #region C disk
                string wmicDrive = "C";

                // Binds to the WMI object for logical disk C: by its key path, and Get loads its
                // properties. A missing drive or property throws into the catch.
                System.Management.ManagementObject dsk = new System.Management.ManagementObject( @"win32_logicaldisk.deviceid=""" + wmicDrive + @":""" );
                dsk.Get();

                string volumeSerial = dsk["VolumeSerialNumber"].ToString();
                timer.Stop();
                #endregion

                // Example: processor ID P and volume serial V give the ID P followed directly by
                // V, with no separator.
                result = cpuId + volumeSerial;
            }
            catch( Exception ex )
            {
                Log.FatalException( "GetComputerID", ex );
            }

            return result;
        }

        /// <summary>
        /// Creates the parent directory only when the path has one, so a bare file name is written
        /// into the current directory. Writes an XML declaration and an empty computerid root,
        /// replacing any existing file.
        /// </summary>
        static private void CreateXML( string filename )
        {
            string directoryPath = System.IO.Path.GetDirectoryName( filename );
            if( string.IsNullOrEmpty( directoryPath ) == false && Directory.Exists( directoryPath ) == false )
            {
                Directory.CreateDirectory( directoryPath );
            }

            using( XmlTextWriter textWriter = new XmlTextWriter( filename, System.Text.Encoding.UTF8 ) )
            {
                textWriter.Formatting = Formatting.Indented;

                textWriter.WriteStartDocument();
                textWriter.WriteStartElement( "computerid" );

                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// The cache is set to activated before the file is touched, whatever the key. The key is
        /// not verified here; Check does that against ComputerID. If the file is missing or its
        /// root is not computerid, it is rebuilt empty and reloaded, and then the root text becomes
        /// the key. Errors from CreateXML, Load or Save propagate; otherwise the result is always
        /// true.
        /// </summary>
        static internal bool SaveToFile( string key )
        {
            isActivated = true;

            bool hasElement = false;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load( LicenseFilePath );
                hasElement = xmlDoc.DocumentElement.Name == "computerid";
            }
            catch
            {
            }

            if( hasElement == false )
            {
                CreateXML( LicenseFilePath );
                xmlDoc.Load( LicenseFilePath );
            }

            xmlDoc.DocumentElement.InnerText = key;
            xmlDoc.Save( LicenseFilePath );

            return true;
        }
    }
}
