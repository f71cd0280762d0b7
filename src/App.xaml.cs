/*
 * Sets up the application. Logging starts before anything else and stops on exit, a splash screen
 * covers start-up, the computer identifier is refreshed and the saved modem settings are logged,
 * and only then is the main window created and shown. Exceptions on the UI thread are logged and
 * shown in an ExceptionWindow that can let the user continue, while exceptions from other threads
 * are only logged. The isInit flag decides both who owns the error window and how ShutdownApp ends
 * the process.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using TwoGSMModems.Internals;
using TwoGSMModems.Properties;
using TwoGSMModems.Views.Windows;
using Activator = TwoGSMModems.Internals.Activator;

namespace TwoGSMModems
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public sealed partial class App : System.Windows.Application
    {
        /// <summary>
        /// Becomes true only after MainWindow has been assigned in OnStartup; before that there is
        /// no main window to own dialogs or to close.
        /// </summary>
        private bool isInit;

        public App()
        {
            // Subscribed in the constructor, so failures on other threads are logged even while
            // start-up is still running.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            Log.Start();

            SplashScreen splashScreen = new SplashScreen(@"Resources/Images/icon.ico");
            // Passing true lets the splash screen close itself once the application has loaded.
            splashScreen.Show(true);

            Activator.UpdateComputerID();

            Settings settings = Settings.Default;
            Log.Info(String.Format("Settings loaded: {0},{1}:{2},{3}:{4},{5}",
                settings.LocalAbonentPhone, 
                settings.CommandPortIn, settings.AudioPortIn, 
                settings.CommandPortOut, settings.AudioPortOut,
                settings.FullDetailsLog));

            MainWindow = new MainWindow();
            // Set only after the constructor succeeds, so an exception thrown inside the
            // MainWindow constructor still sees isInit as false.
            isInit = true;
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Log.Stop();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exception = e.Exception;

            Log.FatalException("Unhandled Exception in UI thread: ", exception);

            var f = new ExceptionWindow
            {
                Owner = (this.isInit) ? this.MainWindow : null,
                Body = exception.ToString(),
            };

            // During start-up there is no main window, so the error dialog becomes the main window
            // and closing it shuts the application down.
            if (!this.isInit)
            {
                this.MainWindow = f;
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }

            f.ShowDialog();
            // Marking the exception handled keeps the process running after the dialog returns,
            // for example when the user picks Resume.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.FatalException("Unhandled Exception in other thread: ", (e.ExceptionObject as Exception));
        }

        #region public members

        public void ShutdownApp()
        {
            // After start-up, closing the main window runs its closing logic and then ends the
            // application through OnMainWindowClose; before that, Shutdown is called directly.
            if (isInit)
            {
                MainWindow.Close();
            }
            else
            { 
                Shutdown();    
            }
        }

        #endregion
    }
}
