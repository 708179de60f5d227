using System;
using Newtonsoft.Json;
using Serilog;

public class VoiceSettings : IEquatable<VoiceSettings>
{
    /// <summary>
    /// Rate is not set, so the shared default has a Rate of 0, a Pitch of 1 and a Volume of 1.
    /// </summary>
    private static readonly VoiceSettings DefaultSettings = new VoiceSettings()
    {
        Name = "_DEFAULT",
        Pitch = 1d,
        Volume = 1f,
    };

    /// <summary>
    /// Every read returns the same instance, and its setters are public, so changing a property
    /// here changes it for all callers.
    /// </summary>
    public static VoiceSettings Default => DefaultSettings;

    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("rate")]
    public double Rate { get; set; }
    [JsonProperty("volume")]
    public float Volume { get; set; }
    [JsonProperty("pitch")]
    public double Pitch { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as VoiceSettings);
    }

    /// <summary>
    /// A subclass instance is never equal to a base instance because the types must match exactly.
    /// Name ignores case, so "Voice" and "VOICE" with the same numbers are equal, while Rate,
    /// Volume and Pitch must match exactly.
    /// </summary>
    public bool Equals(VoiceSettings other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (GetType() != other.GetType())
        {
            return false;
        }

        return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
               Rate == other.Rate &&
               Volume == other.Volume &&
               Pitch == other.Pitch;
    }

    public override int GetHashCode()
    {
        // Name ignores case here too, so settings that are equal share a hash code.
        return $"{Name?.ToUpperInvariant()}-{Rate}-{Pitch}-{Volume}".GetHashCode();
    }

    public override string ToString()
    {
        // The fields appear in the order Name, Rate, Pitch, Volume, so Default prints as
        // "_DEFAULT-0-1-1".
        return $"{Name}-{Rate}-{Pitch}-{Volume}";
    }

    public static bool operator ==(VoiceSettings left, VoiceSettings right)
    {
        // Two nulls are equal, and a null never equals a non-null.
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(VoiceSettings left, VoiceSettings right)
    {
        return !(left == right);
    }
}

public class EventRecord
{
    private DateTime Timestamp { get; set; }
    private string MarkerValue { get; set; }
    private string DecoratorValue { get; set; }

    /// <summary>
    /// Time is cut to the hour, so records with the same marker and decorator made in the same hour
    /// have the same Description. A null marker makes this throw.
    /// </summary>
    public string Description => $"{Timestamp:yyyy-MM-dd-HH}-{MarkerValue.ToUpperInvariant()}-{DecoratorValue}";
    public EventDetails Details { get; set; }

    public EventRecord(string marker, string decorator, EventDetails details)
    {
        // Local time is taken once, when the record is built.
        Timestamp = DateTime.Now;
        MarkerValue = marker;
        DecoratorValue = decorator;
        Details = details;
    }
}
