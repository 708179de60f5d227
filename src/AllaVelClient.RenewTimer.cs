/*
 * Re-authenticates when the one-shot renew timer fires. Because AutoReset is false, each start
 * yields one event, and each handled path sets an interval and starts the timer again.
 */
using System;
using System.Timers;
#nullable enable
public partial class AllaVelClient
{
    /// <summary>
    /// As an async void handler, it returns no exception to a caller; an exception of any other
    /// type leaves the timer stopped.
    /// </summary>
    private async void OnRenewTimerElapsed(Object sender, ElapsedEventArgs e)
    {
        Serilog.Log.Debug(Module.r<string>(-1096811319));
        try
        {
            if (await Authenticate())
            {
                _renewTimer.Interval = RenewIntervalMs;
                _renewTimer.Start();
            }
            else
            {
                // Both branches and the failures below wait one minute, so a failed renewal is
                // retried on the same schedule.
                _renewTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
                _renewTimer.Start();
            }
        }
        catch (HttpStatusException exc)
        {
            Serilog.Log.Error(exc, Module.o<string>(-378077416));
            _renewTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            _renewTimer.Start();
        }
        catch (ResponseFailureException exc)
        {
            Serilog.Log.Error(exc, Module.o<string>(-378077416));
            _renewTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            _renewTimer.Start();
        }
    }
}
