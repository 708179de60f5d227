/*
 * Shuffles lists in place using each thread's own generator, and picks random sequence elements
 * using one shared generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class CollectionExtensions
{
    private static Random _Random;

    static CollectionExtensions()
    {
        _Random = new Random(DateTime.UtcNow.Millisecond);
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        var n = list.Count;

        while (n > 1)
        {
            n--;

            // k ranges from 0 to n inclusive, so an element may stay where it is; with three
            // items, n takes the values 2 then 1.
            var k = ThreadRandomProvider.Instance.Next(n + 1);

            var value = list[k];

            list[k] = list[n];
            list[n] = value;
        }
    }

    public static T PickRandom<T>(this IEnumerable<T> enumerable)
    {
        var maxIndex = enumerable.Count() - 1;

        if (maxIndex < 0)
            throw new ArgumentException("Sequence does not contain enough elements to pick from.");

        var randomIndex = _Random.Next(maxIndex + 1);

        if (randomIndex == 0)
            return enumerable.First();

        // Skipping randomIndex items yields the chosen one, and the sequence is enumerated again
        // after counting.
        return enumerable.Skip(randomIndex).First();
    }
}
