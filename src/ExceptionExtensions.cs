using System;
using Serilog;

public static class ExceptionExtensions
{
    public static void LogException(this Exception exception, string message)
    {
        Log.Error(exception, message);
    }
}
