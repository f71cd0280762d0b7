/*
 * An About dialog that fills its text runs from the assembly attributes and builds mail and web
 * links from the application settings; clicking either link hands its URI to the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using TwoGSMModems.Internals;
using TwoGSMModems.Properties;

namespace TwoGSMModems.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для AboutWindow.xaml
    /// </summary>
    public sealed partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            UpdateInfo();
        }

        private void UpdateInfo()
        {
            this.AppNameRun.Text = AssemblyInformation.GetProductName();
            this.AppVersionRun.Text = AssemblyInformation.GetVersion();
            this.AppCopyrightRun.Text = AssemblyInformation.GetCopyright();
            this.AppCompanyRun.Text = AssemblyInformation.GetCompanyName();

            var settings = Settings.Default;

            string email = settings.SupportEmail;
            string site = settings.Site;

            this.EmailHyperlink.NavigateUri = new Uri("mailto:" + email);
            this.SiteHyperlink.NavigateUri = new Uri("http://" + site);
            this.EmailRun.Text = email;
            this.SiteRun.Text = site;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI opens with the system's default handler, such as a mail client or a browser,
            // and marking the event handled stops further routing of the navigation request.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        
    }
}
