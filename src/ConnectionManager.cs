using System;
using System.Threading.Tasks;
using Serilog;

public partial class ConnectionHandler
{
	private async Task<bool> OpenSessionAsync()
	{
		string error = null;
		try
		{
			TwitchSession session = await sessionInfo.FetchSessionAsync(eventNames, true, null);
			// Stored before the checks, so a null or invalid session is what remains in
			// activeSession until Reset runs.
			activeSession = session;
			if (activeSession == null)
			{
				Reset();
				failedHandler?.Invoke(this, new ChatMessageArgs(Module.s<string>(-58365392), Module.s<string>(924526497), true));
				return false;
			}
			if (!sessionInfo.ValidateSession(activeSession, ref error, eventNames))
			{
				Reset();
				failedHandler?.Invoke(this, new ChatMessageArgs(Module.q<string>(1517643259), error, true));
				return false;
			}
			bbd?.Invoke(this, activeSession);
			return true;
		}
		catch (SignInRefusedException ex)
		{
			failedHandler?.Invoke(this, new ChatMessageArgs(Module.r<string>(1676917965), ex.Message, true));
		}
		catch (TimeoutException ex)
		{
			failedHandler?.Invoke(this, new ChatMessageArgs(Module.t<string>(1312721907), ex.Message, true));
		}
		// Reached only after a fetch or timeout failure; other exceptions propagate without Reset.
		Reset();
		return false;
	}

	private async Task StartQueueAsync()
	{
		if (!outgoingQueue.IsConnected())
		{
			// Cleared before connecting so a later drop is treated as unexpected.
			isQueueClosing = false;
			Log.Information(Module.q<string>(-1055757246));
			stopped?.Invoke(this, EventArgs.Empty);
			await outgoingQueue.ConnectAsync(credentials.Endpoint, activeSession.AccessToken).ConfigureAwait(false);
		}
	}

	private async Task StopQueueAsync(bool closing)
	{
		if (reconnectTimer.Enabled)
		{
			// Unhooking before stopping means a tick raised while stopping no longer starts a
			// reconnect; the handler is only detached when the timer was enabled.
			reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
			reconnectTimer.Stop();
		}
		if (outgoingQueue.IsConnected())
		{
			// Set before disconnecting so the disconnect handling can tell a requested close from
			// a dropped link.
			isQueueClosing = closing;
			outgoingQueue.Disconnect();
		}
	}

	private async Task StartChannelAsync()
	{
		if (!channel.IsConnected())
		{
			Log.Information(Module.p<string>(-1652472887));
			saved?.Invoke(this, EventArgs.Empty);
			await channel.ConnectAsync().ConfigureAwait(false);
		}
	}

	public async Task StopChannelAsync(bool closing)
	{
		if (retryTimer.Enabled)
		{
			// Unhooked before stopping, matching the queue timer, so a pending tick cannot retry a
			// channel being closed.
			retryTimer.Elapsed -= OnCheckTimerElapsedAsync;
			retryTimer.Stop();
		}
		if (channel.IsConnected())
		{
			isClosing = closing;
			channel.Disconnect();
		}
	}
}
