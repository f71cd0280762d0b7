/*
 * A dialog that shows an exception's text and offers four choices: mail the text to the support
 * address from the settings, resume, restart or exit. Exit and restart both go through
 * App.ShutdownApp, so the way the application ends depends on whether start-up had finished.
 */
using System.Windows;
using TwoGSMModems.Internals;
using TwoGSMModems.Properties;

namespace TwoGSMModems.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для ExceptionWindow.xaml
    /// </summary>
    public sealed partial class ExceptionWindow : Window
    {
        private App app;

        public ExceptionWindow()
        {
            InitializeComponent();
            // Cached once; the handlers below rely on the running application being this App type.
            this.app = App.Current as App;
        }

        public string Body
        {
            get { return this.ErrorInfo.Text; }
            set { this.ErrorInfo.Text = value; }
        }

        private void SendButton_Click(object sender, RoutedEventArgs ev)
        {
            string to = Settings.Default.SupportEmail;
            string subj = "Информация по ошибке в приложении " + AssemblyInformation.GetProductName();
            string body = this.Body;

            Stuff.SendEmail(to, subj, body);
        }
        
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            app.ShutdownApp();
        }

        private void ResumeButton_Click(object sender, RoutedEventArgs e)
        {
            // A true result closes the dialog, and the caller then marks the exception handled so
            // the program keeps running.
            this.DialogResult = true;
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            Stuff.StartCurrentApp();
            app.ShutdownApp();
        }
    }
}
