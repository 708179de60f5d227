/*
 * Exposes eleven public events of ConnectionKeeper, each backed by its own handler field, and
 * implements every add and remove accessor as a lock-free compare-and-swap loop. An accessor takes
 * a snapshot of the field and builds a new handler list from the snapshot and the incoming handler
 * through CombineDelegates or RemoveDelegate. It then publishes that list with
 * Interlocked.CompareExchange, but only if the field still holds the snapshot. Subscribers on
 * different threads can therefore add and remove handlers at the same time without a lock and
 * without overwriting one another's changes.
 */
using System;
using System.Threading;

public partial class ConnectionKeeper
{
	/// <summary>
	/// Subscribing to or unsubscribing from ChatSent changes chatSentHandler. The accessors below
	/// set the pattern that the other ten events repeat, changing only the field and the argument
	/// type.
	/// </summary>
	public event EventHandler<ChatSentArgs> ChatSent
	{
		add
		{
			EventHandler<ChatSentArgs> previous;
			// The field is read once before the loop. Later rounds take their snapshot from what
			// CompareExchange returns instead of reading the field again.
			EventHandler<ChatSentArgs> current = chatSentHandler;
			do
			{
				previous = current;
				// The new list is built from the snapshot, not from the live field, so the
				// exchange below can tell whether the snapshot is still current when it writes.
				var combined = (EventHandler<ChatSentArgs>)CombineDelegates(previous, value);
				// CompareExchange stores combined only if chatSentHandler still equals previous,
				// and it returns the value it found there. For example, this thread takes list A
				// as its snapshot while another thread installs A plus B. The exchange finds A
				// plus B and writes nothing, and the loop rebuilds from A plus B, so B is not
				// lost.
				current = Interlocked.CompareExchange(ref chatSentHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ChatSentArgs> previous;
			EventHandler<ChatSentArgs> current = chatSentHandler;
			do
			{
				previous = current;
				// Removal follows the same snapshot-and-retry steps, so a handler that another
				// thread adds at the same moment survives the removal.
				var remaining = (EventHandler<ChatSentArgs>)RemoveDelegate(previous, value);
				// A failed exchange hands back the newer list, which becomes the snapshot for the
				// next round.
				current = Interlocked.CompareExchange(ref chatSentHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// The same loop runs over reconnectRequestedHandler. A handler added here is stored only in
	/// that field and does not affect the other events.
	/// </summary>
	public event EventHandler<ReconnectRequestedArgs> ReconnectRequested
	{
		add
		{
			EventHandler<ReconnectRequestedArgs> previous;
			EventHandler<ReconnectRequestedArgs> current = reconnectRequestedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<ReconnectRequestedArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref reconnectRequestedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ReconnectRequestedArgs> previous;
			EventHandler<ReconnectRequestedArgs> current = reconnectRequestedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<ReconnectRequestedArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref reconnectRequestedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// AuthFailed keeps its own list in authFailedHandler and uses the identical add and remove
	/// loops.
	/// </summary>
	public event EventHandler<AuthFailedArgs> AuthFailed
	{
		add
		{
			EventHandler<AuthFailedArgs> previous;
			EventHandler<AuthFailedArgs> current = authFailedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<AuthFailedArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref authFailedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<AuthFailedArgs> previous;
			EventHandler<AuthFailedArgs> current = authFailedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<AuthFailedArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref authFailedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// StateChanged, StateSaved and StateLoaded share the DonationEventArgs argument type, but each
	/// keeps a separate field, so subscribing to one does not subscribe to the others.
	/// </summary>
	public event EventHandler<DonationEventArgs> StateChanged
	{
		add
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = stateChangedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationEventArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref stateChangedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = stateChangedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationEventArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref stateChangedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	public event EventHandler<DonationEventArgs> StateSaved
	{
		add
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = stateSavedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationEventArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref stateSavedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = stateSavedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationEventArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref stateSavedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	public event EventHandler<DonationEventArgs> StateLoaded
	{
		add
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = stateLoadedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationEventArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref stateLoadedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = stateLoadedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationEventArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref stateLoadedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// ErrorRaised and ErrorCleared both carry ChannelArgs and likewise keep separate fields,
	/// errorRaisedHandler and errorClearedHandler.
	/// </summary>
	public event EventHandler<ChannelArgs> ErrorRaised
	{
		add
		{
			EventHandler<ChannelArgs> previous;
			EventHandler<ChannelArgs> current = errorRaisedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<ChannelArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref errorRaisedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ChannelArgs> previous;
			EventHandler<ChannelArgs> current = errorRaisedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<ChannelArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref errorRaisedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	public event EventHandler<ChannelArgs> ErrorCleared
	{
		add
		{
			EventHandler<ChannelArgs> previous;
			EventHandler<ChannelArgs> current = errorClearedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<ChannelArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref errorClearedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ChannelArgs> previous;
			EventHandler<ChannelArgs> current = errorClearedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<ChannelArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref errorClearedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Reset uses DonationSummary directly as its event argument type. The accessor logic is
	/// unchanged, with resetHandler as the shared field.
	/// </summary>
	public event EventHandler<DonationSummary> Reset
	{
		add
		{
			EventHandler<DonationSummary> previous;
			EventHandler<DonationSummary> current = resetHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationSummary>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref resetHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationSummary> previous;
			EventHandler<DonationSummary> current = resetHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationSummary>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref resetHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// Paused likewise uses DonationGoal as its argument type and holds its list in pausedHandler.
	/// </summary>
	public event EventHandler<DonationGoal> Paused
	{
		add
		{
			EventHandler<DonationGoal> previous;
			EventHandler<DonationGoal> current = pausedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationGoal>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref pausedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationGoal> previous;
			EventHandler<DonationGoal> current = pausedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationGoal>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref pausedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// RewardRedeemed is the last of the eleven events. Its add and remove loops mirror ChatSent's,
	/// with rewardRedeemedHandler as the shared field.
	/// </summary>
	public event EventHandler<RewardRedeemedArgs> RewardRedeemed
	{
		add
		{
			EventHandler<RewardRedeemedArgs> previous;
			EventHandler<RewardRedeemedArgs> current = rewardRedeemedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<RewardRedeemedArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref rewardRedeemedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<RewardRedeemedArgs> previous;
			EventHandler<RewardRedeemedArgs> current = rewardRedeemedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<RewardRedeemedArgs>)RemoveDelegate(previous, value);
				// Under heavy contention the loop may run several rounds. Each round either
				// publishes a list built from the latest value it saw or retries, and the loop
				// never waits on a lock.
				current = Interlocked.CompareExchange(ref rewardRedeemedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}
}
