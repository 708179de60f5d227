using Twitch.Common.Enums;

/// <summary>
/// A user record from the Twitch API (chatter, moderator, VIP, subscriber) that the viewer cache
/// turns into a ViewerInfo2.
/// </summary>
public class ConfigSource
{
    public string UserId { get; set; }
    public string Login { get; set; }
    public string DisplayName { get; set; }
    public ViewerRole Role { get; set; }
    public bool IsSubscribed { get; set; }

    public string UserLogin() => Login;

    public string GetName() => DisplayName;
}
