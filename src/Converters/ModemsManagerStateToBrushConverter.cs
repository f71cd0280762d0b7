/*
 * Colours the modem manager state for display: gray while waiting for modems, green for the four
 * call-related states, and transparent for any other value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TwoGSMModems.Models;

namespace TwoGSMModems.Converters
{
	internal sealed class ModemsManagerStateToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var ms = (ModemsManagerState)value;
			Brush result = Brushes.Transparent;
			// There is no try here, unlike the modem state brush converter, so a failing resource
			// lookup throws to the binding.
			switch (ms)
			{
				case ModemsManagerState.WaitModems:
					result = Application.Current.Resources["GrayLinearGradientBrush"] as Brush;
					break;
				// These four states share the green brush, so the colour alone does not tell them
				// apart; the string converter does.
				case ModemsManagerState.WaitModemInCall:
				case ModemsManagerState.WaitModemOutConnected:
				case ModemsManagerState.WaitModemInConnected:
				case ModemsManagerState.Calling:
					result = Application.Current.Resources["GreenLinearGradientBrush"] as Brush;
					break;
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
