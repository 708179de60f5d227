/*
 * Manages the session and the two connections, chat client and channel. OpenSessionAsync fetches a
 * session into activeSession and validates it. On failure it calls Reset and reports through
 * failedHandler. ConnectChatAsync uses activeSession's access token, so a successful
 * OpenSessionAsync must come first. Each stop method unhooks and stops its retry timer before
 * disconnecting.
 */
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
			TwitchSession session = await sessionFetcher.FetchSessionAsync(scopes, true, null);
			// activeSession is assigned before the null check, so a null fetch result clears any
			// earlier session before Reset runs.
			activeSession = session;
			if (activeSession == null)
			{
				Reset();
				failedHandler?.Invoke(this, new NoticeArgs(Module.s<string>(-58365392), Module.s<string>(924526497), true));
				return false;
			}
			// ValidateSession fills error through ref, and that text becomes the notice's detail
			// on failure.
			if (!sessionFetcher.ValidateSession(activeSession, ref error, scopes))
			{
				Reset();
				failedHandler?.Invoke(this, new NoticeArgs(Module.q<string>(1517643259), error, true));
				return false;
			}
			sessionReceived?.Invoke(this, activeSession);
			return true;
		}
		catch (SignInRefusedException ex)
		{
			failedHandler?.Invoke(this, new NoticeArgs(Module.r<string>(1676917965), ex.Message, true));
		}
		catch (TimeoutException ex)
		{
			failedHandler?.Invoke(this, new NoticeArgs(Module.t<string>(1312721907), ex.Message, true));
		}
		// Reached only from the two catch blocks; other exception types propagate without Reset.
		Reset();
		return false;
	}

	private async Task ConnectChatAsync()
	{
		if (!chatClient.IsConnected())
		{
			isChatClosing = false;
			Log.Information(Module.q<string>(-1055757246));
			chatConnecting?.Invoke(this, EventArgs.Empty);
			await chatClient.ConnectAsync(credentials.ClientId, activeSession.AccessToken).ConfigureAwait(false);
		}
	}

	private async Task DisconnectChatAsync(bool closing)
	{
		if (chatReconnectTimer.Enabled)
		{
			chatReconnectTimer.Elapsed -= OnReconnectTimerElapsed;
			chatReconnectTimer.Stop();
		}
		if (chatClient.IsConnected())
		{
			isChatClosing = closing;
			chatClient.Disconnect();
		}
	}

	private async Task StartChannelAsync()
	{
		if (!channel.IsConnected())
		{
			Log.Information(Module.p<string>(-1652472887));
			channelConnecting?.Invoke(this, EventArgs.Empty);
			await channel.ConnectAsync().ConfigureAwait(false);
		}
	}

	public async Task StopChannelAsync(bool closing)
	{
		if (retryTimer.Enabled)
		{
			// Unhooked before stopping, matching the chat timer, so a pending tick cannot retry a
			// channel being closed.
			retryTimer.Elapsed -= OnRetryTimerElapsed;
			retryTimer.Stop();
		}
		if (channel.IsConnected())
		{
			isChannelClosing = closing;
			channel.Disconnect();
		}
	}
}
