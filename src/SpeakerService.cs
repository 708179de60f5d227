using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

public partial class ConnectionHandler
{
	/// <summary>
	/// Clears any earlier stop request, then reuses the session held under BotKey or creates
	/// one, applies endpoint and token, checks the login and announces the current item. When
	/// skipValidation is true and no token is set, it returns before any service starts.
	/// </summary>
	public async Task ResetAsync(bool skipValidation)
	{
		stopRequested = false;
		if (!dispatcher.TryGetToken(KnownGuids.BotKey, out activeSession))
		{
			activeSession = new TwitchSession();
		}
		activeSession.SetClientId(credentials.Endpoint);
		activeSession.SetClientSecret(credentials.Token);
		if (string.IsNullOrEmpty(activeSession.AccessToken))
		{
			if (skipValidation)
			{
				return;
			}
			if (!await OpenSessionAsync())
			{
				return;
			}
		}
		else if (!await ProcessAsync(false))
		{
			return;
		}
		Log.Information("");
		LastEnvelope = await ExecuteAsync<TwitchAccount>(GetChannelInfoAsync).ConfigureAwait(false);
		if (LastEnvelope != null)
		{
			Log.Information("" + LastEnvelope.GetDisplayName() + "");
			IsBusy = true;
			itemAdded?.Invoke(this, LastEnvelope);
		}
		if (disconnectTask == null)
		{
			disconnectTask = Task.Run(DisconnectAsync);
		}
		// Awaited on every refresh, but created only once, so later refreshes await the already
		// finished task.
		await disconnectTask;
		await Task.WhenAll(new List<Task>
		{
			StartFirstServiceAsync(),
			StartSecondServiceAsync(),
			StartThirdServiceAsync()
		}).ConfigureAwait(false);
		refreshTimer = new Timer();
		// 5 minutes is 300000 ms.
		refreshTimer.Interval = TimeSpan.FromMinutes(5.0).TotalMilliseconds;
		refreshTimer.Elapsed += OnTimerElapsed;
		refreshTimer.Start();
	}
}
