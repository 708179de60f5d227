using System;

internal sealed class Fnv1aHash
{
    /// <summary>
    /// FNV-1a over UTF-16 code units, unsigned arithmetic wrapping; null returns 0 and an empty
    /// string returns the offset basis.
    /// </summary>
    internal static uint ComputeHash(System.String b)
	{
		uint @as = default(System.UInt32);
		System.Int32 by = default(System.Int32);
		if (b != null) {
			@as = 2166136261u;
			by = 0;
			while (by < b.Length) {
				@as = (b[by] ^ @as) * 16777619u;
				by++;
			}
		}
		return @as;
	}
}
