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

		internal static void LogError(Exception exception, string message)
		{
			Log.Error(exception, message);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct LoadRewardsStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder builder;

		public ConnectionHandler owner;

		private ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			List<CustomReward> rewards;
			ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter rewardsAwaiter;
			IdMatcher id;
			ChannelPointReward character;
			int num = state;
			ConnectionHandler service = owner;
			List<CustomReward>.Enumerator enumerator;
			try
			{
				if (num != 0)
				{
					// The fetch goes through ExecuteAsync and ConfigureAwait(false), so the rest
					// of the merge and the event handlers may run off the UI thread; UI
					// subscribers must marshal themselves.
					ConfiguredTaskAwaitable<List<CustomReward>> rewardsTask = service.ExecuteAsync<List<CustomReward>>(new Func<Task<List<CustomReward>>>(service.GetSubscribersAsync)).ConfigureAwait(continueOnCapturedContext: false);
					rewardsAwaiter = rewardsTask.GetAwaiter();
					if (!rewardsAwaiter.IsCompleted)
					{
						// State 0 marks "suspended on the fetch"; on resume the awaiter field is
						// cleared so the completed task is not kept alive.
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
							id = new IdMatcher();
							id.Target = enumerator.Current;
							// Matching is by IdMatcher against the fetched reward, so a saved
							// reward whose Id is absent from the fetch is left in settings
							// untouched, not removed.
							character = service.settings.channelPoints.Rewards.FirstOrDefault(new Func<ChannelPointReward, bool>(id.Matches));
							if (character != null)
							{
								// Only Cost, Name and UserInput are refreshed from the channel;
								// Ignored, SayInput and Voice stay as the user set them.
								character.Cost = GetCost(id.Target);
								character.Name = GetName(id.Target);
								character.UserInput = GetUserInput(id.Target);
								// UserInputChanged fires for every matched reward, whether or not
								// any field actually changed.
								EventHandler<ChannelPointReward> eventHandler = service.UserInputChanged;
								eventHandler?.Invoke(service, character);
							}
							else
							{
								// New rewards start with no voice (Guid.Empty) and neither ignored
								// nor reading their input aloud, so the user has to configure
								// them.
								character = new ChannelPointReward
								{
									Id = GetId(id.Target),
									Name = GetName(id.Target),
									Cost = GetCost(id.Target),
									UserInput = GetUserInput(id.Target),
									Ignored = false,
									SayInput = false,
									Voice = Guid.Empty
								};
								service.settings.channelPoints.Rewards.Add(character);
								EventHandler<ChannelPointReward> eventHandler2 = service.RewardAdded;
								eventHandler2?.Invoke(service, character);
							}
						}
					}
					finally
					{
						((IDisposable)enumerator).Dispose();
					}
					// Settings are saved once after the whole merge, not per reward; if any
					// handler or lookup throws mid-loop, nothing is saved but the in-memory list
					// keeps the rewards added so far.
					service.settings.Save();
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
	private struct ProcessStateMachine : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder<bool> builder;

		public ConnectionHandler owner;

		public bool result;

		private TaskAwaiter<bool> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			bool processed;
			MessageProcessor2 processor;
			TaskAwaiter<bool> continuationAwaiter;
			int num = state;
			ConnectionHandler service = owner;
			try
			{
				if (num != 0)
				{
					processor = new MessageProcessor2();
					processor.Owner = owner;
					// The bool passed into the state machine is reused as the processor's
					// StopOnError flag before it becomes the result.
					processor.StopOnError = result;
					// processingTask is set before the continuation is attached so other members
					// can see that processing is running; it is cleared only on a normal finish.
					service.processingTask = Task.Run(new Func<Task<bool>>(processor.ProcessAsync));
					// The continuation runs asynchronously on the default scheduler, and Unwrap
					// makes the awaited bool come from the continuation's own task rather than
					// from the processor's.
					continuationAwaiter = service.processingTask.ContinueWith<Task<bool>>(EmoteSortCache.Instance.ContinueProcessing, default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, GetDefaultScheduler()).Unwrap()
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
				bool taskResult = continuationAwaiter.GetResult();
				// If the continuation throws, this line is skipped and processingTask keeps
				// pointing at the finished task.
				service.processingTask = null;
				processed = taskResult;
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
			ConnectionHandler service = owner;
			try
			{
				if (num != 0)
				{
					ConfiguredTaskAwaitable configuredTaskAwaitable = ConfigureAwait2(SendTextAsync(service.outgoingQueue, FormatText(Module.r<string>(1743949540), (object)'\u0001', text, (object)'\u0001')), continueOnCapturedContext: false);
					sendAwaiter = configuredTaskAwaitable.GetAwaiter();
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

		internal static ConfiguredTaskAwaitable ConfigureAwait2(Task task, bool continueOnCapturedContext)
		{
			return task.ConfigureAwait(continueOnCapturedContext);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct FetchPageStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public CacheAction Operation;

		public ConnectionHandler Cache;

		public string Key;

		private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;
	}
}
