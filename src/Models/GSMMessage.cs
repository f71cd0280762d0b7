namespace TwoGSMModems.Models
{
	/// <summary>
	/// Unsolicited modem events driving the bridge.
	/// </summary>
	public enum GSMMessage
	{
		Ring,
		/// <summary>
		/// Установка абонентского соединения
		/// </summary>
		CONN,
		/// <summary>
		/// Завершение соединения с вызывающим абонентом 
		/// </summary>
		CEND
	}
}
