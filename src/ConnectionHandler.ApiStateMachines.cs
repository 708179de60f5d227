/*
 * Async state machines for ConnectionHandler, each driving one await. LoadRewardsStateMachine
 * fetches manageable channel point rewards, merges them into settings, raises events and saves.
 * CheckSessionStateMachine starts a session check on the thread pool, records it in
 * sessionCheckTask and returns the bool from its continuation. PublishStateMachine formats text
 * and sends it through chatClient. Every MoveNext uses the same protocol: state 0 means resume
 * from the stored awaiter, -1 means running, -2 means finished, and any other value starts the
 * work; the result or exception is always handed to the builder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

public partial class ConnectionHandler
{
	private partial struct KeepAliveStateMachine
	{
		internal static DateTime GetTimestamp(BanEntry value)
		{
			return value.Timestamp;
		}

		internal static HttpStatusCode GetStatusCode(HttpStatusException exception)
		{
			return exception.StatusCode;
		}

		internal static string GetMessage(Exception exception)
		{
			return exception.Message;
		}

		/// <summary>
		/// Serilog treats message as a message template, so braces inside it are parsed as property
		/// placeholders rather than printed literally.
		/// </summary>
		internal static void LogError(Exception exception, string message)
		{
			Log.Error(exception, message);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct LoadRewardsStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Only 0 is checked on entry, so any value other than 0 runs the fetch from the start.
		/// </summary>
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		/// <summary>
		/// Holds the pending fetch across a suspension; it is reset on resume so the finished task
		/// is not kept alive by the state machine.
		/// </summary>
		private ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			List<CustomReward> rewards;
			ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter rewardsAwaiter;
			IdMatcher matcher;
			ChannelPointReward reward;
			int num = state;
			ConnectionHandler handler = owner;
			List<CustomReward>.Enumerator enumerator;
			try
			{
				if (num != 0)
				{
					// ConfigureAwait(false) lets the merge below resume on a thread-pool thread
					// instead of the caller's context.
					rewardsAwaiter = handler.ExecuteAsync<List<CustomReward>>(handler.GetManageableRewardsAsync).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter();
					if (!rewardsAwaiter.IsCompleted)
					{
						// State is set to 0 before scheduling, so the callback from
						// AwaitUnsafeOnCompleted enters the else branch and reads the saved
						// awaiter.
						num = (state = 0);
						awaiter = rewardsAwaiter;
						builder.AwaitUnsafeOnCompleted(ref rewardsAwaiter, ref this);
						return;
					}
				}
				else
				{
					rewardsAwaiter = awaiter;
					awaiter = default(ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter);
					num = (state = -1);
				}
				rewards = rewardsAwaiter.GetResult();
				// A failed fetch (null) and an empty list both skip the merge and the Save.
				if (rewards?.Count > 0)
				{
					enumerator = rewards.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							// A fresh IdMatcher per fetched reward gives Matches its Target;
							// FirstOrDefault stops at the first saved reward it accepts, so only
							// that one is updated if several would match.
							matcher = new IdMatcher();
							matcher.Target = enumerator.Current;
							reward = handler.settings.channelPoints.Rewards.FirstOrDefault(matcher.Matches);
							if (reward != null)
							{
								// Only cost, name and user input are overwritten; Ignored,
								// SayInput and Voice keep their saved values. UserInputChanged
								// fires for every matched reward, even when nothing changed.
								reward.Cost = GetCost(matcher.Target);
								reward.Name = GetName(matcher.Target);
								reward.UserInput = GetUserInput(matcher.Target);
								EventHandler<ChannelPointReward> eventHandler = handler.UserInputChanged;
								eventHandler?.Invoke(handler, reward);
							}
							else
							{
								// Rewards not yet in settings start not ignored, with input not
								// spoken and an empty voice.
								reward = new ChannelPointReward
								{
									Id = GetId(matcher.Target),
									Name = GetName(matcher.Target),
									Cost = GetCost(matcher.Target),
									UserInput = GetUserInput(matcher.Target),
									Ignored = false,
									SayInput = false,
									Voice = Guid.Empty
								};
								handler.settings.channelPoints.Rewards.Add(reward);
								EventHandler<ChannelPointReward> eventHandler = handler.RewardAdded;
								eventHandler?.Invoke(handler, reward);
							}
						}
					}
					finally
					{
						// If an event handler throws, the enumerator is still disposed and the
						// exception reaches the catch below, so Save is skipped while earlier
						// in-memory changes remain.
						enumerator.Dispose();
					}
					// Saved once after the whole merge rather than per reward.
					handler.settings.Save();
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

		internal static string GetId(CustomReward response)
		{
			return response.Id;
		}

		internal static string GetName(CustomReward response)
		{
			return response.Name;
		}

		internal static int GetCost(CustomReward response)
		{
			return response.Cost;
		}

		internal static bool GetUserInput(CustomReward response)
		{
			return response.UserInput;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct CheckSessionStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder<bool> builder;

		public ConnectionHandler owner;

		/// <summary>
		/// Copied into the processor before it starts; later changes to this field do not reach the
		/// running check.
		/// </summary>
		public bool renew;

		private TaskAwaiter<bool> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			bool processed;
			SessionCheck processor;
			TaskAwaiter<bool> continuationAwaiter;
			int num = state;
			ConnectionHandler handler = owner;
			try
			{
				if (num != 0)
				{
					processor = new SessionCheck();
					processor.Owner = owner;
					// The bool passed into the state machine is the processor's Renew flag.
					processor.Renew = renew;
					// sessionCheckTask is set before the continuation is attached so other members
					// can see that processing is running; it is cleared only on a normal finish.
					handler.sessionCheckTask = Task.Run(new Func<Task<bool>>(processor.CheckSessionAsync));
					// ContinueWith yields a Task<Task<bool>>, and Unwrap flattens it, so awaiting
					// gives the inner bool. RunContinuationsAsynchronously keeps the resumption
					// off the thread that completes the task.
					continuationAwaiter = handler.sessionCheckTask.ContinueWith<Task<bool>>(SessionCheckContinuation.Instance.ContinueProcessing, default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, GetDefaultScheduler()).Unwrap()
						.GetAwaiter();
					if (!continuationAwaiter.IsCompleted)
					{
						num = (state = 0);
						awaiter = continuationAwaiter;
						builder.AwaitUnsafeOnCompleted(ref continuationAwaiter, ref this);
						return;
					}
				}
				else
				{
					continuationAwaiter = awaiter;
					awaiter = default(TaskAwaiter<bool>);
					num = (state = -1);
				}
				processed = continuationAwaiter.GetResult();
				// If the continuation throws, this line is skipped and sessionCheckTask keeps
				// pointing at the finished task.
				handler.sessionCheckTask = null;
			}
			catch (Exception exception)
			{
				state = -2;
				builder.SetException(exception);
				return;
			}
			state = -2;
			builder.SetResult(processed);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}

		/// <summary>
		/// TaskScheduler.Default queues work to the thread pool, not to any ambient scheduler.
		/// </summary>
		internal static TaskScheduler GetDefaultScheduler()
		{
			return TaskScheduler.Default;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct PublishStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		public string text;

		private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			ConfiguredTaskAwaitable.ConfiguredTaskAwaiter sendAwaiter;
			int num = state;
			ConnectionHandler handler = owner;
			try
			{
				if (num != 0)
				{
					sendAwaiter = ConfigureAwait(SendTextAsync(handler.chatClient, FormatText(Module.r<string>(1743949540), '\u0001', text, '\u0001')), continueOnCapturedContext: false).GetAwaiter();
					if (!sendAwaiter.IsCompleted)
					{
						num = (state = 0);
						awaiter = sendAwaiter;
						builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
						return;
					}
				}
				else
				{
					sendAwaiter = awaiter;
					awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
					num = (state = -1);
				}
				// GetResult rethrows a failed send, so the exception reaches the catch and faults
				// the returned task.
				sendAwaiter.GetResult();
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

		internal static string FormatText(string format, object arg0, object arg1, object arg2)
		{
			return string.Format(format, arg0, arg1, arg2);
		}

		internal static Task SendTextAsync(TwitchChatClient client, string message)
		{
			return client.SendAsync(message);
		}

		/// <summary>
		/// Wraps Task.ConfigureAwait so a plain Task can be awaited without capturing the context.
		/// </summary>
		internal static ConfiguredTaskAwaitable ConfigureAwait(Task task, bool continueOnCapturedContext)
		{
			return task.ConfigureAwait(continueOnCapturedContext);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct SendMessageStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public CacheAction Operation;

		public ConnectionHandler Owner;

		public string Key;

		/// <summary>
		/// Holds the pending send across a suspension, following the same 0/-1/-2 state protocol as
		/// the other machines.
		/// </summary>
		private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;
	}
}
