using TwitchSpeaker.Enums;

/// <summary>
/// One event template (AlertSettings.EventStrings); "type" is stored as a number.
/// </summary>
public class EventEntry : WeightedMessage
{
    public EventString Type { get; set; }

    public EventEntry(EventString type, float weight, string @string, bool enabled)
    {
        Type = type;
        Weight = weight;
        String = @string;
        Enabled = enabled;
    }
}
