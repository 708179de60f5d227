/*
 * Lets callers subscribe to moderation and join events, queue topic names, and exchange compact
 * JSON messages with a server over a WebSocketSharp socket. Event subscriptions live in delegate
 * fields that the accessors update without a lock. The ListenTo methods only append "prefix.id"
 * strings to the shared pendingTopics list, and SendListenRequest later sends that whole list in
 * one LISTEN message, so topics must be queued before that call. Every outgoing message, the
 * heartbeat PING included, goes through SendJson, which needs a connected socket. Disconnect
 * closes and then disposes the socket.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using WebSocketSharp;

public partial class ConnectionKeeper
{
	/// <summary>
	/// Each event accessor below swaps its backing delegate with a compare-and-exchange loop rather
	/// than a lock. ModerationVariantAReceived is backed by moderationVariantAHandler.
	/// </summary>
	public event EventHandler<ModerationEventVariantA> ModerationVariantAReceived
	{
		add
		{
			// The field is read once before the loop, and each retry reuses the value
			// CompareExchange returned, so the field is not read again inside the loop.
			EventHandler<ModerationEventVariantA> current = this.moderationVariantAHandler;
			EventHandler<ModerationEventVariantA> previous;
			do
			{
				previous = current;
				// Delegate.Combine builds a new invocation list and leaves previous unchanged, so
				// a failed exchange discards only this local result. A null value gives back
				// previous itself.
				EventHandler<ModerationEventVariantA> updated = (EventHandler<ModerationEventVariantA>)Delegate.Combine(previous, value);
				// CompareExchange writes updated only if the field still holds previous, and it
				// always returns what it found. If another thread subscribed in between, the
				// returned value differs, so the loop retries on top of that newer list and
				// neither subscription is lost.
				current = Interlocked.CompareExchange(ref this.moderationVariantAHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
		remove
		{
			EventHandler<ModerationEventVariantA> current = this.moderationVariantAHandler;
			EventHandler<ModerationEventVariantA> previous;
			do
			{
				previous = current;
				// Removing a handler that was never added returns the same list, so the exchange
				// succeeds at once and the field is unchanged. If the handler was added twice,
				// only its last occurrence is removed.
				EventHandler<ModerationEventVariantA> updated = (EventHandler<ModerationEventVariantA>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantAHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
	}

	/// <summary>
	/// Same compare-and-exchange pattern as ModerationVariantAReceived, backed by
	/// moderationVariantBHandler.
	/// </summary>
	public event EventHandler<ModerationEventVariantB> ModerationVariantBReceived
	{
		add
		{
			EventHandler<ModerationEventVariantB> current = this.moderationVariantBHandler;
			EventHandler<ModerationEventVariantB> previous;
			do
			{
				previous = current;
				EventHandler<ModerationEventVariantB> updated = (EventHandler<ModerationEventVariantB>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantBHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
		remove
		{
			EventHandler<ModerationEventVariantB> current = this.moderationVariantBHandler;
			EventHandler<ModerationEventVariantB> previous;
			do
			{
				previous = current;
				EventHandler<ModerationEventVariantB> updated = (EventHandler<ModerationEventVariantB>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantBHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
	}

	/// <summary>
	/// Same pattern, backed by moderationVariantCHandler.
	/// </summary>
	public event EventHandler<ModerationEventVariantC> ModerationVariantCReceived
	{
		add
		{
			EventHandler<ModerationEventVariantC> current = this.moderationVariantCHandler;
			EventHandler<ModerationEventVariantC> previous;
			do
			{
				previous = current;
				EventHandler<ModerationEventVariantC> updated = (EventHandler<ModerationEventVariantC>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantCHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
		remove
		{
			EventHandler<ModerationEventVariantC> current = this.moderationVariantCHandler;
			EventHandler<ModerationEventVariantC> previous;
			do
			{
				previous = current;
				EventHandler<ModerationEventVariantC> updated = (EventHandler<ModerationEventVariantC>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantCHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
	}

	/// <summary>
	/// Same pattern, backed by moderationVariantDHandler.
	/// </summary>
	public event EventHandler<ModerationEventVariantD> ModerationVariantDReceived
	{
		add
		{
			EventHandler<ModerationEventVariantD> current = this.moderationVariantDHandler;
			EventHandler<ModerationEventVariantD> previous;
			do
			{
				previous = current;
				EventHandler<ModerationEventVariantD> updated = (EventHandler<ModerationEventVariantD>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantDHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
		remove
		{
			EventHandler<ModerationEventVariantD> current = this.moderationVariantDHandler;
			EventHandler<ModerationEventVariantD> previous;
			do
			{
				previous = current;
				EventHandler<ModerationEventVariantD> updated = (EventHandler<ModerationEventVariantD>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref this.moderationVariantDHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
	}

	/// <summary>
	/// Same compare-and-exchange add and remove, backed by joinHandler.
	/// </summary>
	public event EventHandler<JoinArgs> Joined
	{
		add
		{
			EventHandler<JoinArgs> current = this.joinHandler;
			EventHandler<JoinArgs> previous;
			do
			{
				previous = current;
				EventHandler<JoinArgs> updated = (EventHandler<JoinArgs>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref this.joinHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
		remove
		{
			EventHandler<JoinArgs> current = this.joinHandler;
			EventHandler<JoinArgs> previous;
			do
			{
				previous = current;
				EventHandler<JoinArgs> updated = (EventHandler<JoinArgs>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref this.joinHandler, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}
	}

	/// <summary>
	/// The signature matches the System.Timers Elapsed handler, so the callback arrives on a timer
	/// thread.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnHeartbeatElapsed(object sender, ElapsedEventArgs e)
	{
		// The message is {"type":"PING"}. It goes through SendJson like any other message, so
		// while disconnected a tick logs an error and sends nothing.
		JObject payload = new JObject();
		payload.Add("type", "PING");
		SendJson(payload);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToBitsBadgeUnlocks(string id)
	{
		// Topics are only collected here and nothing goes out until SendListenRequest. With id
		// "123" this adds "channel-bits-badge-unlocks.123".
		pendingTopics.Add(string.Format("{0}.{1}", "channel-bits-badge-unlocks", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToChannelPoints(string id)
	{
		// One call queues two topics for the same id. With id "42" these are
		// "channel-points-channel-v1.42" and "community-points-user-v1.42".
		pendingTopics.Add(string.Format("{0}.{1}", "channel-points-channel-v1", id));
		pendingTopics.Add(string.Format("{0}.{1}", "community-points-user-v1", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToChatModeratorActions(string id)
	{
		// A repeated call with the same id adds a duplicate entry, because pendingTopics is only
		// appended to.
		pendingTopics.Add(string.Format("{0}.{1}", "chat_moderator_actions", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToWhispers(string id)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "whispers", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToBitsEvents(string id)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "channel-bits-events-v1", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToBitsEventsV2(string id)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "channel-bits-events-v2", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToFollows(string id)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "following", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToSubscriptions(string id)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "channel-subscribe-events-v1", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToUserModerationNotifications(string id)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "user-moderation-notifications", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToVideoPlayback(string channel)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "video-playback", channel));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToRaid(string channelId)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "raid", channelId));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToPredictions(string channelId)
	{
		pendingTopics.Add(string.Format("{0}.{1}", "predictions-channel-v1", channelId));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToLeaderboards(string channelIdAndLeaderBoardEvent)
	{
		// The argument goes in whole after a single dot, so it must already hold any further
		// separators that the event part needs.
		pendingTopics.Add(string.Format("{0}.{1}", "leaderboard-events-v1", channelIdAndLeaderBoardEvent));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToExtensionControl(string extensionClientId)
	{
		// Format slot {1} appears twice, so the id is written twice. With "ext" the topic is
		// "extension-control.ext.ext".
		pendingTopics.Add(string.Format("{0}.{1}.{1}", "extension-control", extensionClientId));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ListenToPlaceholderTopic(string id)
	{
		// The topic prefix is the literal string as written, followed by a dot and the id.
		pendingTopics.Add(string.Format("{0}.{1}", "TOPIC_PLACEHOLDER", id));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SendListenRequest(string authTokenForAudienceRestrictedActions)
	{
		// pendingTopics is never cleared, so a second call sends every earlier topic again. An
		// empty list sends an empty topics array.
		Logger.Debug(string.Format("Going to listen topics: {0}", pendingTopics.Count));
		JObject request = new JObject();
		// The nonce is the fixed string "topics", so every listen request from this class carries
		// the same nonce.
		request.Add("client_nonce", "topics");
		request.Add("type", "LISTEN");
		JObject data = new JObject();
		// JArray.FromObject turns the list into JSON at this moment. Topics queued afterwards go
		// out only with a later call.
		data.Add("topics", JArray.FromObject(pendingTopics));
		data.Add("auth_token", authTokenForAudienceRestrictedActions);
		// The resulting message has the shape
		// {"client_nonce":"topics","type":"LISTEN","data":{"topics":[...],"auth_token":...}}.
		request.Add("data", data);
		SendJson(request);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SendJson(JObject payload)
	{
		// When disconnected, the method only logs and returns, so the caller gets no exception and
		// no message-sent notification.
		if (!IsConnected)
		{
			Logger.Error("Can't send data on an unconnected client");
			return;
		}
		try
		{
			// Formatting.None writes the JSON without indentation or line breaks, so each message
			// goes out as one compact text frame.
			webSocket.Send(payload.ToString(Formatting.None, Array.Empty<JsonConverter>()));
			// Raised only for a payload the send took.
			RaiseMessageSent(payload);
		}
		catch (WebSocketException val)
		{
			// Only WebSocketException is caught and logged as an error, as an unconnected send is.
			// Other exceptions reach the caller.
			Logger.Error("Send failed due to " + val.Message);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Disconnect()
	{
		// Calling this with no socket ever created does nothing.
		if (webSocket == null)
		{
			return;
		}
		try
		{
			// The close is sent with the Normal status code and a fixed reason string. If Close
			// throws, the catch below skips Dispose.
			webSocket.Close(CloseStatusCode.Normal, "Disconnecting manually");
			// A local copy is taken so the null check and the Dispose call act on the same
			// reference.
			WebSocket websocket = webSocket;
			if (websocket != null)
			{
				((IDisposable)websocket).Dispose();
			}
		}
		catch
		{
		}
	}
}
