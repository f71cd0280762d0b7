/*
 * Maps a ModemState to a gradient brush from the application resources for one-way WPF bindings,
 * with a transparent brush as the fallback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TwoGSMModems.Models;

namespace TwoGSMModems.Converters
{
	internal sealed class ModemStateToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing runs outside the try, so a null or non-ModemState value throws to the
			// binding.
			var ms = (ModemState)value;
			Brush result = Brushes.Transparent;
			// Any exception from the resource lookup is swallowed and the transparent fallback is
			// returned. A resource that is not a Brush gives null through the as cast.
			try
			{
				switch (ms)
				{
					case ModemState.Connected:
						result = Application.Current.Resources["GreenLinearGradientBrush"] as Brush;
						break;
					case ModemState.Disconnected:
						result = Application.Current.Resources["RedLinearGradientBrush"] as Brush;
						break;
					case ModemState.Undefined:
						result = Application.Current.Resources["GrayLinearGradientBrush"] as Brush;
						break;
					case ModemState.ConnectedNoSIM:
						result = Application.Current.Resources["OrangeLinearGradientBrush"] as Brush;
						break;
				}
			}
			catch { }

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
