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
		await StartQueueAsync().ConfigureAwait(false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnConnected(object sender, EventArgs e)
	{
		bec(Module.t<string>(-197672485));
		// A successful connect resets the reconnect delay to 2 seconds, so the next drop starts
		// its backoff from the short interval again.
		retryTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		this.closing?.Invoke(this, EventArgs.Empty);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnClosed(object sender, WebSocketCloseStatus status)
	{
		// The handler is copied to a local before the null check, so a listener removed on another
		// thread cannot leave a null delegate to be invoked.
		EventHandler<ElapsedArgs> obj = this.closedHandler;
		if (obj != null)
		{
			// The first field is true only when the close was not requested here, and the second
			// is the current retry interval in whole seconds, e.g. 2000 ms gives 2.
			obj(this, new ElapsedArgs
			{
				IsEnabled = !isClosing,
				RetryCount = (int)TimeSpan.FromMilliseconds(retryTimer.Interval).TotalSeconds
			});
		}
		bec(Module.s<string>(1777221043));
		// Neither a deliberate close nor the flag tested here may schedule a reconnect; only an
		// unexpected drop reaches the timer below.
		if (stopRequested || isClosing)
		{
			return;
		}
		if (retryTimer.Enabled)
		{
			// Detaching before reattaching keeps exactly one elapsed handler on the timer; without
			// it, repeated drops would stack handlers and run several reconnect attempts per tick.
			retryTimer.Elapsed -= OnCheckTimerElapsedAsync;
			retryTimer.Stop();
		}
		retryTimer.Elapsed += OnCheckTimerElapsedAsync;
		retryTimer.Start();
	}

	private async void OnCheckTimerElapsedAsync(object sender, System.Timers.ElapsedEventArgs e)
	{
		// Each retry waits twice as long as the one before, until a connect sets it back (OnConnected).
		retryTimer.Interval *= 2;
		await StartChannelAsync().ConfigureAwait(false);
	}

	private void OnStartedAsync(object sender, EventArgs e)
	{
		LoadMessageItems();
	}

	public void Send(string text, bool queued)
	{
		// A queued text waits in the outgoing queue for the send loop; an unqueued text goes
		// straight to the current connection.
		if (queued)
		{
			bei(outgoingQueue, text);
			return;
		}
		bej(connection, text);
	}

	[AsyncStateMachine(typeof(CancellableRunStateMachine))]
	private Task DisconnectAsync()
	{
		CancellableRunStateMachine stateMachine = default(CancellableRunStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	[AsyncStateMachine(typeof(LoadPagesStateMachine))]
	private Task ReceiveLoopAsync(CancellationToken token)
	{
		LoadPagesStateMachine stateMachine = default(LoadPagesStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(_QzAlAvdgIeO8jVhRVcec5tJAx5v))]
	private Task SendLoopAsync(CancellationToken token)
	{
		_QzAlAvdgIeO8jVhRVcec5tJAx5v stateMachine = default(_QzAlAvdgIeO8jVhRVcec5tJAx5v);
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
		stateMachine.detailBuilder = AsyncTaskMethodBuilder.Create();
		stateMachine.cache = this;
		stateMachine.detailStep = -1;
		stateMachine.detailBuilder.Start(ref stateMachine);
		return stateMachine.detailBuilder.Task;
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

	[AsyncStateMachine(typeof(FetchPageStateMachine))]
	private Task SendMessageAsync(CacheAction action, string key)
	{
		FetchPageStateMachine stateMachine = default(FetchPageStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Cache = this;
		stateMachine.Operation = action;
		stateMachine.Key = key;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private void Enqueue(string text)
	{
		bel(bek(outgoingQueue, text), 1);
	}

	[AsyncStateMachine(typeof(SendTextStateMachine))]
	private Task SendTextAsync(string text)
	{
		SendTextStateMachine stateMachine = default(SendTextStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Cache = this;
		stateMachine.Key = text;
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
	internal Task RequestAsync(Viewer request, int expirySeconds)
	{
		RefreshEntryStateMachine stateMachine = default(RefreshEntryStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Cache = this;
		stateMachine.Request = request;
		stateMachine.ExpirySeconds = expirySeconds;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private void RaiseMessageReceived(string type, string text)
	{
		this.messageHandler?.Invoke(this, new Tuple<string, string>(type, text));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleMessage(object sender, ChatClear message)
	{
		PlaybackFlags viewer = default(PlaybackFlags);
		// Deleted messages are ignored entirely unless the stop-and-skip setting is on; no viewer
		// lookup happens in that case.
		if (!settings.StopAndSkipOnMessageDeleted)
		{
			return;
		}
		viewer = heartbeat.FindVoice(message.Username, message.StreamerUsername);
		// Reported only when speech was stopped: the message being spoken, and the queued ones with
		// their count.
		if (viewer.IsPlaying || viewer.IsPaused)
		{
			RaiseMessageReceived(Module.p<string>(1162081682), message.Username + Module.t<string>(-1991179123) + (viewer.IsPlaying ? Module.p<string>(1862003582) : string.Empty) + (viewer.IsPaused ? (Module.s<string>(-1733721743) + viewer.LoopCount) : string.Empty));
		}
	}

	private void PurgeExpired(object sender, System.Timers.ElapsedEventArgs e)
	{
		// Returns early when there is nothing to expire, which skips reading the clock and walking
		// the collection on every tick.
		if (cooldowns.IsEmpty)
		{
			return;
		}
		// Entries are removed from the same dictionary while it is being enumerated; the
		// enumeration does not throw on concurrent changes, so expired entries can be dropped
		// inside the loop.
		foreach (KeyValuePair<string, DateTime> item in cooldowns)
		{
			// An entry expires once the current local time reaches its stored time, so a cooldown
			// stamped at 12:00:05 is cleared on the first tick at or after that moment.
			if (DateTime.Now >= item.Value)
			{
				// The cache timeout is cleared before the entry is removed, so a viewer is never
				// dropped from tracking while the cache still holds their timeout.
				cache.ClearTimeout(item.Key);
				cooldowns.TryRemove(item.Key, out var _);
			}
		}
	}

	private void OnMessageAsync(object sender, EventSubUser info)
	{
		Follows(info);
	}

	private void OnDeletedAsync(object sender, RewardUpdatedEvent source)
	{
		OnRewardUpdated(source);
	}
}
