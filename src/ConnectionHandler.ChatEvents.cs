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
        isChatConnected = true;
        chatConnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A dropped chat is retried by the reconnect timer; a close asked for here is only reported,
    /// with no retry, and not at all when signing out.
    /// </summary>
    private void OnChatClosed(object sender, EventArgs e)
    {
        isChatConnected = false;
        if (!isChatClosing)
            RestartReconnectTimer();
        else if (!stopRequested)
            chatDisconnected?.Invoke(this, new ReconnectArgs());
    }

    /// <summary>The main window's connect button closes the chat; closing tells whether the close was asked for.</summary>
    public Task DisconnectAsync(bool closing) => DisconnectChatAsync(closing);

    private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        await ConnectChatAsync().ConfigureAwait(false);
    }

    private void OnChatMessage(object sender, ChatMessageEventArgs message) => HandleChatMessage(message);

    private void OnChatCheer(object sender, ChatMessageEventArgs message) => HandleChatMessage(message);

    private void OnMembersJoined(object sender, List<ChannelMember> members) => UpdateJoinedViewers(members);

    private void OnMembersLeft(object sender, List<ChannelMember> members) => UpdateLeftViewers(members);

    private void OnChatRaid(object sender, RaidNotice raid) => OnRaid(raid);

    private void OnChatSubscription(object sender, SubNotice sub) => OnSubscription(sub);

    private void OnChatResubscription(object sender, ResubNotice resub) => OnResubscribe(resub);

    private void OnChatGiftSubscription(object sender, SubGiftNotice gift) => SpeakGiftSubscription(gift);

    private void OnChatGiftBomb(object sender, GiftBombNotice bomb) => OnGiftBomb(bomb);

    private static ChatMessage GetContext(ChatMessageEventArgs alert) => alert.GetChatMessage();
    private static int GetBits(ChatMessage message) => message.Bits;
    private static string GetMessageText(ChatMessage message) => message.Message;
    private static List<Emote> GetEmotes(ChatMessage message) => message.Emotes;
    private static List<CheerEmote> GetCheerEmotes(ChatMessage message) => message.CheerEmotes;
    private static bool IsAnonymous(ChatMessage message) => message.IsAnonymousCheer();
    private static bool IsAction(ChatMessage message) => message.IsAction;
    private static bool IsHighlighted(ChatMessage message) => message.IsHighlighted;
}

/// <summary>A subscription plan as it is spoken: Prime, or Tier 1 to 3 for 1000, 2000 and 3000.</summary>
public static class SpokenPlan
{
    public static string Extract(string plan) => plan == "Prime" ? plan : "Tier " + plan.TrimEnd('0');

    public static string GetText(string plan) => Extract(plan);
}

/// <summary>Alert template values: each property is a %name% of the alert texts.</summary>
public class AnonymousCheerPayload<TBits, TMessage>
{
    public TBits Bits { get; }
    public TMessage Message { get; }

    public AnonymousCheerPayload(TBits bits, TMessage message)
    {
        Bits = bits;
        Message = message;
    }
}

public class CheerPayload<TUser, TBits, TMessage>
{
    public TUser User { get; }
    public TBits Bits { get; }
    public TMessage Message { get; }

    public CheerPayload(TUser user, TBits bits, TMessage message)
    {
        User = user;
        Bits = bits;
        Message = message;
    }
}

public class RaidPayload<TUser, TViewers>
{
    public TUser User { get; }
    public TViewers Viewers { get; }

    public RaidPayload(TUser user, TViewers viewers)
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

public class ResubPayload<TUser, TMonths, TStreak, TTier, TMessage>
{
    public TUser User { get; }
    public TMonths Months { get; }
    public TStreak Streak { get; }
    public TTier Tier { get; }
    public TMessage Message { get; }

    public ResubPayload(TUser user, TMonths months, TStreak streak, TTier tier, TMessage message)
    {
        User = user;
        Months = months;
        Streak = streak;
        Tier = tier;
        Message = message;
    }
}

public class GiftSubPayload<TUser, TTier, TPlan, TRecipient>
{
    public TUser User { get; }
    public TTier Tier { get; }
    public TPlan Plan { get; }
    public TRecipient Recipient { get; }

    public GiftSubPayload(TUser user, TTier tier, TPlan plan, TRecipient recipient)
    {
        User = user;
        Tier = tier;
        Plan = plan;
        Recipient = recipient;
    }
}

public class SubPayload<TUser, TTier, TMessage>
{
    public TUser User { get; }
    public TTier Tier { get; }
    public TMessage Message { get; }

    public SubPayload(TUser user, TTier tier, TMessage message)
    {
        User = user;
        Tier = tier;
        Message = message;
    }
}
