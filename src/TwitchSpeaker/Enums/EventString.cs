namespace TwitchSpeaker.Enums
{
    /// <summary>
    /// Event template types, stored as numbers in the settings file. The settings migration to
    /// version 6 drops type 7, the host event that MainForm still names.
    /// </summary>
    public enum EventString
    {
        Follow,
        Sub,
        SubWithMessage,
        Resub,
        ResubWithMessage,
        GiftSub,
        GiftSubAnon,
        Host,
        Raid,
        Cheer,
        CheerAnon,
        Donation,
        ChannelPoints,
        GiftBomb,
        GiftBombWithTotal,
        HypeTrainStarted,
        HypeTrainLevelUp,
        HypeTrainEnded,
        GoalContribution,
        GoalFinished,
        Merchandise,
        StreamElementsTip
    }
}
