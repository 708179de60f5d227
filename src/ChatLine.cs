using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Twitch.Common.Enums;

/// <summary>
/// One IRC line from Twitch chat: "@tags :nick!user@host COMMAND params :text". The payloads below
/// read their fields from its tags, named as Twitch names them.
/// </summary>
public class ChatLine
{
    private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
    public readonly string Raw;
    public readonly string Nick = "";
    public readonly string Command = "";
    /// <summary>The channel the line is about, without its '#'.</summary>
    public readonly string Channel = "";
    public readonly string Text = "";

    public ChatLine(string line)
    {
        Raw = line;
        if (line.StartsWith("@"))
        {
            int end = line.IndexOf(' ');
            foreach (string tag in line.Substring(1, end - 1).Split(';'))
            {
                int equals = tag.IndexOf('=');
                if (equals > 0)
                    tags[tag.Substring(0, equals)] = Unescape(tag.Substring(equals + 1));
            }
            line = line.Substring(end + 1);
        }
        if (line.StartsWith(":"))
        {
            int end = line.IndexOf(' ');
            Nick = line.Substring(1, end - 1).Split('!')[0];
            line = line.Substring(end + 1);
        }
        int colon = line.IndexOf(" :");
        if (colon >= 0)
        {
            Text = line.Substring(colon + 2);
            line = line.Substring(0, colon);
        }
        string[] words = line.Split(' ');
        Command = words[0];
        if (words.Length > 1 && words[1].StartsWith("#"))
            Channel = words[1].Substring(1);
    }

    public string Tag(string name)
    {
        return tags.TryGetValue(name, out string value) ? value : "";
    }

    public int Number(string name)
    {
        int.TryParse(Tag(name), out int value);
        return value;
    }

    /// <summary>The Twitch emotes in the text: "25:0-4,12-16/1902:6-10" gives three.</summary>
    public List<Emote> Emotes
    {
        get
        {
            return Tag("emotes").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(emote => emote.Substring(emote.IndexOf(':') + 1).Split(','))
                .Select(range => range.Split('-'))
                .Select(range => new Emote { Name = "Twitch", Start = int.Parse(range[0]), End = int.Parse(range[1]) })
                .ToList();
        }
    }

    /// <summary>Tag values escape ';', space, '\', CR and LF as \: \s \\ \r \n.</summary>
    private static string Unescape(string value)
    {
        var text = new StringBuilder();
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] != '\\' || i + 1 == value.Length)
            {
                text.Append(value[i]);
                continue;
            }
            char next = value[++i];
            text.Append(next == ':' ? ';' : next == 's' ? ' ' : next == 'r' ? '\r' : next == 'n' ? '\n' : next);
        }
        return text.ToString();
    }
}

/// <summary>An emote in a chat text: its source (Twitch, BetterTTV, 7TV, FFZ) and where it stands, End inclusive.</summary>
public class Emote
{
    public string Name;
    public int Start;
    public int End;
}

/// <summary>A cheer emote ("Cheer100") in a text with bits.</summary>
public class CheerEmote : Emote
{
}

/// <summary>A chat message as its handlers receive it.</summary>
public class ChatMessageEventArgs
{
    private readonly ChatMessage message;

    public ChatMessageEventArgs(ChatMessage message)
    {
        this.message = message;
    }

    public ChatMessage GetChatMessage()
    {
        return message;
    }
}

/// <summary>
/// A chat message: its sender, text, bits, emotes and kind. A /me message comes framed as
/// "\u0001ACTION text\u0001"; a reply starts with "@name ".
/// </summary>
public class ChatMessage : ChatLine
{
    public readonly string Message;
    public readonly bool IsAction;

    public ChatMessage(ChatLine line) : base(line.Raw)
    {
        Match action = Regex.Match(Text, "^\u0001ACTION (.*)\u0001$");
        IsAction = action.Success;
        Message = IsAction ? action.Groups[1].Value : Text;
    }

    /// <summary>The sender's login and the channel, as speech finds a viewer's messages (SpeechEngine.FindVoice).</summary>
    public string ShortName => Nick;
    public string Language => Channel;

    public int Bits => Number("bits");
    public bool IsHighlighted => Tag("msg-id") == "highlighted-message";

    /// <summary>The cheer emotes of a message with bits: a word of letters followed by a number.</summary>
    public List<CheerEmote> CheerEmotes
    {
        get
        {
            if (Bits == 0)
                return new List<CheerEmote>();
            return Regex.Matches(Message, @"(?<=^|\s)[A-Za-z]+\d+(?=\s|$)").Cast<Match>()
                .Select(word => new CheerEmote { Name = "Cheer", Start = word.Index, End = word.Index + word.Length - 1 })
                .ToList();
        }
    }

    /// <summary>Subscriber.</summary>
    public bool IsSubscriber() => Tag("subscriber") == "1";
    /// <summary>The viewer's user id.</summary>
    public string GetUserId() => Tag("user-id");
    /// <summary>A channel-point redemption's text: the redemption speaks it, not the chat.</summary>
    public bool IsRedemption() => Tag("custom-reward-id") != "";
    /// <summary>An anonymous cheer: no viewer to look up.</summary>
    public bool IsAnonymousCheer() => Nick == "ananonymouscheerer";
    /// <summary>The viewer's login.</summary>
    public string GetLogin() => Nick;
    /// <summary>The viewer's display name.</summary>
    public string GetDisplayName() => Tag("display-name");
    public ViewerRole GetRole() =>
        Tag("badges").Contains("broadcaster/") ? ViewerRole.Broadcaster
        : Tag("mod") == "1" ? ViewerRole.Moderator
        : Tag("badges").Contains("vip/") ? ViewerRole.Vip
        : ViewerRole.Viewer;
    /// <summary>A cheer.</summary>
    public bool IsCheer() => Bits > 0;
    public string GetMessage() => Message;
    /// <summary>A reply to another viewer's message.</summary>
    public bool IsReply() => Tag("reply-parent-display-name") != "";
    /// <summary>The name of the viewer replied to.</summary>
    public string GetReplyParentName() => Tag("reply-parent-display-name");
}

/// <summary>A viewer who joined or left the chat.</summary>
public class ChannelMember
{
    public readonly string Login;

    public ChannelMember(string login)
    {
        Login = login;
    }
}

/// <summary>A deleted message (CLEARMSG) or a viewer's cleared messages (CLEARCHAT): whose, in which channel.</summary>
public class ChatClear
{
    public string Username;
    public string StreamerUsername;
}

/// <summary>A new subscription (USERNOTICE sub).</summary>
public class SubNotice : ChatLine
{
    public SubNotice(ChatLine line) : base(line.Raw) { }
    public string UserId => Tag("user-id");
    public string UserLogin => Tag("login");
    public string UserName => Tag("display-name");
    /// <summary>The plan: Prime, 1000, 2000 or 3000.</summary>
    public string Plan => Tag("msg-param-sub-plan");
    public string Message => Text;
}

/// <summary>A resubscription (USERNOTICE resub).</summary>
public class ResubNotice : ChatLine
{
    public ResubNotice(ChatLine line) : base(line.Raw) { }
    public string GetLogin() => Tag("login");
    public string GetDisplayName() => Tag("display-name");
    public string GetUserId() => Tag("user-id");
    public string GetPlan() => Tag("msg-param-sub-plan");
    public string GetMessage() => Text;
    public List<Emote> GetEmotes() => Emotes;
    public int GetCumulativeMonths() => Number("msg-param-cumulative-months");
    public int GetStreakMonths() => Number("msg-param-streak-months");
}

/// <summary>A gifted subscription (USERNOTICE subgift); one of a gift bomb is suppressed.</summary>
public class SubGiftNotice : ChatLine
{
    private readonly bool suppressed;

    public SubGiftNotice(ChatLine line, bool suppressed) : base(line.Raw)
    {
        this.suppressed = suppressed;
    }

    public string GetRecipientLogin() => Tag("msg-param-recipient-user-name");
    public string GetRecipientDisplayName() => Tag("msg-param-recipient-display-name");
    public string GetRecipientId() => Tag("msg-param-recipient-id");
    public bool IsSuppressed() => suppressed;
    public string GetPlan() => Tag("msg-param-sub-plan");
    public bool IsAnonymous() => Tag("login") == "ananonymousgifter" || Tag("msg-id") == "anonsubgift";
    public string GetLogin() => Tag("login");
    public string GetDisplayName() => Tag("display-name");
    public string GetId() => Tag("user-id");
    public int GetGiftCount() => Number("msg-param-sender-count");
}

/// <summary>A gift bomb (USERNOTICE submysterygift): the count now and the gifter's total.</summary>
public class GiftBombNotice : ChatLine
{
    public GiftBombNotice(ChatLine line) : base(line.Raw) { }
    public bool IsAnonymous() => Tag("login") == "ananonymousgifter" || Tag("msg-id") == "anonsubmysterygift";
    public string GetUserId() => Tag("user-id");
    public string GetUserLogin() => Tag("login");
    public string GetUserName() => Tag("display-name");
    public string GetTier() => Tag("msg-param-sub-plan");
    public int GetCount() => Number("msg-param-mass-gift-count");
    public int GetTotal() => Number("msg-param-sender-count");
}

/// <summary>A raid (USERNOTICE raid): who, with how many viewers.</summary>
public class RaidNotice : ChatLine
{
    public RaidNotice(ChatLine line) : base(line.Raw) { }
    public string GetUserId() => Tag("user-id");
    public string GetUserLogin() => Tag("login");
    public string GetUserName() => Tag("display-name");
    public int GetViewerCount() => Number("msg-param-viewerCount");
}
