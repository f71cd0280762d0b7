using System.Reflection;

namespace TwoGSMModems.Internals
{
    /// <summary>
    /// Every member reads the entry assembly, so each returns data for the running executable, not
    /// for this library.
    /// </summary>
    internal static class AssemblyInformation
    {
        public static string GetProductName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }

        public static string GetVersion()
        {
            return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        public static string GetCompanyName()
        {
            // Throws NullReferenceException if the attribute is missing.
            return ( (AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute( Assembly.GetEntryAssembly(), typeof( AssemblyCompanyAttribute ) ) ).Company;
        }

        public static string GetCopyright()
        {
            return ( (AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute( Assembly.GetEntryAssembly(), typeof( AssemblyCopyrightAttribute ) ) ).Copyright;
        }

        public static string GetLocation()
        {
            return System.Reflection.Assembly.GetEntryAssembly().Location;
        }
    }
}
