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
	public async Task SignInAsync(bool skipValidation)
	{
		stopRequested = false;
		if (!tokenStore.TryGetToken(KnownGuids.BotKey, out activeSession))
		{
			activeSession = new TwitchSession();
		}
		activeSession.SetClientId(credentials.ClientId);
		activeSession.SetClientSecret(credentials.ClientSecret);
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
		else if (!await CheckSessionAsync(false))
		{
			return;
		}
		Log.Information("");
		Account = await ExecuteAsync<TwitchAccount>(GetAccountAsync).ConfigureAwait(false);
		if (Account != null)
		{
			Log.Information("" + Account.GetDisplayName() + "");
			IsSignedIn = true;
			signedIn?.Invoke(this, Account);
		}
		if (loopsTask == null)
		{
			loopsTask = Task.Run(RunLoopsAsync);
		}
		// Awaited on every refresh, but created only once, so later refreshes await the already
		// finished task.
		await loopsTask;
		await Task.WhenAll(new List<Task>
		{
			LoadRewardsAsync(),
			LoadViewersAsync(),
			ConnectAllAsync()
		}).ConfigureAwait(false);
		refreshTimer = new Timer();
		// 5 minutes is 300000 ms.
		refreshTimer.Interval = TimeSpan.FromMinutes(5.0).TotalMilliseconds;
		refreshTimer.Elapsed += OnRefreshTimerElapsed;
		refreshTimer.Start();
	}
}
