using System;

/// <summary>
/// One item of the "message" list of a Streamlabs alert; Type tells a donation from a merch purchase.
/// </summary>
public class SocketEvent
{
    public string Type { get; set; }
    public string User { get; set; }
    public string Message { get; set; }
    public string Id { get; set; }
    public decimal Amount { get; set; }
    public string Currency { get; set; }
    public string Item { get; set; }
}

public class BinaryEvent
{
}

public class SocketAck
{
}

public class SocketEventArgs : EventArgs
{
    public SocketEvent Event { get; }

    public SocketEventArgs(SocketEvent socketEvent)
    {
        Event = socketEvent;
    }
}

public class BinaryEventArgs : EventArgs
{
    public BinaryEvent Event { get; }

    public BinaryEventArgs(BinaryEvent binaryEvent)
    {
        Event = binaryEvent;
    }
}

public class AckEventArgs : EventArgs
{
    public SocketAck Ack { get; }

    public AckEventArgs(SocketAck ack)
    {
        Ack = ack;
    }
}

public class StreamlabsDonationEventArgs : EventArgs
{
    public string User { get; set; }
    public string Message { get; set; }
    public string Id { get; set; }
    public decimal Amount { get; set; }
    public string Currency { get; set; }
}

public class MerchandiseEventArgs : EventArgs
{
    public string User { get; set; }
    public string Message { get; set; }
    public string Item { get; set; }
}
