using System;

namespace Common
{
	/// <summary>
	/// The time source the PubSub keeper stamps frames and keep-alive checks with.
	/// </summary>
	public static class Clock
	{
		public static DateTime UtcNow() => DateTime.UtcNow;
	}
}
