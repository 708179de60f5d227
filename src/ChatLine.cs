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
public class BannedWord : Emote
{
}

/// <summary>A chat message as its handlers receive it.</summary>
public class AlertSink
{
    private readonly ChatContext context;

    public AlertSink(ChatContext context)
    {
        this.context = context;
    }

    public ChatContext _KmDedscD2d2MTIqRMMaWDLOdgGS()
    {
        return context;
    }
}

/// <summary>
/// A chat message: its sender, text, bits, emotes and kind. A /me message comes framed as
/// "\u0001ACTION text\u0001"; a reply starts with "@name ".
/// </summary>
public class ChatContext : ChatLine
{
    public readonly string Message;
    public readonly bool IsAction;

    public ChatContext(ChatLine line) : base(line.Raw)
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
    public List<BannedWord> CheerEmotes
    {
        get
        {
            if (Bits == 0)
                return new List<BannedWord>();
            return Regex.Matches(Message, @"(?<=^|\s)[A-Za-z]+\d+(?=\s|$)").Cast<Match>()
                .Select(word => new BannedWord { Name = "Cheer", Start = word.Index, End = word.Index + word.Length - 1 })
                .ToList();
        }
    }

    /// <summary>Subscriber.</summary>
    public bool _LoeoDtXL6iyIT2BEIgM0a1hOlW7() => Tag("subscriber") == "1";
    /// <summary>The viewer's user id.</summary>
    public string _Qm3JcJqbaAlfNvwg2mgK0Ojy9WP() => Tag("user-id");
    /// <summary>A channel-point redemption's text: the redemption speaks it, not the chat.</summary>
    public bool _bQXUfkub1kc1QTJbTep89aazoOO() => Tag("custom-reward-id") != "";
    /// <summary>An anonymous cheer: no viewer to look up.</summary>
    public bool _suSLeid7dYuKUov3HFGxBQnKwjl() => Nick == "ananonymouscheerer";
    /// <summary>The viewer's login.</summary>
    public string _u0iHRACrvJ7RYkJCcfPK7tIqYMD() => Nick;
    /// <summary>The viewer's display name.</summary>
    public string _f1h7SLPHQjWJquYXcbhy2Pgbc8() => Tag("display-name");
    public ViewerRole _Uasd3D9FaePSAJ2JI4zFzVy1Zir() =>
        Tag("badges").Contains("broadcaster/") ? ViewerRole.Broadcaster
        : Tag("mod") == "1" ? ViewerRole.Moderator
        : Tag("badges").Contains("vip/") ? ViewerRole.Vip
        : ViewerRole.Viewer;
    /// <summary>A cheer.</summary>
    public bool _K4AINzkblGJzZ9oCT1MA5Z7LyXAA() => Bits > 0;
    public string _hD7BljPEX4hXcO3L7OVdnHRvfNq() => Message;
    /// <summary>A reply to another viewer's message.</summary>
    public bool _O5JDJ2pbJJ9C7cre9xZG439hzTO() => Tag("reply-parent-display-name") != "";
    /// <summary>The name of the viewer replied to.</summary>
    public string _jAmiNPIDzYLenoHfJzZRk1bcs3w() => Tag("reply-parent-display-name");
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
public class _J75Dww7L8mnm2koigCOJN2B7EAZ
{
    public string Username;
    public string StreamerUsername;
}

/// <summary>A new subscription (USERNOTICE sub).</summary>
public class ChatEventSource : ChatLine
{
    public ChatEventSource(ChatLine line) : base(line.Raw) { }
    public string UserId => Tag("user-id");
    public string UserLogin => Tag("login");
    public string UserName => Tag("display-name");
    /// <summary>The plan: Prime, 1000, 2000 or 3000.</summary>
    public string Log => Tag("msg-param-sub-plan");
    public string Message => Text;
}

/// <summary>A resubscription (USERNOTICE resub).</summary>
public class HostEvent : ChatLine
{
    public HostEvent(ChatLine line) : base(line.Raw) { }
    public string GetLogin() => Tag("login");
    public string GetDisplayName() => Tag("display-name");
    public string GetUserId() => Tag("user-id");
    public string GetChatLog() => Tag("msg-param-sub-plan");
    public string GetMessage() => Text;
    public List<Emote> GetEmotes() => Emotes;
    public int GetCumulativeMonths() => Number("msg-param-cumulative-months");
    public int GetStreakMonths() => Number("msg-param-streak-months");
}

/// <summary>A gifted subscription (USERNOTICE subgift); one of a gift bomb is suppressed.</summary>
public class ChatEvent : ChatLine
{
    private readonly bool suppressed;

    public ChatEvent(ChatLine line, bool suppressed) : base(line.Raw)
    {
        this.suppressed = suppressed;
    }

    public string GetRecipientLogin() => Tag("msg-param-recipient-user-name");
    public string GetRecipientDisplayName() => Tag("msg-param-recipient-display-name");
    public string GetRecipientId() => Tag("msg-param-recipient-id");
    public bool IsSuppressed() => suppressed;
    public string GetChatLog() => Tag("msg-param-sub-plan");
    public bool IsAnonymous() => Tag("login") == "ananonymousgifter" || Tag("msg-id") == "anonsubgift";
    public string GetLogin() => Tag("login");
    public string GetDisplayName() => Tag("display-name");
    public string GetId() => Tag("user-id");
    public int GetGiftCount() => Number("msg-param-sender-count");
}

/// <summary>A gift bomb (USERNOTICE submysterygift): the count now and the gifter's total.</summary>
public class CheerEvent : ChatLine
{
    public CheerEvent(ChatLine line) : base(line.Raw) { }
    public bool IsAnonymous() => Tag("login") == "ananonymousgifter" || Tag("msg-id") == "anonsubmysterygift";
    public string GetUserId() => Tag("user-id");
    public string GetUserLogin() => Tag("login");
    public string GetUserName() => Tag("display-name");
    public string GetTier() => Tag("msg-param-sub-plan");
    public int GetCount() => Number("msg-param-mass-gift-count");
    public int GetTotal() => Number("msg-param-sender-count");
}

/// <summary>A raid (USERNOTICE raid): who, with how many viewers.</summary>
public class MessageEvent : ChatLine
{
    public MessageEvent(ChatLine line) : base(line.Raw) { }
    public string GetUserId() => Tag("user-id");
    public string GetUserLogin() => Tag("login");
    public string GetUserName() => Tag("display-name");
    public int GetViewerCount() => Number("msg-param-viewerCount");
}
