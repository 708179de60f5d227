using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

/// <summary>
/// The PubSub connection as the Twitch core holds it (its field connection): the members the core
/// calls on it and the topic and LISTEN calls its open handler makes. ConnectionKeeper is the class.
/// </summary>
public interface IPubSubConnection
{
	event EventHandler Connected;
	event EventHandler<WebSocketCloseStatus> Closed;
	event EventHandler Reconnected;
	event EventHandler<WhisperEventArgs> WhisperReceived;
	event EventHandler<GoalEventArgs> GoalProgress;
	event EventHandler<BanRequest> BanRequested;
	event EventHandler<TimeoutRequest> TimeoutRequested;

	bool IsConnected { get; }
	bool IsRunning();
	Task<bool> ExecuteAsync();
	void Halt();
	void ListenToWhispers(string id);
	void ListenToChatModeratorActions(string id);
	void ListenToCreatorGoals(string id);
	void SendListenRequest(string authTokenForAudienceRestrictedActions);
}

/// <summary>
/// A whisper: who sent it and its text, read from a whispers message by these member names.
/// </summary>
public class WhisperEventArgs : EventArgs
{
	public WhisperMessage Message { get; set; }
}

public class WhisperMessage
{
	public string UserId { get; set; }
	public string UserLogin { get; set; }
	public string UserName { get; set; }
	public string Text { get; set; }
}

/// <summary>
/// A goal's state, read from a creator-goals message by the JSON names of CommunityGoalArgs.
/// </summary>
public class GoalEventArgs : CommunityGoalArgs { }

/// <summary>
/// A goal whose contributed amount has reached its target amount.
/// </summary>
public class GoalFinishedEvent : GoalEventArgs { }

public class BanRequest : ModerationEventData
{
	public BanRequest(ModerationPayload payload) : base(payload) { }
}

public class TimeoutRequest : ModerationEventData
{
	public TimeoutRequest(ModerationPayload payload) : base(payload) { }
}
