using System;
using System.Diagnostics;
using System.Windows;

namespace TwoGSMModems.Internals
{
	internal static class Stuff
	{
		/// <summary>
		/// The subject and body are escaped, so '&amp;', '?' or line breaks inside them stay in
		/// their own fields.
		/// </summary>
		public static void SendEmail(string mailto, string subject, string body)
		{
			Process.Start(string.Format("mailto:{0}?Subject={1}&Body={2}", mailto, Uri.EscapeDataString(subject), Uri.EscapeDataString(body)));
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
