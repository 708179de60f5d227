using System;

/// <summary>
/// A timeout entry from the Twitch API: Timestamp is when it ends.
/// </summary>
public class BanEntry
{
    public DateTime Timestamp { get; set; }

    public bool HasExpired() => Timestamp <= DateTime.Now;
}
