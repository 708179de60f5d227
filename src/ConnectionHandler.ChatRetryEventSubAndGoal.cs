/*
 * Handles three connection events, sharing the settings, timer and channel fields. The first
 * reports a chat disconnect and, unless disposed or already reconnected, restarts the reconnect
 * timer. The second registers the broadcaster's EventSub subscriptions and only then starts
 * keepalive watching. The third turns a community goal contribution into a chat message and, if
 * speech is enabled, a spoken alert.
 */
using System;
using System.Collections.Generic;
using TwitchSpeaker.Enums;
using Twitch.Common.Enums;

public partial class ConnectionHandler
{
  /// <summary>
  /// Reports the reconnect interval and re-arms the reconnect timer while the connection is down
  /// </summary>
  private async void RestartReconnectTimer()
  {
    // The event is raised before the disposed and connected check, so listeners are told even when
    // no retry follows. RetrySeconds truncates, so a 2500 ms interval reports 2.
    chatDisconnected?.Invoke(this, new ReconnectArgs
    {
      WillRetry = !isChatConnected,
      RetrySeconds = (int)TimeSpan.FromMilliseconds(chatReconnectTimer.Interval).TotalSeconds
    });

    Serilog.Log.Information(Module.p<string>(-1213700953));

    if (disposed || isChatConnected)
    {
      return;
    }

    if (chatReconnectTimer.Enabled)
    {
      // A running timer is detached and stopped first, so the re-add below does not hook the
      // handler twice and Start begins a fresh interval.
      chatReconnectTimer.Elapsed -= OnReconnectTimerElapsed;
      chatReconnectTimer.Stop();
    }

    chatReconnectTimer.Elapsed += OnReconnectTimerElapsed;
    chatReconnectTimer.Start();
  }

  /// <summary>
  /// Subscribes the channel's EventSub session to the events the core hooks, then starts its keepalive watch
  /// </summary>
  private async void SubscribeChannelEvents()
  {
    List<EventSubSubscription> subscriptions = new List<EventSubSubscription>();
    string broadcasterId = account.UserId.ToString();

    // Every subscription is for the same broadcaster id, which is read only once.
    subscriptions.Add(new FollowSubscription(broadcasterId));
    subscriptions.Add(new RewardAddSubscription(broadcasterId));
    subscriptions.Add(new RewardUpdateSubscription(broadcasterId));
    subscriptions.Add(new RewardRemoveSubscription(broadcasterId));
    subscriptions.Add(new RedemptionAddSubscription(broadcasterId));
    subscriptions.Add(new HypeTrainBeginSubscription(broadcasterId));
    subscriptions.Add(new HypeTrainProgressSubscription(broadcasterId));
    subscriptions.Add(new HypeTrainEndSubscription(broadcasterId));

    // The subscriptions are made before the keepalive watch starts.
    await channel.SubscribeAsync(subscriptions);
    await channel.StartKeepaliveWatch();
  }

  /// <summary>
  /// Announces a community goal contribution and reads it out with the configured voice
  /// </summary>
  private async void SpeakGoalContribution(GoalContributionEvent contribution)
  {
    // Nothing is shown or spoken when the app or community goal events are switched off.
    if (!settings.Enabled || !settings.events.CommunityGoal)
    {
      return;
    }

    Viewer viewer = await GetViewerAsync(contribution.GetUserId(), contribution.GetLogin(), contribution.GetUserName(), ViewerRole.Viewer, null).ConfigureAwait(false);

    // The chat message is raised before the Speak check, so it appears even when speech is
    // disabled.
    RaiseMessageReceived(Module.p<string>(1162081682), string.Format(Module.p<string>(509838647), contribution.GetDescription(), contribution.GetUserName(), contribution.GetAmount()));

    GoalContributionPayload<string, string, string, int, int, string> payload = new GoalContributionPayload<string, string, string, int, int, string>(
      GetDisplayName(viewer),
      string.Format(Module.q<string>(-1625419813), contribution.GetAmount()),
      contribution.GetDescription(),
      contribution.GetCurrentAmount(),
      contribution.GetTargetAmount(),
      string.Format(Module.s<string>(1396904560), (decimal)contribution.GetProgress() / contribution.GetProgressTotal()));

    string text = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.GoalContribution), new object[] { payload });

    if (!settings.events.Speak)
    {
      return;
    }

    // The default voice is the fallback profile, and a missing profile or voice ends the alert
    // silently.
    VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
    if (profile == null)
    {
      return;
    }

    VoiceSettings voice = profile.GetRandomVoice();
    if (voice == null)
    {
      return;
    }

    // The profile's own audio device takes precedence over the global text-to-speech device.
    Guid? deviceGuid = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
    AlertContext context = new AlertContext
    {
      Source = Module.t<string>(-1565817134) + contribution.GetDescription(),
      Payload = contribution,
      Voice = voice,
      Text = text
    };

    try
    {
      speechEngine.SpeakText(text, voice, deviceGuid, context);
    }
    catch (VoiceNotFoundException)
    {
      // A missing voice is logged and reported in chat rather than rethrown.
      Serilog.Log.Debug(voice.Name + Module.p<string>(865833350) + viewer.Display);
      RaiseMessageReceived(Module.t<string>(-381717856), voice.Name + Module.q<string>(-1733576030) + viewer.Display);
    }
  }
}
