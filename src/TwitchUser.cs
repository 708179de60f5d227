using Newtonsoft.Json.Linq;
using Twitch.Common.Enums;

/// <summary>
/// A Twitch user as the API lists it: from users (id, login, display_name) or from chatters,
/// moderators and VIPs (user_id, user_login, user_name).
/// </summary>
public class TwitchUser
{
    public string UserId { get; set; }
    public string Login { get; set; }
    public string DisplayName { get; set; }
    public ViewerRole Role { get; set; }
    public bool IsSubscribed { get; set; }

    /// <summary>Known to Twitch: it has a user id.</summary>
    public bool IsTracked => !string.IsNullOrEmpty(UserId);

    public TwitchUser()
    {
    }

    internal TwitchUser(JToken user)
    {
        UserId = (string)(user["id"] ?? user["user_id"]);
        Login = (string)(user["login"] ?? user["user_login"]);
        DisplayName = (string)(user["display_name"] ?? user["user_name"]);
    }

    public string UserLogin() => Login;

    public string GetName() => DisplayName;
}

/// <summary>
/// The signed-in account, with its picture and whether it is an affiliate or a partner.
/// </summary>
public class TwitchAccount : TwitchUser
{
    public string ProfileImageUrl { get; set; }
    public string BroadcasterType { get; set; }

    internal TwitchAccount(JToken user) : base(user)
    {
        ProfileImageUrl = (string)user["profile_image_url"];
        BroadcasterType = (string)user["broadcaster_type"];
    }

    public string GetProfileImageUrl() => ProfileImageUrl;

    public string GetDisplayName() => DisplayName;

    public bool IsAffiliate() => BroadcasterType == "affiliate";

    public bool IsPartner() => BroadcasterType == "partner";
}
