/*
 * Ten public events each keep their subscribers in a private handler field and replace the default
 * add and remove accessors with a compare-and-swap retry loop built on
 * Interlocked.CompareExchange. Each accessor reads the field, computes a new handler value from
 * that snapshot and the incoming delegate through CombineDelegates or RemoveDelegate, and
 * publishes it only if the field still holds the snapshot. If another thread changed the field in
 * the meantime, the loop retries from the newer value, so concurrent subscribe and unsubscribe
 * calls never write over one another. No lock is taken, and the accessors touch no state other
 * than their own field.
 */
using System;
using System.Threading;

#nullable disable
public partial class ConnectionKeeper
{
  /// <summary>
  /// Subscribers are held in openedHandler, and its accessors are the pattern that every later
  /// event in this class copies field for field.
  /// </summary>
  public event EventHandler<OpenedArgs> Opened
  {
    // Adding runs CombineDelegates on the latest snapshot and repeats until the exchange lands on
    // an unchanged field.
    add
    {
      // Holds the value the current attempt was built from, and it is what CompareExchange must
      // find in the field for the write to happen.
      EventHandler<OpenedArgs> previous;
      // This is only a first read, and it may already be out of date when the loop uses it; the
      // exchange below catches that case.
      EventHandler<OpenedArgs> current = this.openedHandler;
      do
      {
        previous = current;
        // The new value is derived from the snapshot alone and not from the live field, so a
        // concurrent change is detected afterwards rather than blended in halfway.
        EventHandler<OpenedArgs> updated = (EventHandler<OpenedArgs>) CombineDelegates(previous, value);
        // CompareExchange writes updated only when openedHandler still references previous, and it
        // returns the value it found either way. Example: two threads both read null and add A and
        // B; the first writes its result, the second gets back the first one's value, which
        // differs from null, so it loops and combines B onto that value instead of discarding A.
        current = Interlocked.CompareExchange<EventHandler<OpenedArgs>>(ref this.openedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Removal follows the same retry loop as add, but the new value comes from RemoveDelegate
    // applied to the snapshot.
    remove
    {
      EventHandler<OpenedArgs> previous;
      EventHandler<OpenedArgs> current = this.openedHandler;
      do
      {
        previous = current;
        // If value is not among the snapshot's handlers, the result depends only on
        // RemoveDelegate, and the loop still publishes whatever it returns.
        EventHandler<OpenedArgs> updated = (EventHandler<OpenedArgs>) RemoveDelegate(previous, value);
        // The loop condition casts both sides to object, so it compares references; delegate
        // equality compares invocation lists, which could report a match for a different instance
        // and end the loop on a write that never happened.
        current = Interlocked.CompareExchange<EventHandler<OpenedArgs>>(ref this.openedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop as Opened, applied to communityGoalRefreshHandler.
  /// </summary>
  public event EventHandler<CommunityGoalRefresh> CommunityGoalRefreshed
  {
    // The subscribe path for community goal refreshes writes only communityGoalRefreshHandler, so
    // it never contends with the other events' loops.
    add
    {
      EventHandler<CommunityGoalRefresh> previous;
      EventHandler<CommunityGoalRefresh> current = this.communityGoalRefreshHandler;
      do
      {
        previous = current;
        EventHandler<CommunityGoalRefresh> updated = (EventHandler<CommunityGoalRefresh>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<CommunityGoalRefresh>>(ref this.communityGoalRefreshHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Unsubscribing retries against communityGoalRefreshHandler until the field still holds the
    // snapshot that the removal was computed from.
    remove
    {
      EventHandler<CommunityGoalRefresh> previous;
      EventHandler<CommunityGoalRefresh> current = this.communityGoalRefreshHandler;
      do
      {
        previous = current;
        EventHandler<CommunityGoalRefresh> updated = (EventHandler<CommunityGoalRefresh>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<CommunityGoalRefresh>>(ref this.communityGoalRefreshHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to rewardEventHandler.
  /// </summary>
  public event EventHandler<RewardEventRecord> RewardEventReceived
  {
    // Each retry here rebuilds the combined reward handler from the most recently observed value
    // of rewardEventHandler.
    add
    {
      EventHandler<RewardEventRecord> previous;
      EventHandler<RewardEventRecord> current = this.rewardEventHandler;
      do
      {
        previous = current;
        EventHandler<RewardEventRecord> updated = (EventHandler<RewardEventRecord>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<RewardEventRecord>>(ref this.rewardEventHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Removal from rewardEventHandler publishes RemoveDelegate's result only if no other thread
    // has replaced the field since it was read.
    remove
    {
      EventHandler<RewardEventRecord> previous;
      EventHandler<RewardEventRecord> current = this.rewardEventHandler;
      do
      {
        previous = current;
        EventHandler<RewardEventRecord> updated = (EventHandler<RewardEventRecord>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<RewardEventRecord>>(ref this.rewardEventHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// Bits subscribers live in bitsHandler and are added and removed with the same retry loop.
  /// </summary>
  public event EventHandler<BitsEventArgs> BitsReceived
  {
    // A lost race costs one more CombineDelegates call on the fresh value, never a dropped
    // subscriber.
    add
    {
      EventHandler<BitsEventArgs> previous;
      EventHandler<BitsEventArgs> current = this.bitsHandler;
      do
      {
        previous = current;
        EventHandler<BitsEventArgs> updated = (EventHandler<BitsEventArgs>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<BitsEventArgs>>(ref this.bitsHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Unsubscribing from bitsHandler retries under the same reference-identity check as the other
    // accessors.
    remove
    {
      EventHandler<BitsEventArgs> previous;
      EventHandler<BitsEventArgs> current = this.bitsHandler;
      do
      {
        previous = current;
        EventHandler<BitsEventArgs> updated = (EventHandler<BitsEventArgs>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<BitsEventArgs>>(ref this.bitsHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// Failure subscribers live in failedHandler and use the identical compare-and-swap accessors.
  /// </summary>
  public event EventHandler<FailedArgs> Failed
  {
    add
    {
      EventHandler<FailedArgs> previous;
      EventHandler<FailedArgs> current = this.failedHandler;
      do
      {
        previous = current;
        EventHandler<FailedArgs> updated = (EventHandler<FailedArgs>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<FailedArgs>>(ref this.failedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Concurrent removals from failedHandler each start over from the newest value, so both
    // removals take effect.
    remove
    {
      EventHandler<FailedArgs> previous;
      EventHandler<FailedArgs> current = this.failedHandler;
      do
      {
        previous = current;
        EventHandler<FailedArgs> updated = (EventHandler<FailedArgs>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<FailedArgs>>(ref this.failedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to userInfoHandler.
  /// </summary>
  public event EventHandler<UserInfoBase> UserInfoReceived
  {
    // Subscribing to user info retries on userInfoHandler until the exchange reports the field
    // unchanged.
    add
    {
      EventHandler<UserInfoBase> previous;
      EventHandler<UserInfoBase> current = this.userInfoHandler;
      do
      {
        previous = current;
        EventHandler<UserInfoBase> updated = (EventHandler<UserInfoBase>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<UserInfoBase>>(ref this.userInfoHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    remove
    {
      EventHandler<UserInfoBase> previous;
      EventHandler<UserInfoBase> current = this.userInfoHandler;
      do
      {
        previous = current;
        EventHandler<UserInfoBase> updated = (EventHandler<UserInfoBase>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<UserInfoBase>>(ref this.userInfoHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// The event is named Refreshed but carries PollEventVariantB arguments, and its handlers are
  /// stored in pollHandler.
  /// </summary>
  public event EventHandler<PollEventVariantB> Refreshed
  {
    add
    {
      EventHandler<PollEventVariantB> previous;
      EventHandler<PollEventVariantB> current = this.pollHandler;
      do
      {
        previous = current;
        EventHandler<PollEventVariantB> updated = (EventHandler<PollEventVariantB>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<PollEventVariantB>>(ref this.pollHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Removal from pollHandler is computed from the snapshot and discarded whenever the exchange
    // returns a different reference.
    remove
    {
      EventHandler<PollEventVariantB> previous;
      EventHandler<PollEventVariantB> current = this.pollHandler;
      do
      {
        previous = current;
        EventHandler<PollEventVariantB> updated = (EventHandler<PollEventVariantB>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<PollEventVariantB>>(ref this.pollHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// Connection subscribers live in connectedHandler, separate from the handlers kept by Opened and
  /// Failed.
  /// </summary>
  public event EventHandler<ConnectedArgs> Connected
  {
    add
    {
      EventHandler<ConnectedArgs> previous;
      EventHandler<ConnectedArgs> current = this.connectedHandler;
      do
      {
        previous = current;
        EventHandler<ConnectedArgs> updated = (EventHandler<ConnectedArgs>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<ConnectedArgs>>(ref this.connectedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // The remove loop for connectedHandler exits only after its own exchange has succeeded.
    remove
    {
      EventHandler<ConnectedArgs> previous;
      EventHandler<ConnectedArgs> current = this.connectedHandler;
      do
      {
        previous = current;
        EventHandler<ConnectedArgs> updated = (EventHandler<ConnectedArgs>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<ConnectedArgs>>(ref this.connectedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// Clip subscribers live in clipHandler and are updated through the same lock-free loop.
  /// </summary>
  public event EventHandler<ClipArgs> ClipCreated
  {
    add
    {
      EventHandler<ClipArgs> previous;
      EventHandler<ClipArgs> current = this.clipHandler;
      do
      {
        previous = current;
        EventHandler<ClipArgs> updated = (EventHandler<ClipArgs>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<ClipArgs>>(ref this.clipHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // Each failed exchange on clipHandler hands back the value now in the field, which becomes the
    // next snapshot.
    remove
    {
      EventHandler<ClipArgs> previous;
      EventHandler<ClipArgs> current = this.clipHandler;
      do
      {
        previous = current;
        EventHandler<ClipArgs> updated = (EventHandler<ClipArgs>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<ClipArgs>>(ref this.clipHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to pollEndedHandler.
  /// </summary>
  public event EventHandler<PollEndedEvent> PollEnded
  {
    // Adding a poll-ended handler combines it onto the latest pollEndedHandler value and retries
    // if that value moved.
    add
    {
      EventHandler<PollEndedEvent> previous;
      EventHandler<PollEndedEvent> current = this.pollEndedHandler;
      do
      {
        previous = current;
        EventHandler<PollEndedEvent> updated = (EventHandler<PollEndedEvent>) CombineDelegates(previous, value);
        current = Interlocked.CompareExchange<EventHandler<PollEndedEvent>>(ref this.pollEndedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
    // As in every remove accessor here, only the reference returned by CompareExchange decides
    // whether to try again.
    remove
    {
      EventHandler<PollEndedEvent> previous;
      EventHandler<PollEndedEvent> current = this.pollEndedHandler;
      do
      {
        previous = current;
        EventHandler<PollEndedEvent> updated = (EventHandler<PollEndedEvent>) RemoveDelegate(previous, value);
        current = Interlocked.CompareExchange<EventHandler<PollEndedEvent>>(ref this.pollEndedHandler, updated, previous);
      }
      while ((object) current != (object) previous);
    }
  }
}
