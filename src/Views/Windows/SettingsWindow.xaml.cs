/*
 * A settings dialog that creates one ModemSettingsViewModel per modem, passes both of them
 * together with the shared ModemsManager to SettingsViewModel, and sets each one as the data
 * context of its settings control. ViewClosing lets the view model react when the window closes,
 * and OK closes the dialog with a true result.
 */
using System;
using System.Windows;
using TwoGSMModems.Models;
using TwoGSMModems.ViewModels;

namespace TwoGSMModems.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public sealed partial class SettingsWindow : Window, ISettingsView
    {
        public SettingsWindow(ModemsManager modemsManager)
        {
            InitializeComponent();
            
            var ms1 = new ModemSettingsViewModel();
            var ms2 = new ModemSettingsViewModel();
            var vm = new SettingsViewModel(this, modemsManager, ms1, ms2);
            this.DataContext = vm;
            this.InModemSettingsControl.DataContext = ms1;
            this.OutModemSettingsControl.DataContext = ms2;
        }

        #region ISettingsView Members

        /// <summary>
        /// Raised from OnClosing after the base closing handling, however the window is closed.
        /// </summary>
        public event Action ViewClosing;

        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.ViewClosing != null)
            {
                this.ViewClosing();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

    }
}
