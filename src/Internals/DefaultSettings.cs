/*
 * Holds one shared integer constant, 100, named in milliseconds.
 */
namespace TwoGSMModems.Internals
{
	internal static class DefaultSettings
	{
		public const int SleepPartMs = 100;
	}
}
