using System;
using System.Collections.Generic;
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

    /// <summary>A dropped chat is retried by the reconnect timer; a close asked for here is not.</summary>
    private void OnChatClosed(object sender, EventArgs e)
    {
        isConnected = false;
        if (!isQueueClosing)
            RestartReconnectTimer();
    }

    private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        await StartQueueAsync().ConfigureAwait(false);
    }

    private void OnAlertReceived(object sender, AlertSink message) => ProcessCommand(message);

    private void OnGiftReceived(object sender, AlertSink message) => ProcessCommand(message);

    private void OnMembersJoined(object sender, List<ChannelMember> members) => FlushQueue(members);

    private void OnMembersLeft(object sender, List<ChannelMember> members) => DrainQueue(members);

    private void OnChatMessageEvent(object sender, MessageEvent raid) => OnRaid(raid);

    private void OnChatEventSource(object sender, ChatEventSource sub) => OnSubscription(sub);

    private void OnHostEvent(object sender, HostEvent resub) => OnResubscribe(resub);

    private void OnChatEvent(object sender, ChatEvent gift) => SpeakGiftSubscription(gift);

    private void OnCheerEvent(object sender, CheerEvent bomb) => OnGiftBomb(bomb);
}
