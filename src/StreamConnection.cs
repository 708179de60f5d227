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
	/// IsBusy and activeSession.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct DelayStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		public bool isStopping;

		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			ConnectionHandler obj = owner;
			try
			{
				TaskAwaiter taskAwaiter;
				// States 0 to 2 each resume after one of the three awaits; any other value means a
				// first entry, which runs the timer teardown and the flush check.
				if (num >= 0 && num <= 2)
				{
					taskAwaiter = awaiter;
					awaiter = default(TaskAwaiter);
					state = -1;
					taskAwaiter.GetResult();
				}
				else
				{
					// stopRequested is set before any await, so code running during the flush
					// already sees it.
					obj.stopRequested = isStopping;
					if (obj.refreshTimer != null)
					{
						// The handler is removed before Stop so that an Elapsed already queued
						// cannot reach OnTimerElapsed once teardown has begun.
						UnsubscribeElapsed(obj.refreshTimer, new ElapsedEventHandler(obj.OnTimerElapsed));
						StopTimer(obj.refreshTimer);
						DisposeComponent(obj.refreshTimer);
						// Nulling the field makes a repeated teardown skip this block instead of
						// touching a disposed timer.
						obj.refreshTimer = null;
					}
					if (IsReady(obj.outgoingQueue))
					{
						taskAwaiter = GetTaskAwaiter(obj.StopQueueAsync(isStopping));
						if (!taskAwaiter.IsCompleted)
						{
							state = 0;
							awaiter = taskAwaiter;
							builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
							return;
						}
						taskAwaiter.GetResult();
					}
				}
				// "num < 1" lets a resume from state 0 fall through to the close step, while a
				// resume from state 1 or 2 skips it.
				if (num < 1 && IsRunning(obj.connection))
				{
					taskAwaiter = GetTaskAwaiter(obj.CloseConnectionAsync(isStopping));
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
				if (num < 2 && IsPaused(obj.channel))
				{
					taskAwaiter = GetTaskAwaiter(obj.StopChannelAsync(isStopping));
					if (!taskAwaiter.IsCompleted)
					{
						state = 2;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
				// These are reset only on success; if any step throws, IsBusy stays true and
				// activeSession is kept.
				obj.IsBusy = false;
				obj.activeSession = null;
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

		internal static void UnsubscribeElapsed(Timer b, ElapsedEventHandler x)
		{
			b.Elapsed -= x;
		}

		internal static void StopTimer(Timer b)
		{
			b.Stop();
		}

		internal static void DisposeComponent(Component b)
		{
			b.Dispose();
		}

		internal static bool IsReady(TwitchChatClient b)
		{
			return b.IsReady();
		}

		internal static TaskAwaiter GetTaskAwaiter(Task b)
		{
			return b.GetAwaiter();
		}

		internal static bool IsRunning(IWorker b)
		{
			return b.IsRunning();
		}

		internal static bool IsPaused(TwitchEventSubClient b)
		{
			return b.IsConnectedOrDropped();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct NotifyStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		private ConfiguredTaskAwaitable<bool>.ConfiguredTaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			ConnectionHandler obj = owner;
			try
			{
				// The refresh notice and ExecuteAsync happen only when the connection is not
				// running; a running connection completes the task at once with no log or event.
				if (num == 0 || !IsRunning(obj.connection))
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
						// The handler is copied to a local first so that an unsubscribe on another
						// thread between the null check and the call cannot cause a null
						// dereference.
						EventHandler eventHandler = obj.refreshed;
						if (eventHandler != null)
						{
							eventHandler(obj, EventArgs.Empty);
						}
						// ConfigureAwait(false) means the continuation does not return to the UI
						// context, so nothing after this await may touch controls.
						ConfiguredTaskAwaitable<bool> configuredTaskAwaitable = ExecuteAsync(obj.connection).ConfigureAwait(continueOnCapturedContext: false);
						configuredAwaiter = configuredTaskAwaitable.GetAwaiter();
						if (!configuredAwaiter.IsCompleted)
						{
							state = 0;
							awaiter = configuredAwaiter;
							builder.AwaitUnsafeOnCompleted(ref configuredAwaiter, ref this);
							return;
						}
					}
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

		internal static bool IsRunning(IWorker b)
		{
			return b.IsRunning();
		}

		internal static void LogInformation(string b)
		{
			Serilog.Log.Information(b);
		}

		internal static Task<bool> ExecuteAsync(IWorker b)
		{
			return b.ExecuteAsync();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct TimerStopStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		public bool stopping;

		/// <summary>
		/// This body never awaits, so the returned task is always already completed when MoveNext
		/// returns.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			ConnectionHandler obj = owner;
			try
			{
				// The ping timer is only unsubscribed and stopped, not disposed, so it can be
				// restarted later.
				if (IsTimerEnabled(obj.pingTimer))
				{
					UnsubscribeElapsed(obj.pingTimer, new ElapsedEventHandler(obj.OnPingTimerElapsed));
					StopTimer(obj.pingTimer);
				}
				if (IsRunning(obj.connection))
				{
					// pingStopRequested is set before Halt so that code reacting to the halt can
					// see why it stopped.
					obj.pingStopRequested = stopping;
					Halt(obj.connection);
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

		internal static bool IsTimerEnabled(Timer b)
		{
			return b.Enabled;
		}

		internal static void UnsubscribeElapsed(Timer b, ElapsedEventHandler x)
		{
			b.Elapsed -= x;
		}

		internal static void StopTimer(Timer b)
		{
			b.Stop();
		}

		internal static bool IsRunning(IWorker b)
		{
			return b.IsRunning();
		}

		internal static void Halt(IWorker b)
		{
			b.Halt();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct CancellableRunStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		private TaskAwaiter awaiter;

		/// <summary>
		/// The receive loop is started with Task.Run and not awaited; keep-alive, send and receive
		/// loops then run one after another, each with the same token.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			ConnectionHandler obj = owner;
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
					// A new source replaces loopCancellation on every start; the previous source
					// is not cancelled or disposed here.
					obj.loopCancellation = CreateCancellationSource();
					RunTask(new Func<Task>(obj.ProcessIncomingAsync));
					taskAwaiter = GetTaskAwaiter(obj.KeepAliveAsync(GetToken(obj.loopCancellation)));
					if (!taskAwaiter.IsCompleted)
					{
						state = 0;
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
					taskAwaiter.GetResult();
				}
				if (num < 1)
				{
					// SendLoopAsync starts only after KeepAliveAsync completes, so a keep-alive
					// loop that runs until cancellation holds back both later loops.
					taskAwaiter = GetTaskAwaiter(obj.SendLoopAsync(GetToken(obj.loopCancellation)));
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
					taskAwaiter = GetTaskAwaiter(obj.ReceiveLoopAsync(GetToken(obj.loopCancellation)));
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

		internal static Task RunTask(Func<Task> b)
		{
			return Task.Run(b);
		}

		internal static CancellationToken GetToken(CancellationTokenSource b)
		{
			return b.Token;
		}

		internal static TaskAwaiter GetTaskAwaiter(Task b)
		{
			return b.GetAwaiter();
		}
	}
}
