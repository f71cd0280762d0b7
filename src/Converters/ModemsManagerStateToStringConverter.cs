/*
 * Gives each modem manager state a Russian description, from waiting for modems, through an
 * incoming call and connection setup, to an active conversation.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TwoGSMModems.Models;

namespace TwoGSMModems.Converters
{
	internal sealed class ModemsManagerStateToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value is unboxed directly, so it must be a boxed ModemsManagerState; null
			// throws.
			var ms = (ModemsManagerState)value;
			var result = "";
			switch (ms)
			{
				case ModemsManagerState.WaitModems:
					result = "Ожидание подключения модемов";
					break;
				case ModemsManagerState.WaitModemInCall:
					result = "Ожидание входящего звонка";
					break;
				case ModemsManagerState.WaitModemOutConnected:
					result = "Набор номера локального абонента";
					break;
				case ModemsManagerState.WaitModemInConnected:
					result = "Ожидание установки соединения";
					break;
				case ModemsManagerState.Calling:
					result = "Разговор";
					break;
			}

			// Values outside the enum fall through the switch and yield an empty string.
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
