// Stand-in for the Common library's Clock (not in the source), as the PubSub keeper calls it.
using System;

namespace Common
{
	public static class Clock
	{
		public static DateTime UtcNow() => DateTime.UtcNow;
	}
}
