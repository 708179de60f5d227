/*
 * Computes a 32-bit FNV-1a hash of a string; null input yields 0.
 */
using System;

internal sealed class Fnv1aHash
{
    internal static uint ComputeHash(System.String text)
	{
		uint hash = default(System.UInt32);
		System.Int32 index = default(System.Int32);
		if (text != null) {
			hash = 2166136261u;
			index = 0;
			while (index < text.Length) {
				// Whole UTF-16 chars are XORed in, and the multiply wraps modulo 2^32.
				hash = (text[index] ^ hash) * 16777619u;
				index++;
			}
		}
		return hash;
	}
}
