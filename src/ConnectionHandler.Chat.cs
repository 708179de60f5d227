using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;

/// <summary>
/// The chat client's events, as the constructor hooks them, handed to the bodies that speak them.
/// </summary>
public partial class ConnectionHandler
{
    private void OnChatConnected(object sender, EventArgs e)
    {
        isConnected = true;
        started?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A dropped chat is retried by the reconnect timer; a close asked for here is only reported,
    /// with no retry, and not at all when signing out.
    /// </summary>
    private void OnChatClosed(object sender, EventArgs e)
    {
        isConnected = false;
        if (!isQueueClosing)
            RestartReconnectTimer();
        else if (!stopRequested)
            valueChanged?.Invoke(this, new ElapsedArgs());
    }

    /// <summary>The main window's connect button closes the chat; closing tells whether the close was asked for.</summary>
    public Task DisconnectAsync(bool closing) => StopQueueAsync(closing);

    private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        await StartQueueAsync().ConfigureAwait(false);
    }

    private void OnAlertReceived(object sender, ChatMessageEventArgs message) => ProcessCommand(message);

    private void OnGiftReceived(object sender, ChatMessageEventArgs message) => ProcessCommand(message);

    private void OnMembersJoined(object sender, List<ChannelMember> members) => FlushQueue(members);

    private void OnMembersLeft(object sender, List<ChannelMember> members) => DrainQueue(members);

    private void OnChatMessageEvent(object sender, RaidNotice raid) => OnRaid(raid);

    private void OnChatEventSource(object sender, SubNotice sub) => OnSubscription(sub);

    private void OnHostEvent(object sender, ResubNotice resub) => OnResubscribe(resub);

    private void OnChatEvent(object sender, SubGiftNotice gift) => SpeakGiftSubscription(gift);

    private void OnCheerEvent(object sender, GiftBombNotice bomb) => OnGiftBomb(bomb);

    private static ChatMessage bew(ChatMessageEventArgs alert) => alert.GetChatMessage();
    private static int bex(ChatMessage message) => message.Bits;
    private static string bez(ChatMessage message) => message.Message;
    private static List<Emote> bfd(ChatMessage message) => message.Emotes;
    private static List<CheerEmote> bfe(ChatMessage message) => message.CheerEmotes;
    private static bool bfh(ChatMessage message) => message.IsAnonymousCheer();
    private static bool bgj(ChatMessage message) => message.IsAction;
    private static bool bgm(ChatMessage message) => message.IsHighlighted;
}

/// <summary>A subscription plan as it is spoken: Prime, or Tier 1 to 3 for 1000, 2000 and 3000.</summary>
public static class TextExtractor
{
    public static string Extract(string plan) => plan == "Prime" ? plan : "Tier " + plan.TrimEnd('0');

    public static string GetText(string plan) => Extract(plan);
}

/// <summary>Alert template values: each property is a %name% of the alert texts.</summary>
public class _9mj7f36p6snrRFKE5voRbTeelZq<TBits, TMessage>
{
    public TBits Bits { get; }
    public TMessage Message { get; }

    public _9mj7f36p6snrRFKE5voRbTeelZq(TBits bits, TMessage message)
    {
        Bits = bits;
        Message = message;
    }
}

public class _mJ81SsnXLboxS3ra4vFx0abG5nH<TUser, TBits, TMessage>
{
    public TUser User { get; }
    public TBits Bits { get; }
    public TMessage Message { get; }

    public _mJ81SsnXLboxS3ra4vFx0abG5nH(TUser user, TBits bits, TMessage message)
    {
        User = user;
        Bits = bits;
        Message = message;
    }
}

public class EventPayload<TUser, TViewers>
{
    public TUser User { get; }
    public TViewers Viewers { get; }

    public EventPayload(TUser user, TViewers viewers)
    {
        User = user;
        Viewers = viewers;
    }
}

public class GiftBombPayload<TUser, TCount, TTotal, TTier>
{
    public TUser User { get; }
    public TCount Count { get; }
    public TTotal Total { get; }
    public TTier Tier { get; }

    public GiftBombPayload(TUser user, TCount count, TTotal total, TTier tier)
    {
        User = user;
        Count = count;
        Total = total;
        Tier = tier;
    }
}

public class EventPayload2<TUser, TMonths, TStreak, TTier, TMessage>
{
    public TUser User { get; }
    public TMonths Months { get; }
    public TStreak Streak { get; }
    public TTier Tier { get; }
    public TMessage Message { get; }

    public EventPayload2(TUser user, TMonths months, TStreak streak, TTier tier, TMessage message)
    {
        User = user;
        Months = months;
        Streak = streak;
        Tier = tier;
        Message = message;
    }
}

public class FormatArguments<TUser, TTier, TPlan, TRecipient>
{
    public TUser User { get; }
    public TTier Tier { get; }
    public TPlan Plan { get; }
    public TRecipient Recipient { get; }

    public FormatArguments(TUser user, TTier tier, TPlan plan, TRecipient recipient)
    {
        User = user;
        Tier = tier;
        Plan = plan;
        Recipient = recipient;
    }
}

public class SpeechRequest<TUser, TTier, TMessage>
{
    public TUser User { get; }
    public TTier Tier { get; }
    public TMessage Message { get; }

    public SpeechRequest(TUser user, TTier tier, TMessage message)
    {
        User = user;
        Tier = tier;
        Message = message;
    }
}
