/*
 * Runs MainForm's background steps as async state machines and small closure classes that carry
 * the form and a few values into one parameterless call. InputWatcher reads the input box, waits
 * 500 ms and reports whether its text changed in between. ImageLoader fills the preview pane from
 * a TwitchAccount. SelectionContext either starts a one-second countdown timer before a retry or
 * shows a fixed label. ConnectStateMachine opens an UpdateForm, awaits its update check and then
 * unhooks and disposes it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using TwitchSpeaker.Enums;
using Timer = System.Windows.Forms.Timer;

public partial class MainForm : Form
{
	private sealed partial class InputWatcher
	{
		/// <summary>
		/// Builder.Start runs MoveNext at once on the calling thread, up to the first delay that
		/// has not finished, and the returned task completes when MoveNext sets a result or an
		/// exception.
		/// </summary>
		[AsyncStateMachine(typeof(TextCheckStateMachine))]
		internal Task<bool> CheckTextChangedAsync()
		{
			TextCheckStateMachine stateMachine = default(TextCheckStateMachine);
			stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.Owner = this;
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct TextCheckStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// -1 means running or not yet started, 0 means suspended on the delay, and -2 means
			/// finished.
			/// </summary>
			public int State;

			public AsyncTaskMethodBuilder<bool> Builder;

			public InputWatcher Owner;

			/// <summary>
			/// The text read before the delay is kept in the struct so it survives the await, and
			/// it is cleared once the machine finishes.
			/// </summary>
			private string previousText;

			private TaskAwaiter Awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				bool result = default(bool);
				TaskAwaiter awaiter = default(TaskAwaiter);
				InputWatcher owner = Owner;
				try
				{
					// Any state other than 0 is the first entry. For example, "abc" is captured,
					// the user types a "d", and after 500 ms "abcd" is read, so the result is
					// true.
					if (State != 0)
					{
						previousText = GetControlText(owner.InputBox);
						awaiter = GetTaskAwaiter(DelayAsync(500));
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Awaiter = awaiter;
							// The builder resumes MoveNext when the delay completes, and returning
							// here leaves State at 0 so the else branch restores the awaiter.
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						// The stored awaiter is moved back into a local and the field is reset, so
						// no awaiter stays in the struct after it resumes.
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter);
						State = -1;
					}
					// GetResult rethrows any failure of the delay, and the catch below turns it
					// into a faulted task.
					awaiter.GetResult();
					result = IsTextDifferent(previousText, GetControlText(owner.InputBox));
				}
				catch (Exception exception)
				{
					State = -2;
					previousText = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				previousText = null;
				Builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}

			internal static string GetControlText(Control control)
			{
				return control.Text;
			}

			internal static Task DelayAsync(int milliseconds)
			{
				return Task.Delay(milliseconds);
			}

			internal static TaskAwaiter GetTaskAwaiter(Task task)
			{
				return task.GetAwaiter();
			}

			internal static bool IsTextDifferent(string before, string after)
			{
				// String inequality compares by ordinal value, so null against "" counts as a
				// change.
				return before != after;
			}
		}
	}

	private sealed class EventFilter
	{
		public EventString EventType;

		public Func<EventEntry, bool> Predicate;

		/// <summary>
		/// Only the event type is compared, by equality, and Predicate plays no part here.
		/// </summary>
		internal bool MatchesEventType(EventEntry entry)
		{
			return entry.Type == EventType;
		}
	}

	/// <summary>
	/// Holds the form, the sender and the reward so the call to OnUserJoined can run later without
	/// arguments.
	/// </summary>
	private sealed class EventInvokeClosure
	{
		public MainForm Owner;

		public object Sender;

		public ChannelPointReward Args;

		internal void InvokeHandler()
		{
			Owner.OnUserJoined(Sender, Args);
		}
	}

	/// <summary>
	/// The same capture as EventInvokeClosure, forwarding to OnUserLeft instead.
	/// </summary>
	private sealed class EventFinishClosure
	{
		public MainForm Owner;

		public object Sender;

		public ChannelPointReward Args;

		internal void InvokeFinish()
		{
			Owner.OnUserLeft(Sender, Args);
		}
	}

	private sealed class ImageLoader
	{
		public MainForm Owner;

		public TwitchAccount Item;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void LoadPicture()
		{
			Owner.AddLogEntry(Module.r<string>(657381950), Module.t<string>(-73275325), null);
			// The avatar is loaded from the account's profile image URL and shown at its natural
			// size.
			Bitmap bitmap = Owner.LoadAvatar(GetItemText(Item));
			SetPictureSizeMode(Owner.previewBox, PictureBoxSizeMode.Normal);
			SetPictureImage(Owner.previewBox, bitmap);
			SetControlText(Owner.titleLabel, GetSourceText(Item));
			string text = Module.q<string>(357797072);
			// The status starts at a default text, which is replaced when the account is an
			// affiliate. The partner check comes afterwards, so its text wins when both are true.
			if (IsItemReady(Item))
			{
				text = Module.p<string>(-1214292112);
			}
			if (IsItemVisible(Item))
			{
				text = Module.s<string>(636939522);
			}
			SetControlText(Owner.statusLabel, text);
			// When loading ends, closing is enabled and clearing is disabled.
			SetControlText(Owner.closeButton, Module.q<string>(1943009310));
			SetControlEnabled(Owner.closeButton, true);
			SetControlEnabled(Owner.clearButton, false);
		}

		internal static string GetItemText(TwitchAccount args)
		{
			return args.GetProfileImageUrl();
		}

		internal static void SetPictureSizeMode(PictureBox pictureBox, PictureBoxSizeMode mode)
		{
			pictureBox.SizeMode = mode;
		}

		internal static void SetPictureImage(PictureBox pictureBox, Image image)
		{
			pictureBox.Image = image;
		}

		internal static string GetSourceText(TwitchUser source)
		{
			return source.GetName();
		}

		internal static void SetControlText(Control control, string text)
		{
			control.Text = text;
		}

		internal static bool IsItemReady(TwitchAccount args)
		{
			return args.IsAffiliate();
		}

		internal static bool IsItemVisible(TwitchAccount args)
		{
			return args.IsPartner();
		}

		internal static void SetControlEnabled(Control control, bool enabled)
		{
			control.Enabled = enabled;
		}
	}

	private sealed class SelectionContext
	{
		public ConnectionHandler.ReconnectArgs Options;

		public MainForm Owner;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void InitializeTimer()
		{
			if (Options.WillRetry)
			{
				// Any running refresh timer is stopped before a new one is created, so two timers
				// never tick the countdown at once.
				Owner.StopRefreshTimer();
				Owner.refreshTimerRunning = true;
				Owner.retryCount = Options.RetrySeconds;
				Owner.refreshTimer = CreateTimer();
				// One tick per second makes retryCount a count of seconds. With RetrySeconds 5,
				// the button first shows 5 and OnCountdownTick runs once a second.
				SetTimerInterval(Owner.refreshTimer, 1000);
				AddTimerTick(Owner.refreshTimer, Owner.OnCountdownTick);
				StartTimer(Owner.refreshTimer);
				SetControlText(Owner.cancelButton2, FormatText(Module.t<string>(-1454865439), Owner.retryCount));
			}
			else
			{
				SetControlText(Owner.cancelButton2, Module.s<string>(-751999314));
			}
			// In both branches the button is enabled only while the connection manager reports a
			// signed-in user.
			SetControlEnabled(Owner.cancelButton2, Owner.connectionManager.IsSignedIn);
		}

		internal static Timer CreateTimer()
		{
			return new Timer();
		}

		internal static void SetTimerInterval(Timer timer, int interval)
		{
			timer.Interval = interval;
		}

		internal static void AddTimerTick(Timer timer, EventHandler handler)
		{
			timer.Tick += handler;
		}

		internal static void StartTimer(Timer timer)
		{
			timer.Start();
		}

		internal static string FormatText(string format, object arg)
		{
			return string.Format(format, arg);
		}

		internal static void SetControlText(Control control, string text)
		{
			control.Text = text;
		}

		internal static void SetControlEnabled(Control control, bool enabled)
		{
			control.Enabled = enabled;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ConnectStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public MainForm Owner;

		public bool ForceReload;

		private EventRelay Relay;

		private TaskAwaiter<bool> Awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter<bool> awaiter = default(TaskAwaiter<bool>);
			MainForm owner = Owner;
			try
			{
				if (State != 0)
				{
					// The relay carries the form, the ForceReload flag and the dialog to the
					// status callback passed into the update check.
					Relay = new EventRelay();
					Relay.Owner = Owner;
					Relay.IsCollapsed = ForceReload;
					Relay.Dialog = new UpdateForm(owner.settings, owner.notificationService, owner.tokenStore);
					Relay.Dialog.Update += owner.ShowUpdateLabel;
					awaiter = Relay.Dialog.CheckForUpdatesAsync(Relay.SetStatus).GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						State = 0;
						Awaiter = awaiter;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				else
				{
					awaiter = Awaiter;
					Awaiter = default(TaskAwaiter<bool>);
					State = -1;
				}
				// The finally unhooks and disposes the dialog whether or not the check threw. The
				// check's bool result is discarded.
				try
				{
					awaiter.GetResult();
				}
				finally
				{
					// The handler is unsubscribed before Dispose so the disposed dialog no longer
					// calls back into the form, also when the check failed.
					Relay.Dialog.Update -= owner.ShowUpdateLabel;
					DisposeComponent(Relay.Dialog);
				}
			}
			catch (Exception exception)
			{
				State = -2;
				// The relay is released on both exits so the finished machine holds no reference
				// to the disposed dialog.
				Relay = null;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Relay = null;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}

		internal static void DisposeComponent(Component component)
		{
			component.Dispose();
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct AsyncVoidStateMachine
	{
		public int State;

		/// <summary>
		/// An AsyncVoidMethodBuilder gives the caller no task, so it cannot await this machine or
		/// observe its exceptions.
		/// </summary>
		public AsyncVoidMethodBuilder Builder;

		public MainForm Owner;

		private TaskAwaiter Awaiter;
	}
}
