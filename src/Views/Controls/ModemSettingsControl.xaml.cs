/*
 * A user control that shows one modem's settings inside a group box whose header follows the
 * DisplayName dependency property. It starts with its expander collapsed, and its data context is
 * supplied by the window that hosts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TwoGSMModems.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для ModemSettingsControl.xaml
    /// </summary>
    public sealed partial class ModemSettingsControl : UserControl
    {
        /// <summary>
        /// No default value is given, so the default is null and the header is set only when
        /// DisplayName is actually assigned.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName",
                                        typeof(string),
                                        typeof(ModemSettingsControl), new PropertyMetadata(OnDisplayPropertyChanged));

        public ModemSettingsControl()
        {
            InitializeComponent();
            this.MainExpander.IsExpanded = false;
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        private static void OnDisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as ModemSettingsControl;
            // The cast yields null for any other object, and that case is ignored.
            if (c != null)
            {
                c.MainGroupBox.Header = e.NewValue;
            }
        }
    }
}
