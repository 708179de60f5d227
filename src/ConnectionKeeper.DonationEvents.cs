using System;
using System.Threading;
using _RPEaezKgECueq9Vps0AbYuENfRL = ChatSentArgs;
using _X2rh9Wq3oqPeclPhKisUF36aV5P = AuthFailedArgs;

public partial class ConnectionKeeper
{
	/// <summary>
	/// Every event in this class uses the same lock-free accessors. Each builds a new handler value
	/// from a snapshot of its backing field. It publishes that value only if no other thread has
	/// replaced the field in the meantime.
	/// </summary>
	public event EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL> DataReceived2
	{
		add
		{
			EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL> previous;
			// The field is read once before the loop; later passes reuse what CompareExchange
			// returned instead of reading it again.
			EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL> current = chatSentHandler;
			// The loop retries until no other thread has written the field between the read and
			// the swap. With a plain assignment, two simultaneous adds could each overwrite the
			// other and drop a listener. Nothing blocks, but under heavy contention a thread may
			// go round several times.
			do
			{
				previous = current;
				// A fresh value is built from the snapshot on every pass. A retry therefore starts
				// from what another thread just stored and keeps that thread's subscriber.
				var combined = (EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL>)CombineDelegates(previous, value);
				// This stores combined only if the field still holds previous, and returns
				// whatever the field held either way.
				current = Interlocked.CompareExchange(ref chatSentHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL> previous;
			EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL> current = chatSentHandler;
			do
			{
				previous = current;
				// Removal uses the same retry. An add that lands between the read and the swap is
				// not undone by storing a value computed before it.
				var remaining = (EventHandler<_RPEaezKgECueq9Vps0AbYuENfRL>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref chatSentHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// This is the same pattern on its own backing field, so contention on one event never makes
	/// another event's accessors retry.
	/// </summary>
	public event EventHandler<ReconnectRequestedArgs> DataSent
	{
		add
		{
			EventHandler<ReconnectRequestedArgs> previous;
			EventHandler<ReconnectRequestedArgs> current = dataSentHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<ReconnectRequestedArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref dataSentHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<ReconnectRequestedArgs> previous;
			EventHandler<ReconnectRequestedArgs> current = dataSentHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<ReconnectRequestedArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref dataSentHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	public event EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P> Connected3
	{
		add
		{
			EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P> previous;
			EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P> current = authFailedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref authFailedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P> previous;
			EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P> current = authFailedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<_X2rh9Wq3oqPeclPhKisUF36aV5P>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref authFailedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// StateChanged, StateSaved and StateLoaded share an argument type but keep separate fields.
	/// Adding a listener to one leaves the other two fields unchanged.
	/// </summary>
	public event EventHandler<DonationEventArgs> StateChanged
	{
		add
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = sessionRevokedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationEventArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref sessionRevokedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = sessionRevokedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationEventArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref sessionRevokedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

	public event EventHandler<DonationEventArgs> StateSaved
	{
		add
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = sessionExpiredHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationEventArgs>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref sessionExpiredHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationEventArgs> previous;
			EventHandler<DonationEventArgs> current = sessionExpiredHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationEventArgs>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref sessionExpiredHandler, remaining, previous);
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
	/// ErrorRaised and ErrorCleared likewise share an argument type but write separate fields.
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

	public event EventHandler<DonationSummary> Reset
	{
		add
		{
			EventHandler<DonationSummary> previous;
			EventHandler<DonationSummary> current = resetHandler2;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationSummary>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref resetHandler2, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationSummary> previous;
			EventHandler<DonationSummary> current = resetHandler2;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationSummary>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref resetHandler2, remaining, previous);
			}
			while (current != previous);
		}
	}

	public event EventHandler<DonationGoal> Paused
	{
		add
		{
			EventHandler<DonationGoal> previous;
			EventHandler<DonationGoal> current = gameChangedHandler;
			do
			{
				previous = current;
				var combined = (EventHandler<DonationGoal>)CombineDelegates(previous, value);
				current = Interlocked.CompareExchange(ref gameChangedHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			EventHandler<DonationGoal> previous;
			EventHandler<DonationGoal> current = gameChangedHandler;
			do
			{
				previous = current;
				var remaining = (EventHandler<DonationGoal>)RemoveDelegate(previous, value);
				current = Interlocked.CompareExchange(ref gameChangedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}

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
				current = Interlocked.CompareExchange(ref rewardRedeemedHandler, remaining, previous);
			}
			while (current != previous);
		}
	}
}
