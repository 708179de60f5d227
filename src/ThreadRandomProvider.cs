/*
 * Gives each thread a lazily created Random, seeded from the tick count mixed with the thread id.
 */
using System;
using System.Threading;

internal static class ThreadRandomProvider
{
    [ThreadStatic] private static Random _local;

    public static Random Instance
    {
        get
        {
            return _local ??
                    (_local = new Random(unchecked(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId)));
        }
    }
}
