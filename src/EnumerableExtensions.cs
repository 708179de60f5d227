/*
 * Lazily yields a seed and its repeated generator results while a condition holds; the null
 * variant stops at the first null.
 */
using System;
using System.Collections.Generic;

public static class EnumerableExtensions { 
    public static IEnumerable<T> Unfold<T>(this T initial, Func<T, T> generator, Func<T, bool> whileFunc)
    {
        var value = initial;
        // Checked before each yield, so a failing seed yields nothing.
        while (whileFunc(value))
        {
            yield return value;
            value = generator(value);
        }
    }

    public static IEnumerable<T> UnfoldWhileNotNull<T>(this T initial, Func<T, T> generator) where T : class
        => Unfold(initial, generator, i => i != null);
}
