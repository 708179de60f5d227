using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocketSharp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using WebSocket = WebSocketSharp.WebSocket;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

/// <summary>
/// The keeper as the core's IPubSubConnection, the hand-on of MESSAGE frames to the typed events
/// the core hooks, and the small helpers the rest of the class calls.
/// </summary>
public partial class ConnectionKeeper : IPubSubConnection
{
	private int _lastStatusCode;
	private string _lastServerError;

	public event EventHandler<WhisperEventArgs> WhisperReceived;
	public event EventHandler<GoalEventArgs> GoalProgress;
	public event EventHandler<BanRequest> BanRequested;
	public event EventHandler<TimeoutRequest> TimeoutRequested;

	// An open raises ServiceConnected (OnOpened), a close ServiceClosed, RaiseServiceReconnected
	// ServiceReconnected.
	event EventHandler IPubSubConnection.Connected { add { ServiceConnected += value; } remove { ServiceConnected -= value; } }
	event EventHandler<WebSocketCloseStatus> IPubSubConnection.Closed { add { ServiceClosed += value; } remove { ServiceClosed -= value; } }
	event EventHandler IPubSubConnection.Reconnected { add { ServiceReconnected += value; } remove { ServiceReconnected -= value; } }

	bool IPubSubConnection.IsRunning() => IsRunning;
	Task<bool> IPubSubConnection.ExecuteAsync() => ConnectAsync();
	void IPubSubConnection.Halt() => Disconnect();

	/// <summary>Queues the creator-goals topic for the next LISTEN, as ListenToWhispers queues whispers.</summary>
	public void ListenToCreatorGoals(string id) => pendingTopics.Add(string.Format("{0}.{1}", PubSubTopics.CreatorGoalsEventsV1, id));

	private Task<bool> SendPingAsync()
	{
		OnHeartbeatElapsed(this, null);
		return Task.FromResult(IsConnected);
	}

	private void HandleConnectionLost() => Disconnect();

	/// <summary>
	/// Hands a MESSAGE frame, {"type":"MESSAGE","data":{"topic":"whispers.1","message":"{…}"}}, to
	/// the event of its topic, built from its inner message. Other frames end here.
	/// </summary>
	private void DispatchEnvelope(MessageEnvelope envelope)
	{
		JToken data = envelope.Msg["data"];
		if ((string)envelope.Msg["type"] != "MESSAGE" || data == null)
		{
			return;
		}
		string topic = ((string)data["topic"]).Split('.')[0];
		JObject message = JObject.Parse((string)data["message"]);
		if (topic == "whispers")
		{
			WhisperReceived?.Invoke(this, message.ToObject<WhisperEventArgs>());
		}
		else if (topic == PubSubTopics.ChatModeratorActions)
		{
			ModerationPayload payload = message.ToObject<ModerationPayload>();
			// The action names are hidden: ModerationEventData reads a duration for the timeout
			// and only a reason for the ban.
			string action = payload.DataObject.ModerationAction?.ToLowerInvariant();
			if (action == Module.r<string>(1366287089))
			{
				BanRequested?.Invoke(this, new BanRequest(payload));
			}
			else if (action == Module.r<string>(-1559498566))
			{
				TimeoutRequested?.Invoke(this, new TimeoutRequest(payload));
			}
		}
		else if (topic == PubSubTopics.CreatorGoalsEventsV1)
		{
			GoalEventArgs goal = message.ToObject<GoalEventArgs>();
			GoalProgress?.Invoke(this, goal.ContributedAmount >= goal.TargetAmount ? message.ToObject<GoalFinishedEvent>() : goal);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ChannelDrainer : IAsyncStateMachine
	{
		public int State;
		public AsyncTaskMethodBuilder Builder;
		public ConnectionKeeper Owner;
		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			try
			{
				if (State != 0)
				{
					awaiter = Owner.DrainMessagesAsync().GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						State = 0;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				awaiter.GetResult();
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) => Builder.SetStateMachine(stateMachine);
	}

	internal static ILogger CreateLogContext(string propertyName, object value, bool destructureObjects) => Log.ForContext(propertyName, value, destructureObjects);
	internal static bool IsSocketAlive(WebSocket socket) => socket.IsAlive;
	internal static Delegate CombineDelegates(Delegate first, Delegate second) => Delegate.Combine(first, second);
	internal static Delegate RemoveDelegate(Delegate source, Delegate removed) => Delegate.Remove(source, removed);
	internal static DateTime GetUtcNow() => Clock.UtcNow();
	internal static Task RunTask(Func<Task> work) => Task.Run(work);
	internal static void UnsubscribeOpen(WebSocket socket, EventHandler handler) => socket.OnOpen -= handler;
	internal static void UnsubscribeClose(WebSocket socket, EventHandler<CloseEventArgs> handler) => socket.OnClose -= handler;
	internal static void UnsubscribeError(WebSocket socket, EventHandler<ErrorEventArgs> handler) => socket.OnError -= handler;
	internal static void UnsubscribeMessage(WebSocket socket, EventHandler<MessageEventArgs> handler) => socket.OnMessage -= handler;
	internal static void LogDebug(ILogger logger, string message) => logger.Debug(message);
	internal static bool WasClean(CloseEventArgs e) => e.WasClean;
	internal static Exception GetErrorException(ErrorEventArgs e) => e.Exception;
	internal static void LogErrorWithException(ILogger logger, Exception exception, string message) => logger.Error(exception, message);
	internal static string ConcatThree(string first, string second, string third) => first + second + third;
	internal static string GetExceptionMessage(Exception exception) => exception.Message;
	internal static string GetErrorText(ErrorEventArgs e) => e.Message;
	internal static bool IsTextMessage(MessageEventArgs e) => e.IsText;
	internal static string GetMessageData(MessageEventArgs e) => e.Data;
	internal static bool IsBinaryMessage(MessageEventArgs e) => e.IsBinary;
	internal static string DecodeBytes(Encoding encoding, byte[] bytes) => encoding.GetString(bytes);
	internal static Encoding GetUtf8Encoding() => Encoding.UTF8;
	internal static byte[] GetRawData(MessageEventArgs e) => e.RawData;
	internal static JToken ParseJToken(string json) => JToken.Parse(json);
	internal static StringReader CreateStringReader(string text) => new StringReader(text);
	internal static JsonTextReader CreateJsonTextReader(TextReader reader) => new JsonTextReader(reader);
	internal static JToken ReadJToken(JsonReader reader) => JToken.ReadFrom(reader);
	internal static void DisposeObject(IDisposable disposable) => disposable.Dispose();
}
