using Newtonsoft.Json;
using System;
using System.Linq;

public class PollEventVariantA : PollEventArgs
{
    public PollEventVariantA() { }

    public PollEventVariantA(PollPayload b) : base(b) { }
}

public class PollEndedEvent : PollEventArgs
{
    public PollEndedEvent() { }

    public PollEndedEvent(PollPayload b) : base(b)
    {
        // A missing end time falls back to the local time at construction.
        EndedAt = b.DataObject.EndedAt ?? DateTime.Now;
        // The choice with the most votes wins. OrderByDescending is stable, so a tie goes to the
        // earliest choice. An empty choice list makes First throw.
        WinningChoice = b.DataObject.Choices.OrderByDescending(k => k.Votes).First();
    }

    [JsonProperty("endedAt")]
    public DateTime EndedAt { get; set; }

    [JsonProperty("winningChoice")]
    public PollChoice WinningChoice { get; set; }
}

public class PollEventVariantB : PollEventArgs
{
    public PollEventVariantB() { }

    public PollEventVariantB(PollPayload b) : base(b) { }
}
