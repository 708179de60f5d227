/*
 * Turns a moderation payload into event arguments. The payload constructor copies the payload's
 * data fields onto properties, lower-cases the action, and fills TargetUserDisplay, Duration and
 * Reason from Args when the action equals one of the compared strings and Args has that branch's
 * expected count. The four variant subclasses add nothing and only forward to these constructors,
 * so all parsing happens here. A parameterless constructor leaves every member at its default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

public class ModerationEventVariantA : ModerationEventData
{
    public ModerationEventVariantA() { }

    public ModerationEventVariantA(ModerationPayload payload) : base(payload) { }
}

public class ModerationEventVariantB : ModerationEventData
{
    public ModerationEventVariantB() { }

    public ModerationEventVariantB(ModerationPayload payload) : base(payload) { }
}

public class ModerationEventVariantC : ModerationEventData
{
    public ModerationEventVariantC() { }

    public ModerationEventVariantC(ModerationPayload payload) : base(payload) { }
}

public class ModerationEventVariantD : ModerationEventData
{
    public ModerationEventVariantD() { }

    public ModerationEventVariantD(ModerationPayload payload) : base(payload) { }
}

public class ModerationEventData : EventArgs
{
    public ModerationEventData() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ModerationEventData(ModerationPayload payload)
    {
        ChannelID = payload.DataObject.ChannelId;
        TargetUserID = payload.DataObject.TargetUserId;
        TargetUserLogin = payload.DataObject.TargetUserLogin;
        CreatedAt = payload.DataObject.CreatedAt;
        CreatedByUserId = payload.DataObject.CreatedByUserId;
        CreatedBy = payload.DataObject.CreatedBy;
        ModerationAction = payload.DataObject.ModerationAction;
        Args = payload.DataObject.Args;
        Type = payload.DataObject.Type;

        // The action is lower-cased with the invariant culture so the comparisons ignore case; a
        // null ModerationAction throws NullReferenceException inside LowerInvariant.
        string? action = LowerInvariant(payload.DataObject.ModerationAction);
        List<string> args = payload.DataObject.Args;

        if (AreEqual(action, Module.r<string>(-1559498566)))
        {
            // Three arguments are read as display name, duration and reason, so ["bob", "600",
            // "spam"] gives Duration 600. With any other count the fields keep their defaults, 0
            // and null.
            if (args.Count == 3)
            {
                TargetUserDisplay = args[0];
                // Convert.ToInt64 throws FormatException for non-numeric text and
                // OverflowException for values outside the long range.
                Duration = ParseInt64(args[1]);
                Reason = args[2];
            }
        }
        else if (AreEqual(action, Module.r<string>(1366287089)))
        {
            if (args.Count == 2)
            {
                TargetUserDisplay = args[0];
                Reason = args[1];
            }
        }
        else if (AreEqual(action, Module.s<string>(929849166)) || AreEqual(action, Module.o<string>(-1038562508)))
        {
            if (args.Count == 1)
            {
                TargetUserDisplay = args[0];
            }
        }
    }

    internal static string LowerInvariant(string a)
    {
        return a.ToLowerInvariant();
    }

    internal static bool AreEqual(string a, string b)
    {
        return a == b;
    }

    internal static long ParseInt64(string a)
    {
        return Convert.ToInt64(a);
    }

    /// <summary>
    /// This is a field, not a property, but the JsonProperty attribute still makes Newtonsoft.Json
    /// serialize it under this name.
    /// </summary>
    [JsonProperty("target_user_display")]
    public string? TargetUserDisplay;

    [JsonProperty("channel_id")]
    public string? ChannelID { get; set; }

    [JsonProperty("target_user_id")]
    public string? TargetUserID { get; set; }

    [JsonProperty("target_user_login")]
    public string? TargetUserLogin { get; set; }

    [JsonProperty("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty("created_by_user_id")]
    public string? CreatedByUserId { get; set; }

    [JsonProperty("created_by")]
    public string? CreatedBy { get; set; }

    [JsonProperty("moderation_action")]
    public string? ModerationAction { get; set; }

    [JsonProperty("args")]
    public List<string>? Args { get; set; }

    [JsonProperty("type")]
    public string? Type { get; set; }

    /// <summary>
    /// Stays 0 unless the three-argument branch ran.
    /// </summary>
    [JsonProperty("duration")]
    public long Duration { get; set; }

    [JsonProperty("reason")]
    public string? Reason { get; set; }
}
