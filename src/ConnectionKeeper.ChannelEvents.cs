/*
 * Keeps the subscriber lists of ten events, each in its own handler field, and updates those
 * fields without a lock. Every add and remove accessor reads its field once and builds a
 * replacement from that snapshot with CombineDelegates or RemoveDelegate. It then tries to store
 * the replacement with Interlocked.CompareExchange. If another thread changed the field in
 * between, nothing is stored and the newer value becomes the next snapshot, so the loop repeats
 * until one exchange lands. The accessors only change the fields; none of them raises an event.
 */
using System;
using System.Threading;

public partial class ConnectionKeeper {
    /// <summary>
    /// Subscribers are kept in messageDeletedHandler. The nine events below copy this accessor
    /// pattern, each over its own field, so a change to the pattern here has to be repeated in
    /// every one of them.
    /// </summary>
    public event EventHandler<MessageDeletedArgs> MessageDeleted {
        add {
            // One plain read seeds the loop. Later rounds take their snapshot from the value
            // CompareExchange returned, so the field is never read directly again inside the loop.
            EventHandler<MessageDeletedArgs> referenceEvent = this.messageDeletedHandler;
            while (true) {
                EventHandler<MessageDeletedArgs> comparison = referenceEvent;
                // The new list is built from the snapshot, not the live field, so it is only
                // correct while the field still holds that snapshot. The cast assumes
                // CombineDelegates returns this exact delegate type; any other type would throw
                // InvalidCastException.
                EventHandler<MessageDeletedArgs> updated = (EventHandler<MessageDeletedArgs>)CombineDelegates(comparison, value);

                // Stores updated only if the field still holds comparison, and either way returns
                // what the field held just before. Example: the field holds H, thread 1 builds HA
                // and thread 2 builds HB. Thread 1's exchange lands and the field becomes HA;
                // thread 2's exchange finds HA, stores nothing and returns HA.
                EventHandler<MessageDeletedArgs> prior = Interlocked.CompareExchange(ref this.messageDeletedHandler, updated, comparison);
                // A returned value equal to this round's snapshot means the new list was stored,
                // so the accessor is finished.
                if (prior == comparison) break;
                // Continuing the example, thread 2 retries from HA and builds HAB, so neither
                // subscription is lost. A contended field can take several rounds, but each failed
                // round means some other thread's update went in.
                referenceEvent = prior;
            }
        }
        // Removal has the same round structure as add, with RemoveDelegate deriving the new list
        // from the snapshot.
        remove {
            EventHandler<MessageDeletedArgs> referenceEvent = this.messageDeletedHandler;
            while (true) {
                EventHandler<MessageDeletedArgs> comparison = referenceEvent;
                // If another thread added or removed a handler after the snapshot was taken, this
                // result is thrown away by the failed exchange and rebuilt on the next round.
                EventHandler<MessageDeletedArgs> updated = (EventHandler<MessageDeletedArgs>)RemoveDelegate(comparison, value);

                EventHandler<MessageDeletedArgs> prior = Interlocked.CompareExchange(ref this.messageDeletedHandler, updated, comparison);
                if (prior == comparison) break;

                // The returned value already contains the other thread's change, so the next
                // RemoveDelegate call works from it rather than from stale data.
                referenceEvent = prior;
            }
        }
    }
    
    /// <summary>
    /// Same lock-free loop as MessageDeleted, over viewerCountHandler. Its add and remove are safe to
    /// call from any thread at the same time.
    /// </summary>
    public event EventHandler<ViewerCountEventArgs> ViewerCountReceived {
        add {
            // Snapshot of viewerCountHandler for the first round; the exchange below compares
            // against this same field.
            EventHandler<ViewerCountEventArgs> referenceEvent = this.viewerCountHandler;
            while (true) {
                EventHandler<ViewerCountEventArgs> comparison = referenceEvent;
                EventHandler<ViewerCountEventArgs> updated = (EventHandler<ViewerCountEventArgs>)CombineDelegates(comparison, value);

                EventHandler<ViewerCountEventArgs> prior = Interlocked.CompareExchange(ref this.viewerCountHandler, updated, comparison);
                // Success is judged only by the value the exchange hands back, never by a second
                // read of the field.
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<ViewerCountEventArgs> referenceEvent = this.viewerCountHandler;
            while (true) {
                EventHandler<ViewerCountEventArgs> comparison = referenceEvent;
                // value is passed to RemoveDelegate exactly as the caller gave it, including null.
                EventHandler<ViewerCountEventArgs> updated = (EventHandler<ViewerCountEventArgs>)RemoveDelegate(comparison, value);

                EventHandler<ViewerCountEventArgs> prior = Interlocked.CompareExchange(ref this.viewerCountHandler, updated, comparison);
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over changedHandler.
    /// </summary>
    public event EventHandler<ChangedEventArgs> Changed {
        add {
            EventHandler<ChangedEventArgs> referenceEvent = this.changedHandler;
            while (true) {
                EventHandler<ChangedEventArgs> comparison = referenceEvent;
                // value goes to CombineDelegates unchanged, so what a null subscriber does to the
                // list depends entirely on what that method returns.
                EventHandler<ChangedEventArgs> updated = (EventHandler<ChangedEventArgs>)CombineDelegates(comparison, value);

                EventHandler<ChangedEventArgs> prior = Interlocked.CompareExchange(ref this.changedHandler, updated, comparison);
                // Leaving the loop here is the only way out of add; there is no retry limit.
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<ChangedEventArgs> referenceEvent = this.changedHandler;
            while (true) {
                EventHandler<ChangedEventArgs> comparison = referenceEvent;
                // The cast back to EventHandler<ChangedEventArgs> relies on RemoveDelegate
                // returning that type or null.
                EventHandler<ChangedEventArgs> updated = (EventHandler<ChangedEventArgs>)RemoveDelegate(comparison, value);

                EventHandler<ChangedEventArgs> prior = Interlocked.CompareExchange(ref this.changedHandler, updated, comparison);
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over cheerHandler.
    /// </summary>
    public event EventHandler<CheerEventArgs> CheerReceived {
        add {
            EventHandler<CheerEventArgs> referenceEvent = this.cheerHandler;
            while (true) {
                EventHandler<CheerEventArgs> comparison = referenceEvent;
                EventHandler<CheerEventArgs> updated = (EventHandler<CheerEventArgs>)CombineDelegates(comparison, value);

                // Each round compares against the snapshot taken in that round, not the first
                // read, so a retry is always checked against the newest value this thread has
                // seen.
                EventHandler<CheerEventArgs> prior = Interlocked.CompareExchange(ref this.cheerHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<CheerEventArgs> referenceEvent = this.cheerHandler;
            while (true) {
                EventHandler<CheerEventArgs> comparison = referenceEvent;
                // Rebuilt from scratch on every round, because the previous round's result was
                // based on a snapshot that is no longer current.
                EventHandler<CheerEventArgs> updated = (EventHandler<CheerEventArgs>)RemoveDelegate(comparison, value);

                EventHandler<CheerEventArgs> prior = Interlocked.CompareExchange(ref this.cheerHandler, updated, comparison);
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over closedHandler.
    /// </summary>
    public event EventHandler<ClosedEventArgs> Closed {
        add {
            EventHandler<ClosedEventArgs> referenceEvent = this.closedHandler;
            while (true) {
                EventHandler<ClosedEventArgs> comparison = referenceEvent;
                // Subscriptions to Closed are built exactly like those of the other events;
                // nothing here orders them relative to other events' fields.
                EventHandler<ClosedEventArgs> updated = (EventHandler<ClosedEventArgs>)CombineDelegates(comparison, value);

                EventHandler<ClosedEventArgs> prior = Interlocked.CompareExchange(ref this.closedHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<ClosedEventArgs> referenceEvent = this.closedHandler;
            while (true) {
                EventHandler<ClosedEventArgs> comparison = referenceEvent;
                EventHandler<ClosedEventArgs> updated = (EventHandler<ClosedEventArgs>)RemoveDelegate(comparison, value);

                EventHandler<ClosedEventArgs> prior = Interlocked.CompareExchange(ref this.closedHandler, updated, comparison);
                // On failure, prior is whatever the other thread stored, which may be shorter or
                // longer than comparison.
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over moderatorEventHandler.
    /// </summary>
    public event EventHandler<ModeratorEventArgs> ModeratorEventReceived {
        add {
            EventHandler<ModeratorEventArgs> referenceEvent = this.moderatorEventHandler;
            while (true) {
                EventHandler<ModeratorEventArgs> comparison = referenceEvent;
                // The combined list is a new delegate object; the snapshot itself is not changed,
                // so a failed round leaves nothing to undo.
                EventHandler<ModeratorEventArgs> updated = (EventHandler<ModeratorEventArgs>)CombineDelegates(comparison, value);

                EventHandler<ModeratorEventArgs> prior = Interlocked.CompareExchange(ref this.moderatorEventHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<ModeratorEventArgs> referenceEvent = this.moderatorEventHandler;
            while (true) {
                EventHandler<ModeratorEventArgs> comparison = referenceEvent;
                EventHandler<ModeratorEventArgs> updated = (EventHandler<ModeratorEventArgs>)RemoveDelegate(comparison, value);

                EventHandler<ModeratorEventArgs> prior = Interlocked.CompareExchange(ref this.moderatorEventHandler, updated, comparison);
                // Removal ends here only after the exchange stores this round's list into
                // moderatorEventHandler.
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over rewardInfoHandler.
    /// </summary>
    public event EventHandler<RewardInfoEventArgs> RewardInfoReceived {
        add {
            EventHandler<RewardInfoEventArgs> referenceEvent = this.rewardInfoHandler;
            while (true) {
                EventHandler<RewardInfoEventArgs> comparison = referenceEvent;
                EventHandler<RewardInfoEventArgs> updated = (EventHandler<RewardInfoEventArgs>)CombineDelegates(comparison, value);

                // Only this field changes; the handler fields of the other events are untouched by
                // this accessor.
                EventHandler<RewardInfoEventArgs> prior = Interlocked.CompareExchange(ref this.rewardInfoHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<RewardInfoEventArgs> referenceEvent = this.rewardInfoHandler;
            while (true) {
                EventHandler<RewardInfoEventArgs> comparison = referenceEvent;
                // A handler that other threads remove concurrently is handled by the retry: the
                // next snapshot no longer holds it and RemoveDelegate works on that.
                EventHandler<RewardInfoEventArgs> updated = (EventHandler<RewardInfoEventArgs>)RemoveDelegate(comparison, value);

                EventHandler<RewardInfoEventArgs> prior = Interlocked.CompareExchange(ref this.rewardInfoHandler, updated, comparison);
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over heartbeatSentHandler.
    /// </summary>
    public event EventHandler<HeartbeatSentArgs> HeartbeatSent {
        add {
            EventHandler<HeartbeatSentArgs> referenceEvent = this.heartbeatSentHandler;
            while (true) {
                EventHandler<HeartbeatSentArgs> comparison = referenceEvent;
                EventHandler<HeartbeatSentArgs> updated = (EventHandler<HeartbeatSentArgs>)CombineDelegates(comparison, value);

                // Example: with the field at H and no other writer, the exchange returns H, which
                // equals comparison, so one round suffices.
                EventHandler<HeartbeatSentArgs> prior = Interlocked.CompareExchange(ref this.heartbeatSentHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<HeartbeatSentArgs> referenceEvent = this.heartbeatSentHandler;
            while (true) {
                EventHandler<HeartbeatSentArgs> comparison = referenceEvent;
                // Same derivation as add, so add and remove on this field can interleave freely;
                // each sees the other's result on retry.
                EventHandler<HeartbeatSentArgs> updated = (EventHandler<HeartbeatSentArgs>)RemoveDelegate(comparison, value);

                EventHandler<HeartbeatSentArgs> prior = Interlocked.CompareExchange(ref this.heartbeatSentHandler, updated, comparison);
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over rewardRedemptionHandler.
    /// </summary>
    public event EventHandler<RewardRedemptionEventArgs> RewardRedemptionReceived {
        add {
            EventHandler<RewardRedemptionEventArgs> referenceEvent = this.rewardRedemptionHandler;
            while (true) {
                EventHandler<RewardRedemptionEventArgs> comparison = referenceEvent;
                EventHandler<RewardRedemptionEventArgs> updated = (EventHandler<RewardRedemptionEventArgs>)CombineDelegates(comparison, value);

                // Stores into rewardRedemptionHandler only if no thread wrote it since this
                // round's snapshot.
                EventHandler<RewardRedemptionEventArgs> prior = Interlocked.CompareExchange(ref this.rewardRedemptionHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<RewardRedemptionEventArgs> referenceEvent = this.rewardRedemptionHandler;
            while (true) {
                EventHandler<RewardRedemptionEventArgs> comparison = referenceEvent;
                EventHandler<RewardRedemptionEventArgs> updated = (EventHandler<RewardRedemptionEventArgs>)RemoveDelegate(comparison, value);

                // The exchange and the read above both name rewardRedemptionHandler; that pairing
                // is what makes the snapshot comparison mean anything.
                EventHandler<RewardRedemptionEventArgs> prior = Interlocked.CompareExchange(ref this.rewardRedemptionHandler, updated, comparison);
                if (prior == comparison) break;

                referenceEvent = prior;
            }
        }
    }

    /// <summary>
    /// Same lock-free loop as MessageDeleted, over progressHandler. Every accessor must swap against the same
    /// field it read. Reading one field and exchanging another would let updates from other threads
    /// be lost.
    /// </summary>
    public event EventHandler<ProgressEventArgs> ProgressReceived {
        add {
            EventHandler<ProgressEventArgs> referenceEvent = this.progressHandler;
            while (true) {
                EventHandler<ProgressEventArgs> comparison = referenceEvent;
                EventHandler<ProgressEventArgs> updated = (EventHandler<ProgressEventArgs>)CombineDelegates(comparison, value);

                // Swaps progressHandler against the snapshot read from progressHandler, matching
                // the pairing the summary requires.
                EventHandler<ProgressEventArgs> prior = Interlocked.CompareExchange(ref this.progressHandler, updated, comparison);
                if (prior == comparison) break;
                referenceEvent = prior;
            }
        }
        remove {
            EventHandler<ProgressEventArgs> referenceEvent = this.progressHandler;
            while (true) {
                EventHandler<ProgressEventArgs> comparison = referenceEvent;
                EventHandler<ProgressEventArgs> updated = (EventHandler<ProgressEventArgs>)RemoveDelegate(comparison, value);

                // As in add, a mismatch here only moves the snapshot forward; nothing has been
                // written to the field.
                EventHandler<ProgressEventArgs> prior = Interlocked.CompareExchange(ref this.progressHandler, updated, comparison);
                if (prior == comparison) break;

                // The next round recomputes the removal from the value another thread just stored.
                referenceEvent = prior;
            }
        }
    }
}
