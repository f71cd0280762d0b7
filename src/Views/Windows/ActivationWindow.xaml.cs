/*
 * An activation dialog backed by ActivationViewModel. OK closes it with a true result, which
 * MainWindow takes as the cue to refresh its title and menu.
 */
using System.Windows;
using TwoGSMModems.Internals;
using TwoGSMModems.ViewModels;

namespace TwoGSMModems.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для ActivationWindow.xaml
    /// </summary>
    public sealed partial class ActivationWindow : Window
    {
        public ActivationWindow()
        {
            InitializeComponent();

            this.DataContext = new ActivationViewModel();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
