/*
 * Turns a ModemState into a Russian status text for display. A value outside the four named states
 * gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TwoGSMModems.Models;

namespace TwoGSMModems.Converters
{
	internal sealed class ModemStateToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-ModemState value throws here.
			var ms = (ModemState)value;
			var result = "";
			switch (ms)
			{
				case ModemState.Connected:
					result = "Модем подключен";
					break;
				case ModemState.Disconnected:
					result = "Модем не подключен";
					break;
				case ModemState.Undefined:
					result = "Модем не настроен";
					break;
				case ModemState.ConnectedNoSIM:
					result = "Нет SIM-карты";
					break;
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only one-way conversion is supported, so a two-way binding fails here.
			throw new NotSupportedException();
		}
	}
}
