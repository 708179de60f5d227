/*
 * Exposes the handler's connection, sign-in and message events, each backed by a delegate field
 * that is updated with a lock-free compare-and-swap loop, so subscribers can be added or removed
 * from any thread without a lock. It also holds the signed-in flag and a reset that drops the
 * active session and deletes the stored bot token.
 */
using System;
using System.Threading;

public partial class ConnectionHandler
{
    public event EventHandler<string> MessagePosted
    {
        add { AddHandler(ref messagePosted, value); }
        remove { RemoveHandler(ref messagePosted, value); }
    }

    public event EventHandler<TwitchAccount> SignedIn
    {
        add { AddHandler(ref signedIn, value); }
        remove { RemoveHandler(ref signedIn, value); }
    }

    public event EventHandler ChatConnected
    {
        add { AddHandler(ref chatConnected, value); }
        remove { RemoveHandler(ref chatConnected, value); }
    }

    public event EventHandler ChatConnecting
    {
        add { AddHandler(ref chatConnecting, value); }
        remove { RemoveHandler(ref chatConnecting, value); }
    }

    public event EventHandler<ReconnectArgs> ChatDisconnected
    {
        add { AddHandler(ref chatDisconnected, value); }
        remove { RemoveHandler(ref chatDisconnected, value); }
    }

    public event EventHandler PubSubReconnected
    {
        add { AddHandler(ref pubSubReconnected, value); }
        remove { RemoveHandler(ref pubSubReconnected, value); }
    }

    public event EventHandler PubSubConnecting
    {
        add { AddHandler(ref pubSubConnecting, value); }
        remove { RemoveHandler(ref pubSubConnecting, value); }
    }

    public event EventHandler<ReconnectArgs> PubSubDisconnected
    {
        add { AddHandler(ref pubSubDisconnected, value); }
        remove { RemoveHandler(ref pubSubDisconnected, value); }
    }

    public event EventHandler ChannelConnected
    {
        add { AddHandler(ref channelConnected, value); }
        remove { RemoveHandler(ref channelConnected, value); }
    }

    public event EventHandler ChannelConnecting
    {
        add { AddHandler(ref channelConnecting, value); }
        remove { RemoveHandler(ref channelConnecting, value); }
    }

    public bool IsSignedIn
    {
        get { return isSignedIn; }
        private set { isSignedIn = value; }
    }

    /// <summary>
    /// Clears the in-memory session and deletes the persisted bot token; IsSignedIn is left
    /// unchanged here.
    /// </summary>
    public void Reset()
    {
        WriteLog("");
        activeSession = null;
        tokenStore.DeleteToken(KnownGuids.BotKey);
    }

    /// <summary>
    /// Retries until no other thread has changed the field between the read and the swap.
    /// CompareExchange returns the value it found, and if that differs from previous, another add
    /// or remove got there first. The combine is then redone on the new list instead of overwriting
    /// it and losing that handler.
    /// </summary>
    private static void AddHandler<T>(ref T field, T value) where T : Delegate
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T combined = (T)Delegate.Combine(previous, value);
            current = Interlocked.CompareExchange(ref field, combined, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Uses the same retry loop as AddHandler. Delegate.Remove drops only the last matching
    /// occurrence, and removing a handler that is not subscribed returns the list unchanged, so the
    /// swap still succeeds.
    /// </summary>
    private static void RemoveHandler<T>(ref T field, T value) where T : Delegate
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T reduced = (T)Delegate.Remove(previous, value);
            current = Interlocked.CompareExchange(ref field, reduced, previous);
        }
        while (!ReferenceEquals(current, previous));
    }
}
