namespace Twitch.Common.Enums
{
    /// <summary>
    /// A viewer's role in the channel. 0 is what ViewerCache reads as "no role given"; HandleCommand
    /// lets only roles numbered 3 and up run subcommands.
    /// </summary>
    public enum ViewerRole
    {
        Viewer = 0,
        Vip = 1,
        Moderator = 3,
        Broadcaster = 4
    }
}
