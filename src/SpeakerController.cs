using System;
using System.Threading;

public partial class ConnectionHandler
{
    /// <summary>
    /// Custom accessors route every event through the thread-safe AddHandler/RemoveHandler instead
    /// of the default field-like event.
    /// </summary>
    public event EventHandler<string> MessagePosted
    {
        add { AddHandler(ref messagePosted, value); }
        remove { RemoveHandler(ref messagePosted, value); }
    }

    public event EventHandler<TwitchAccount> ItemAdded
    {
        add { AddHandler(ref itemAdded, value); }
        remove { RemoveHandler(ref itemAdded, value); }
    }

    public event EventHandler Started
    {
        add { AddHandler(ref started, value); }
        remove { RemoveHandler(ref started, value); }
    }

    public event EventHandler Stopped
    {
        add { AddHandler(ref stopped, value); }
        remove { RemoveHandler(ref stopped, value); }
    }

    public event EventHandler<ElapsedArgs> ValueChanged
    {
        add { AddHandler(ref valueChanged, value); }
        remove { RemoveHandler(ref valueChanged, value); }
    }

    public event EventHandler Flushed
    {
        add { AddHandler(ref flushed, value); }
        remove { RemoveHandler(ref flushed, value); }
    }

    public event EventHandler Refreshed
    {
        add { AddHandler(ref refreshed, value); }
        remove { RemoveHandler(ref refreshed, value); }
    }

    public event EventHandler<ElapsedArgs> Loaded
    {
        add { AddHandler(ref loaded, value); }
        remove { RemoveHandler(ref loaded, value); }
    }

    public event EventHandler Closing
    {
        add { AddHandler(ref closing, value); }
        remove { RemoveHandler(ref closing, value); }
    }

    public event EventHandler Saved
    {
        add { AddHandler(ref saved, value); }
        remove { RemoveHandler(ref saved, value); }
    }

    public bool IsBusy
    {
        get { return isBusy; }
        private set { isBusy = value; }
    }

    /// <summary>
    /// Clears the session before deleting the stored token, so a new session must be established
    /// afterwards.
    /// </summary>
    public void Reset()
    {
        WriteLog("");
        activeSession = null;
        dispatcher.DeleteToken(KnownGuids.BotKey);
    }

    /// <summary>
    /// Lock-free add: retries until no other thread replaced the delegate between the read and the
    /// swap, so concurrent subscribers are never lost. Combining with a null field yields just the
    /// new handler.
    /// </summary>
    private static void AddHandler<T>(ref T field, T value) where T : Delegate
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T combined = (T)Delegate.Combine(previous, value);
            // CompareExchange returns the value it found; the swap only happened if that equals
            // previous.
            current = Interlocked.CompareExchange(ref field, combined, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Same retry loop as AddHandler. Removing a handler that is not subscribed leaves the list
    /// unchanged; removing the last one sets the field to null.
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
