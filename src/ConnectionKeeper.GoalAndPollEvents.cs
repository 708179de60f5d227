using System;
using System.Threading;

#nullable disable
public partial class ConnectionKeeper
{
  /// <summary>
  /// Both accessors are written by hand so that subscribing and unsubscribing need no lock. Every
  /// event below repeats this pattern against its own backing field.
  /// </summary>
  public event EventHandler<OpenedArgs> Opened
  {
    add
    {
      EventHandler<OpenedArgs> eventHandler1;
      // This read needs no lock or volatile. If it is stale, the first CompareExchange fails and
      // returns the current value, and the next pass uses that value.
      EventHandler<OpenedArgs> eventHandler2 = this.openedHandler;
      // The loop retries until no other thread has changed the field between the read and the
      // swap. A plain assignment here would let two concurrent subscribers overwrite each other,
      // and one handler would be silently lost.
      do
      {
        eventHandler1 = eventHandler2;
        // Delegate instances are immutable, so building the new value from the snapshot leaves
        // unchanged any copy a raiser already holds.
        EventHandler<OpenedArgs> eventHandler3 = (EventHandler<OpenedArgs>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        // CompareExchange stores the new delegate only if the field still holds the snapshot read
        // above, and it returns whatever the field held. The loop test then compares that result
        // with the snapshot through object casts. This makes it a reference check, matching what
        // CompareExchange compares. The delegate == operator compares invocation lists instead, so
        // an equal but distinct instance would end the loop even though the swap never happened.
        eventHandler2 = Interlocked.CompareExchange<EventHandler<OpenedArgs>>(ref this.openedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<OpenedArgs> eventHandler1;
      EventHandler<OpenedArgs> eventHandler2 = this.openedHandler;
      // This is the same retry as in add. Without it, a remove racing another subscribe or
      // unsubscribe could write back a list that undoes the other thread's change.
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<OpenedArgs> eventHandler3 = (EventHandler<OpenedArgs>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        // The loop ends only when the field held exactly the snapshot that the removal was
        // computed from.
        eventHandler2 = Interlocked.CompareExchange<EventHandler<OpenedArgs>>(ref this.openedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop as Opened, applied to communityGoalRefreshHandler.
  /// </summary>
  public event EventHandler<CommunityGoalRefresh> CommunityGoalRefreshed
  {
    add
    {
      EventHandler<CommunityGoalRefresh> eventHandler1;
      EventHandler<CommunityGoalRefresh> eventHandler2 = this.communityGoalRefreshHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<CommunityGoalRefresh> eventHandler3 = (EventHandler<CommunityGoalRefresh>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<CommunityGoalRefresh>>(ref this.communityGoalRefreshHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<CommunityGoalRefresh> eventHandler1;
      EventHandler<CommunityGoalRefresh> eventHandler2 = this.communityGoalRefreshHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<CommunityGoalRefresh> eventHandler3 = (EventHandler<CommunityGoalRefresh>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<CommunityGoalRefresh>>(ref this.communityGoalRefreshHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to rewardEventHandler.
  /// </summary>
  public event EventHandler<RewardEventRecord> RewardEventReceived
  {
    add
    {
      EventHandler<RewardEventRecord> eventHandler1;
      EventHandler<RewardEventRecord> eventHandler2 = this.rewardEventHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<RewardEventRecord> eventHandler3 = (EventHandler<RewardEventRecord>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<RewardEventRecord>>(ref this.rewardEventHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<RewardEventRecord> eventHandler1;
      EventHandler<RewardEventRecord> eventHandler2 = this.rewardEventHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<RewardEventRecord> eventHandler3 = (EventHandler<RewardEventRecord>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<RewardEventRecord>>(ref this.rewardEventHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to bitsHandler.
  /// </summary>
  public event EventHandler<BitsEventArgs> BitsReceived
  {
    add
    {
      EventHandler<BitsEventArgs> eventHandler1;
      EventHandler<BitsEventArgs> eventHandler2 = this.bitsHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<BitsEventArgs> eventHandler3 = (EventHandler<BitsEventArgs>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<BitsEventArgs>>(ref this.bitsHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<BitsEventArgs> eventHandler1;
      EventHandler<BitsEventArgs> eventHandler2 = this.bitsHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<BitsEventArgs> eventHandler3 = (EventHandler<BitsEventArgs>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<BitsEventArgs>>(ref this.bitsHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to failedHandler.
  /// </summary>
  public event EventHandler<FailedArgs> Failed
  {
    add
    {
      EventHandler<FailedArgs> eventHandler1;
      EventHandler<FailedArgs> eventHandler2 = this.failedHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<FailedArgs> eventHandler3 = (EventHandler<FailedArgs>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<FailedArgs>>(ref this.failedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<FailedArgs> eventHandler1;
      EventHandler<FailedArgs> eventHandler2 = this.failedHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<FailedArgs> eventHandler3 = (EventHandler<FailedArgs>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<FailedArgs>>(ref this.failedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to userInfoHandler.
  /// </summary>
  public event EventHandler<UserInfoBase> UserInfoReceived
  {
    add
    {
      EventHandler<UserInfoBase> eventHandler1;
      EventHandler<UserInfoBase> eventHandler2 = this.userInfoHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<UserInfoBase> eventHandler3 = (EventHandler<UserInfoBase>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<UserInfoBase>>(ref this.userInfoHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<UserInfoBase> eventHandler1;
      EventHandler<UserInfoBase> eventHandler2 = this.userInfoHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<UserInfoBase> eventHandler3 = (EventHandler<UserInfoBase>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<UserInfoBase>>(ref this.userInfoHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to pollHandler.
  /// </summary>
  public event EventHandler<PollEventVariantB> Refreshed
  {
    add
    {
      EventHandler<PollEventVariantB> eventHandler1;
      EventHandler<PollEventVariantB> eventHandler2 = this.pollHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<PollEventVariantB> eventHandler3 = (EventHandler<PollEventVariantB>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<PollEventVariantB>>(ref this.pollHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<PollEventVariantB> eventHandler1;
      EventHandler<PollEventVariantB> eventHandler2 = this.pollHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<PollEventVariantB> eventHandler3 = (EventHandler<PollEventVariantB>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<PollEventVariantB>>(ref this.pollHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to connectedHandler.
  /// </summary>
  public event EventHandler<ConnectedArgs> Connected
  {
    add
    {
      EventHandler<ConnectedArgs> eventHandler1;
      EventHandler<ConnectedArgs> eventHandler2 = this.connectedHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<ConnectedArgs> eventHandler3 = (EventHandler<ConnectedArgs>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<ConnectedArgs>>(ref this.connectedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<ConnectedArgs> eventHandler1;
      EventHandler<ConnectedArgs> eventHandler2 = this.connectedHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<ConnectedArgs> eventHandler3 = (EventHandler<ConnectedArgs>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<ConnectedArgs>>(ref this.connectedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to clipHandler.
  /// </summary>
  public event EventHandler<ClipArgs> ClipCreated
  {
    add
    {
      EventHandler<ClipArgs> eventHandler1;
      EventHandler<ClipArgs> eventHandler2 = this.clipHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<ClipArgs> eventHandler3 = (EventHandler<ClipArgs>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<ClipArgs>>(ref this.clipHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<ClipArgs> eventHandler1;
      EventHandler<ClipArgs> eventHandler2 = this.clipHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<ClipArgs> eventHandler3 = (EventHandler<ClipArgs>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<ClipArgs>>(ref this.clipHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }

  /// <summary>
  /// This uses the same lock-free compare-and-swap loop, applied to pollEndedHandler.
  /// </summary>
  public event EventHandler<PollEndedEvent> PollEnded
  {
    add
    {
      EventHandler<PollEndedEvent> eventHandler1;
      EventHandler<PollEndedEvent> eventHandler2 = this.pollEndedHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<PollEndedEvent> eventHandler3 = (EventHandler<PollEndedEvent>) CombineDelegates((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<PollEndedEvent>>(ref this.pollEndedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
    remove
    {
      EventHandler<PollEndedEvent> eventHandler1;
      EventHandler<PollEndedEvent> eventHandler2 = this.pollEndedHandler;
      do
      {
        eventHandler1 = eventHandler2;
        EventHandler<PollEndedEvent> eventHandler3 = (EventHandler<PollEndedEvent>) RemoveDelegate((Delegate) eventHandler1, (Delegate) value);
        eventHandler2 = Interlocked.CompareExchange<EventHandler<PollEndedEvent>>(ref this.pollEndedHandler, eventHandler3, eventHandler1);
      }
      while ((object) eventHandler2 != (object) eventHandler1);
    }
  }
}
