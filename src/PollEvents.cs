/*
 * Poll event argument types that forward the payload to PollEventArgs; only PollEndedEvent adds
 * its own state.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

public class PollEventVariantA : PollEventArgs
{
    public PollEventVariantA() { }

    public PollEventVariantA(PollPayload payload) : base(payload) { }
}

public class PollEndedEvent : PollEventArgs
{
    public PollEndedEvent() { }

    public PollEndedEvent(PollPayload payload) : base(payload)
    {
        // A missing end time falls back to the local current time at construction.
        EndedAt = payload.DataObject.EndedAt ?? DateTime.Now;
        // OrderByDescending is a stable sort, so a tie goes to the choice listed first; empty
        // Choices makes First throw InvalidOperationException.
        WinningChoice = payload.DataObject.Choices.OrderByDescending(k => k.Votes).First();
    }

    [JsonProperty("endedAt")]
    public DateTime EndedAt { get; set; }

    [JsonProperty("winningChoice")]
    public PollChoice WinningChoice { get; set; }
}

public class PollEventVariantB : PollEventArgs
{
    public PollEventVariantB() { }

    public PollEventVariantB(PollPayload payload) : base(payload) { }
}
