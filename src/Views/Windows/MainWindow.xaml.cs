/*
 * The main window builds one ModemsManager, passes it to MainViewModel and binds the two modem
 * controls to its incoming and outgoing modems. It implements IMainView, so the view model can
 * open the settings, about and activation dialogs and ask for shutdown without knowing the window
 * types. Its title and activation menu reflect the current licence state. A warning appears once,
 * on the first activation, if the program is not activated, and the modems are stopped when the
 * window closes.
 */
using System;
using System.Threading;
using System.Windows;
using TwoGSMModems.Internals;
using TwoGSMModems.Models;
using TwoGSMModems.ViewModels;
using Activator = TwoGSMModems.Internals.Activator;

namespace TwoGSMModems.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window, IMainView
    {
        /// <summary>
        /// Makes sure the activation warning appears on the first Activated event only, not each
        /// time the window regains focus.
        /// </summary>
        private bool isActivationWarningShowed;
        private ModemsManager modemsManager;
            
        public MainWindow()
        {
            InitializeComponent();
            this.UpdateUI();
            // The debug menu, whose items raise test exceptions, is hidden at run time.
            this.DebugMenuItem.Visibility = Visibility.Collapsed; 

            this.modemsManager = new ModemsManager();
            // MainViewModel receives this window as its view. Each modem control already created
            // its own ModemViewModel in its constructor, and that view model is then tied to the
            // incoming or the outgoing modem.
            this.DataContext = new MainViewModel(this, this.modemsManager);

            (this.InModemControl.DataContext as ModemViewModel).Init(this.modemsManager.ModemIn);
            (this.OutModemControl.DataContext as ModemViewModel).Init(this.modemsManager.ModemOut);

            this.Activated += MainWindow_Activated;
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (!this.isActivationWarningShowed)
            {
                this.isActivationWarningShowed = true;
                if (!Activator.IsActivated)
                {
                    MessageBox.Show("Программа не активирована и будет работать в демо режиме с ограничением:\n - максимальная длительность разговора: 12 секунд.", "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Stopping the manager here releases the modems before the application ends, since
            // closing the main window shuts the application down.
            this.modemsManager.Stop();
        }

        #region IMainView Members

        public void ShowSettingsDialog(ModemsManager modemsManager)
        {
            var f = new SettingsWindow(modemsManager);
            f.Owner = Application.Current.MainWindow;
            f.ShowDialog();
        }

        public void ShowAboutDialog()
        {
            var f = new AboutWindow();
            f.Owner = Application.Current.MainWindow;
            f.ShowDialog();
        }

        public void ShutdownApp()
        {
            (Application.Current as App).ShutdownApp();
        }

        public void ShowActivateDialog()
        {
            var f = new ActivationWindow();
            f.Owner = Application.Current.MainWindow;
            var res = f.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true from OK refreshes the
            // title and menu; closing the dialog in any other way leaves them unchanged.
            if (res == true)
            {
                this.UpdateUI();
            }
        }
        
        #endregion

        #region

        private void UpdateUI()
        {
            this.Title = AssemblyInformation.GetProductName() + " v" + AssemblyInformation.GetVersion();
            if (!Activator.IsActivated)
            {
                this.Title += " [DEMO]";
            }

            // Once a licence file exists, the activation menu item and its separator are hidden,
            // and nothing here shows them again.
            if (Activator.IsLicenseFileExists)
            {
                this.ActivationMenuItem.Visibility = Visibility.Collapsed;
                this.ActivationSeparator.Visibility = Visibility.Collapsed;
            }
        }

        private void ExceptionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Raised on the UI thread, unlike the next handler, so it follows the dispatcher path.
            throw new Exception("Test UI Thread Exception");
        }

        private void ExceptionOtherMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Thrown on a new background thread, so it reaches only the AppDomain-level handler in
            // App, which logs it, and not the error dialog.
            new Thread(delegate() { throw new Exception("Test Other Thread Exception"); }).Start();
        }

        #endregion
    }
}
