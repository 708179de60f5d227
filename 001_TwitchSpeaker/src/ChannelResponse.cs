using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A custom channel-point reward as the API lists it.
/// </summary>
public class ChannelResponse
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int Cost { get; set; }
    public bool UserInput { get; set; }

    internal ChannelResponse(JToken reward)
    {
        Id = (string)reward["id"];
        Name = (string)reward["title"];
        Cost = (int)reward["cost"];
        UserInput = (bool)reward["is_user_input_required"];
    }
}

/// <summary>
/// A banned or timed-out user: when the timeout ends (Timestamp); a ban never ends.
/// </summary>
public class CachedValue
{
    public DateTime Timestamp { get; set; }

    public bool IsPermanent => Timestamp == default(DateTime);

    internal CachedValue(JToken banned)
    {
        // A ban's expires_at is empty, a timeout's a date.
        JToken expires = banned["expires_at"];
        Timestamp = expires.Type == JTokenType.Date ? (DateTime)expires : default(DateTime);
    }
}
