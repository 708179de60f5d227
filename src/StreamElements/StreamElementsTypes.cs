using System;
using System.Collections.Generic;

namespace StreamElements
{
    public class StreamElementsToken
    {
        public string JWTToken { get; set; }
        public string ChannelID { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public long ExpiresIn { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
    }

    public class StreamElementsOptions
    {
        public string JWTToken { get; set; }
        public string WSUrl { get; set; }
        public string ChannelID { get; set; }
        public string LocalWSUrl { get; set; }
        public string AuthMethod { get; set; }
        public string EventRaw { get; set; }
        public string EventName { get; set; }
        public string EventTestName { get; set; }
        public List<string> Channels { get; set; }
    }

    public class StreamElementsAuthException : Exception
    {
        public StreamElementsAuthException(string message) : base(message)
        {
        }
    }

    public class StreamElementsRefreshException : Exception
    {
        public StreamElementsRefreshException(string message) : base(message)
        {
        }
    }

    public class NewSocketError
    {
        public string Code { get; }
        public string Message { get; }
        public bool Fatal { get; }

        public NewSocketError(string code, string message, bool fatal)
        {
            Code = code;
            Message = message;
            Fatal = fatal;
        }
    }

    /// <summary>
    /// The "data" of a realtime event; Type tells a tip from the other activities.
    /// </summary>
    public class GenericEvent
    {
        public string Type { get; set; }
        public string User { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string Message { get; set; }
    }

    public class GenericTestEvent
    {
    }

    public class SessionUpdate
    {
    }

    public class Event : EventArgs
    {
        public GenericEvent Data { get; }
        public string Name { get; }

        public Event(GenericEvent data, string name)
        {
            Data = data;
            Name = name;
        }
    }

    public class EventTest : EventArgs
    {
        public GenericTestEvent Data { get; }
        public string Name { get; }

        public EventTest(GenericTestEvent data, string name)
        {
            Data = data;
            Name = name;
        }
    }

    public class SessionUpdatedEventArgs : EventArgs
    {
        public SessionUpdate Data { get; }

        public SessionUpdatedEventArgs(SessionUpdate data)
        {
            Data = data;
        }
    }
}
