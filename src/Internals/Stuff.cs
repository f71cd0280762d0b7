using System.Diagnostics;
using System.Windows;

namespace TwoGSMModems.Internals
{
	internal static class Stuff
	{
		/// <summary>
		/// Arguments are inserted without escaping; '&amp;', '?' or spaces inside them change how
		/// the mail client reads the link.
		/// </summary>
		public static void SendEmail(string mailto, string subject, string body)
		{
			Process.Start(string.Format("mailto:{0}?Subject={1}&Body={2}", mailto, subject, body));
		}

		/// <summary>
		/// Launches a second instance of this executable; it does not close the current one.
		/// </summary>
		public static void StartCurrentApp()
		{
			Process.Start(Application.ResourceAssembly.Location);
		}
	}
}
