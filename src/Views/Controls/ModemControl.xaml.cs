/*
 * A user control that shows one modem. It creates its own ModemViewModel as its data context and
 * copies its DisplayName dependency property into the group box header.
 */
using System.Windows;
using System.Windows.Controls;
using TwoGSMModems.ViewModels;

namespace TwoGSMModems.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для ModemControl.xaml
    /// </summary>
    public sealed partial class ModemControl : UserControl
    {
        /// <summary>
        /// Registered with an empty-string default, so the callback runs only when a different
        /// value is assigned, including one set from XAML.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName",
                                        typeof(string),
                                        typeof(ModemControl), new PropertyMetadata(string.Empty, OnDisplayPropertyChanged));

        public ModemControl()
        {
            InitializeComponent();
            // The owner later calls Init on this view model to tie it to a specific modem, as
            // MainWindow does.
            this.DataContext = new ModemViewModel();
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        private static void OnDisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as ModemControl;
            c.MainGroupBox.Header = e.NewValue;
        }
    }
}
