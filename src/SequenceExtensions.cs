/*
 * Builds lazy sequences by repeatedly stepping from a seed while a condition holds.
 */
using System;
using System.Collections.Generic;

public static class SequenceExtensions
{
    public static IEnumerable<T> Iterate<T>(this T item, Func<T, T> next, Func<T, Boolean> predicate)
    {
        // The check runs before each yield, so a failing seed yields nothing.
        while (predicate(item))
        {
            yield return item;
            item = next(item);
        }
    }

    public static IEnumerable<T> IterateWhileNotNull<T>(this T item, Func<T, T> next) where T : class
    {
        return Iterate(item, next, tm => tm != null);
    }
}
