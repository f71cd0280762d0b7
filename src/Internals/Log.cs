/*
 * Puts a single NLog logger behind static methods, so callers log without their own logger
 * instances. Start writes a trace banner with the time, product details, operating system and
 * processor data, then an Info start line. Stop writes the matching Info line. The other methods
 * forward one message, or a message with an exception, at the named level.
 */
using System;
using System.Linq;
using System.Management;
using NLog;

namespace TwoGSMModems.Internals
{
	internal static class Log
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public static void Start()
		{
			logger.Trace("--------------------------------------------------------------------------------");
			logger.Trace("Log on " + DateTime.Now.ToString("yyyy-MM-dd H:mm:ss"));
			logger.Trace(AssemblyInformation.GetProductName() + " Version " + AssemblyInformation.GetVersion() + " " + AssemblyInformation.GetCopyright() + " " + AssemblyInformation.GetCompanyName());
			logger.Trace(Environment.OSVersion.VersionString + " " + Environment.OSVersion.Platform + " " + Environment.OSVersion.ServicePack);
			object sysInfo;
			// The OS caption comes from WMI, and the using blocks dispose both the searcher and
			// the result collection.
			using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
			using (var collection = searcher.Get())
			{
				var sysInfoWMI = from os in collection.Cast<ManagementObject>()
									select os.GetPropertyValue("Caption");
				// With no rows, FirstOrDefault returns null and the name is logged as Unknown.
				sysInfo = sysInfoWMI.FirstOrDefault();
			}
			string sysName = sysInfo != null ? sysInfo.ToString() : "Unknown";
			logger.Trace(sysName);
			logger.Trace(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"));
			logger.Trace("x64: " + Environment.Is64BitOperatingSystem.ToString());

			logger.Info(AssemblyInformation.GetProductName() + " Started");
		}

		public static void Stop()
		{
			logger.Info(AssemblyInformation.GetProductName() + " Stopped");
		}

		public static void Trace(string message)
		{
			logger.Trace(message);
		}

		public static void Info(string message)
		{
			logger.Info(message);
		}

		public static void Warn(string message)
		{
			logger.Warn(message);
		}

		public static void Error(string message)
		{
			logger.Error(message);
		}

		public static void Fatal(string message)
		{
			logger.Fatal(message);
		}

		public static void ErrorException(string message, Exception exception)
		{
			// NLog takes the exception before the message, the reverse of this method's parameter
			// order.
			logger.Error(exception, message);
		}

		public static void FatalException(string message, Exception exception)
		{
			logger.Fatal(exception, message);
		}
	}
}
