/*
 * Manages the channel connection's lifecycle and routes messages for ConnectionHandler. Connecting
 * goes through ConnectChatAsync. A successful connect resets the retry delay. A channel that
 * closes without a stop or deliberate close starts a retry timer whose delay doubles on each
 * attempt. Outgoing text goes either through the chat client or straight to the pub-sub
 * connection, and the loop, send and request methods each start a state machine and return its
 * task. Timer and event callbacks purge expired timeouts, stop speech for deleted messages and
 * pass follow and reward events on.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public partial class ConnectionHandler
{
	public async Task ConnectAsync(bool reconnect = false)
	{
		await ConnectChatAsync().ConfigureAwait(false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnConnected(object sender, EventArgs e)
	{
		LogInformation(Module.t<string>(-197672485));
		// Puts the retry delay back to 2000 ms, so after the next close the first retry fires 2 s
		// later, and OnRetryTimerElapsed then doubles it to 4 s, 8 s and so on.
		retryTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		this.channelConnected?.Invoke(this, EventArgs.Empty);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnChannelClosed(object sender, WebSocketCloseStatus status)
	{
		// Copying the handler to a local keeps a subscriber that leaves between the check and the
		// call from causing a null invoke. WillRetry is false for a deliberate close, and
		// RetrySeconds is the current delay in whole seconds, for example 4000 ms gives 4.
		EventHandler<ReconnectArgs> handler = this.channelDisconnected;
		if (handler != null)
		{
			handler(this, new ReconnectArgs
			{
				WillRetry = !isChannelClosing,
				RetrySeconds = (int)TimeSpan.FromMilliseconds(retryTimer.Interval).TotalSeconds
			});
		}
		LogInformation(Module.s<string>(1777221043));
		// A requested stop or a deliberate close ends here, so no retry is scheduled.
		if (stopRequested || isChannelClosing)
		{
			return;
		}
		// If the timer is already running, its handler is detached before being attached again, so
		// a running timer does not end up with a second handler.
		if (retryTimer.Enabled)
		{
			retryTimer.Elapsed -= OnRetryTimerElapsed;
			retryTimer.Stop();
		}
		retryTimer.Elapsed += OnRetryTimerElapsed;
		retryTimer.Start();
	}

	private async void OnRetryTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		// Each retry waits twice as long as the one before, until a connect sets it back (OnConnected).
		retryTimer.Interval *= 2;
		await StartChannelAsync().ConfigureAwait(false);
	}

	private void OnChannelStarted(object sender, EventArgs e)
	{
		// Channel events are subscribed only once the channel reports that it has started.
		SubscribeChannelEvents();
	}

	public void Send(string text, bool queued)
	{
		// Queued text goes through the chat client, and anything else goes directly to the pub-sub
		// connection.
		if (queued)
		{
			SendChat(chatClient, text);
			return;
		}
		SendToPubSub(connection, text);
	}

	/// <summary>
	/// Creates the state machine with this handler as owner and state -1, runs it synchronously up
	/// to its first await through Builder.Start, and returns the builder's task. The methods below
	/// follow the same pattern and also copy their arguments into the machine.
	/// </summary>
	[AsyncStateMachine(typeof(RunLoopsStateMachine))]
	private Task RunLoopsAsync()
	{
		RunLoopsStateMachine stateMachine = default(RunLoopsStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	[AsyncStateMachine(typeof(ReceiveLoopStateMachine))]
	private Task ReceiveLoopAsync(CancellationToken token)
	{
		ReceiveLoopStateMachine stateMachine = default(ReceiveLoopStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(SendLoopStateMachine))]
	private Task SendLoopAsync(CancellationToken token)
	{
		SendLoopStateMachine stateMachine = default(SendLoopStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(KeepAliveStateMachine))]
	private Task KeepAliveAsync(CancellationToken token)
	{
		KeepAliveStateMachine stateMachine = default(KeepAliveStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(CloseStateMachine))]
	private Task CloseAsync(CancellationToken token)
	{
		CloseStateMachine stateMachine = default(CloseStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(SendMessageStateMachine))]
	private Task SendMessageAsync(CacheAction action, string key)
	{
		SendMessageStateMachine stateMachine = default(SendMessageStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Operation = action;
		stateMachine.Key = key;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private void Enqueue(string text)
	{
		// Blocks through WaitFor on the chat send, so the caller gets no task to await.
		WaitFor(SendChatAsync(chatClient, text), 1);
	}

	[AsyncStateMachine(typeof(SendTextStateMachine))]
	private Task SendTextAsync(string text)
	{
		SendTextStateMachine stateMachine = default(SendTextStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Text = text;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(PublishStateMachine))]
	private Task PublishAsync(string text)
	{
		PublishStateMachine stateMachine = default(PublishStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.text = text;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	[AsyncStateMachine(typeof(RefreshEntryStateMachine))]
	internal Task RequestAsync(Viewer viewer, int expirySeconds)
	{
		RefreshEntryStateMachine stateMachine = default(RefreshEntryStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Viewer = viewer;
		stateMachine.ExpirySeconds = expirySeconds;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private void RaiseMessageReceived(string type, string text)
	{
		// With no subscribers the null-conditional makes this a no-op.
		this.messageLogged?.Invoke(this, new Tuple<string, string>(type, text));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnChatMessageDeleted(object sender, ChatClear message)
	{
		// With this setting off, deleted messages leave playback untouched.
		if (!settings.StopAndSkipOnMessageDeleted)
		{
			return;
		}
		PlaybackFlags playback = speechEngine.FindVoice(message.Username, message.StreamerUsername);
		// Reported only when speech was stopped: the message being spoken, and the queued ones with
		// their count.
		if (playback.CurrentStopped || playback.AnySkipped)
		{
			RaiseMessageReceived(Module.p<string>(1162081682), message.Username + Module.t<string>(-1991179123) + (playback.CurrentStopped ? Module.p<string>(1862003582) : string.Empty) + (playback.AnySkipped ? (Module.s<string>(-1733721743) + playback.SkippedCount) : string.Empty));
		}
	}

	private void PurgeExpired(object sender, System.Timers.ElapsedEventArgs e)
	{
		if (timeoutEnds.IsEmpty)
		{
			return;
		}
		// Removing entries from the concurrent dictionary while enumerating it is allowed. Any
		// entry whose end time has passed, for example one that ended 5 s ago, is cleared from the
		// cache first and then dropped.
		foreach (KeyValuePair<string, DateTime> item in timeoutEnds)
		{
			if (DateTime.Now >= item.Value)
			{
				cache.ClearTimeout(item.Key);
				timeoutEnds.TryRemove(item.Key, out var _);
			}
		}
	}

	private void OnChannelFollow(object sender, EventSubUser info)
	{
		SpeakFollow(info);
	}

	private void OnChannelRewardUpdated(object sender, RewardUpdatedEvent source)
	{
		OnRewardUpdated(source);
	}
}
