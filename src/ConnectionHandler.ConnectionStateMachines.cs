/*
 * Four async state machines run the handler's connection lifecycle: a full teardown of the refresh
 * timer, chat, PubSub and channel in that order; a PubSub start that does nothing when the
 * connection is already running; a synchronous PubSub halt; and a startup that runs the background
 * loops. Each stores its progress in state: 0 to 2 is the await it is suspended at and -2 marks
 * completion. On resume, MoveNext skips every step before that value. Results and exceptions go
 * through builder, so callers see an ordinary Task.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

public partial class ConnectionHandler
{
	/// <summary>
	/// Async state machine for a teardown: stop and dispose the refresh timer, flush the outgoing
	/// queue, close the connection, then stop the channel's events, and finally clear
	/// IsSignedIn and activeSession.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ShutdownStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Resume point: 0, 1 or 2 after suspending at the chat, PubSub or channel await. It is -1
		/// while a step runs and -2 once the task has completed.
		/// </summary>
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		/// <summary>
		/// Copied into the handler's stopRequested before any step runs, and forwarded to each of
		/// the three async close calls.
		/// </summary>
		public bool isStopping;

		/// <summary>
		/// Holds the pending awaiter across a suspension. It is cleared on resume so the finished
		/// task is no longer referenced from the struct.
		/// </summary>
		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			ConnectionHandler handler = owner;
			try
			{
				TaskAwaiter taskAwaiter;
				// On resume, GetResult rethrows any failure of the awaited step into the catch
				// below, and the num checks that follow skip steps that already ran. For example,
				// resuming with num 1 skips the PubSub close and goes straight to the channel
				// check.
				if (num >= 0 && num <= 2)
				{
					taskAwaiter = awaiter;
					awaiter = default(TaskAwaiter);
					state = -1;
					taskAwaiter.GetResult();
				}
				else
				{
					handler.stopRequested = isStopping;
					if (handler.refreshTimer != null)
					{
						// The handler is removed before Stop so that an Elapsed already queued
						// cannot reach OnRefreshTimerElapsed once teardown has begun.
						UnsubscribeElapsed(handler.refreshTimer, new ElapsedEventHandler(handler.OnRefreshTimerElapsed));
						StopTimer(handler.refreshTimer);
						DisposeComponent(handler.refreshTimer);
						handler.refreshTimer = null;
					}
					// Chat is disconnected only when ready. Otherwise control falls through to the
					// PubSub step with num still negative.
					if (IsReady(handler.chatClient))
					{
						taskAwaiter = GetTaskAwaiter(handler.DisconnectChatAsync(isStopping));
						if (!taskAwaiter.IsCompleted)
						{
							state = 0;
							awaiter = taskAwaiter;
							// Suspends here. When the task completes, the builder calls MoveNext
							// again with state 0, which re-enters through the resume branch above.
							builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
						taskAwaiter.GetResult();
					}
				}
				// num < 1 holds on first entry (num negative) and after resuming from chat (num
				// 0), but not after resuming from this await or the channel one.
				if (num < 1 && IsRunning(handler.connection))
				{
					taskAwaiter = GetTaskAwaiter(handler.ClosePubSubAsync(isStopping));
					if (!taskAwaiter.IsCompleted)
					{
						state = 1;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
				// The channel's events stop while open or waiting to reconnect; otherwise teardown
				// ends with the connection left closed.
				if (num < 2 && IsPaused(handler.channel))
				{
					taskAwaiter = GetTaskAwaiter(handler.StopChannelAsync(isStopping));
					if (!taskAwaiter.IsCompleted)
					{
						state = 2;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
				// These are reset only on success; if any step throws, IsSignedIn stays true and
				// activeSession is kept.
				handler.IsSignedIn = false;
				handler.activeSession = null;
			}
			catch (Exception exception)
			{
				// Any failure completes the task as faulted, and the remaining steps do not run.
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}

		internal static void UnsubscribeElapsed(Timer timer, ElapsedEventHandler handler)
		{
			timer.Elapsed -= handler;
		}

		internal static void StopTimer(Timer timer)
		{
			timer.Stop();
		}

		internal static void DisposeComponent(Component component)
		{
			component.Dispose();
		}

		internal static bool IsReady(TwitchChatClient chat)
		{
			return chat.IsReady();
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}

		internal static bool IsRunning(IPubSubConnection pubSub)
		{
			return pubSub.IsRunning();
		}

		/// <summary>
		/// Returns the event client's connected-or-dropped check, which alone decides whether the
		/// channel stop step runs.
		/// </summary>
		internal static bool IsPaused(TwitchEventSubClient channel)
		{
			return channel.IsConnectedOrDropped();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ConnectPubSubStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		/// <summary>
		/// The awaiter comes from ConfigureAwait(false), so the continuation after ExecuteAsync may
		/// run on a thread-pool thread rather than the caller's context.
		/// </summary>
		private ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			ConnectionHandler handler = owner;
			try
			{
				// Entered when resuming (num 0) or when the connection is not running. A running
				// connection makes the call finish at once without logging or raising
				// pubSubConnecting.
				if (num == 0 || !IsRunning(handler.connection))
				{
					ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter configuredAwaiter;
					if (num == 0)
					{
						configuredAwaiter = awaiter;
						awaiter = default(ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter);
						state = -1;
					}
					else
					{
						LogInformation(Module.t<string>(234646991));
						// The delegate is copied to a local before the null check, so an
						// unsubscribe on another thread cannot null it between check and call.
						EventHandler eventHandler = handler.pubSubConnecting;
						if (eventHandler != null)
						{
							eventHandler(handler, EventArgs.Empty);
						}
						configuredAwaiter = ExecuteAsync(handler.connection).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
						if (!configuredAwaiter.IsCompleted)
						{
							state = 0;
							awaiter = configuredAwaiter;
							builder.AwaitUnsafeOnCompleted(ref configuredAwaiter, ref this);
							return;
						}
					}
					// The bool from ExecuteAsync is discarded. Only an exception from it changes
					// the returned task.
					configuredAwaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}

		internal static bool IsRunning(IPubSubConnection pubSub)
		{
			return pubSub.IsRunning();
		}

		internal static void LogInformation(string text)
		{
			Serilog.Log.Information(text);
		}

		internal static Task<bool> ExecuteAsync(IPubSubConnection pubSub)
		{
			return pubSub.ExecuteAsync();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ClosePubSubStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		public bool stopping;

		/// <summary>
		/// There is no await here, so the task is already complete or faulted by the time the
		/// caller receives it.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			ConnectionHandler handler = owner;
			try
			{
				// The PubSub reconnect timer is only unsubscribed and stopped, not disposed, so it can be
				// restarted later.
				if (IsTimerEnabled(handler.pubSubReconnectTimer))
				{
					UnsubscribeElapsed(handler.pubSubReconnectTimer, new ElapsedEventHandler(handler.OnPubSubReconnectTimerElapsed));
					StopTimer(handler.pubSubReconnectTimer);
				}
				if (IsRunning(handler.connection))
				{
					// pubSubStopRequested is set before Halt so that code reacting to the halt can
					// see why it stopped.
					handler.pubSubStopRequested = stopping;
					Halt(handler.connection);
				}
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}

		internal static bool IsTimerEnabled(Timer timer)
		{
			return timer.Enabled;
		}

		internal static void UnsubscribeElapsed(Timer timer, ElapsedEventHandler handler)
		{
			timer.Elapsed -= handler;
		}

		internal static void StopTimer(Timer timer)
		{
			timer.Stop();
		}

		internal static bool IsRunning(IPubSubConnection pubSub)
		{
			return pubSub.IsRunning();
		}

		internal static void Halt(IPubSubConnection pubSub)
		{
			pubSub.Halt();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct RunLoopsStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			ConnectionHandler handler = owner;
			try
			{
				TaskAwaiter taskAwaiter;
				if (num >= 0 && num <= 2)
				{
					taskAwaiter = awaiter;
					awaiter = default(TaskAwaiter);
					state = -1;
					taskAwaiter.GetResult();
				}
				else
				{
					// A new cancellation source is created on every run and replaces whatever
					// loopCancellation held. Its token goes to all three awaited loops.
					handler.loopCancellation = CreateCancellationSource();
					// ProcessIncomingAsync starts on the thread pool and its task is neither
					// awaited nor kept. Its failures never reach this state machine, and it gets
					// no token.
					RunTask(new Func<Task>(handler.ProcessIncomingAsync));
					// The three loops run one after another, not together. SendLoopAsync starts
					// only after KeepAliveAsync completes, and ReceiveLoopAsync only after
					// SendLoopAsync.
					taskAwaiter = GetTaskAwaiter(handler.KeepAliveAsync(GetToken(handler.loopCancellation)));
					if (!taskAwaiter.IsCompleted)
					{
						state = 0;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
				// Admitted on first entry and after resuming from keep-alive (num 0). Likewise num
				// < 2 admits the receive loop after resuming from the send loop (num 1).
				if (num < 1)
				{
					taskAwaiter = GetTaskAwaiter(handler.SendLoopAsync(GetToken(handler.loopCancellation)));
					if (!taskAwaiter.IsCompleted)
					{
						state = 1;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
				if (num < 2)
				{
					taskAwaiter = GetTaskAwaiter(handler.ReceiveLoopAsync(GetToken(handler.loopCancellation)));
					if (!taskAwaiter.IsCompleted)
					{
						state = 2;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}

		internal static CancellationTokenSource CreateCancellationSource()
		{
			return new CancellationTokenSource();
		}

		/// <summary>
		/// Task.Run with a Func&lt;Task&gt; unwraps the inner task, so the returned task completes
		/// when the loop itself finishes.
		/// </summary>
		internal static Task RunTask(Func<Task> loop)
		{
			return Task.Run(loop);
		}

		internal static CancellationToken GetToken(CancellationTokenSource source)
		{
			return source.Token;
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}
	}
}
