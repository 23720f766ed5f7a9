using System;

namespace PingJitter
{
	internal static partial class StringResolver
	{
		/// <summary>
		/// Who first called the resolver, as its static constructor found it on the stack.
		/// </summary>
		[Flags]
		private enum CallerFlags
		{
			Reflection = 1,
			Trusted = 2,
			Unknown = 4
		}
	}

	internal static class TickCounter
	{
		/// <summary>
		/// Milliseconds since the system started.
		/// </summary>
		internal static long GetTickCount()
		{
			return Environment.TickCount;
		}
	}
}
