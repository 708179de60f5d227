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
    valueChanged?.Invoke(this, new ElapsedArgs
    {
      IsEnabled = !isConnected,
      RetryCount = (int)TimeSpan.FromMilliseconds(reconnectTimer.Interval).TotalSeconds
    });

    Serilog.Log.Information(Module.p<string>(-1213700953));

    // The interval is reported even when the timer is not re-armed, so listeners always see the
    // current state.
    if (disposed || isConnected)
    {
      return;
    }

    // Detach before stopping so the later += leaves exactly one handler attached; re-arming an
    // enabled timer without this would fire the callback twice per tick.
    if (reconnectTimer.Enabled)
    {
      reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
      reconnectTimer.Stop();
    }

    reconnectTimer.Elapsed += OnReconnectTimerElapsed;
    reconnectTimer.Start();
  }

  /// <summary>
  /// Builds the message items from the configured source text and hands them to the processor
  /// </summary>
  private async void LoadMessageItems()
  {
    List<EventSubSubscription> items = new List<EventSubSubscription>();
    string sourceText = lastEnvelope.UserId.ToString();

    // Every item type is built from the same source text, which is read only once.
    items.Add(new FollowSubscription(sourceText));
    items.Add(new RewardAddSubscription(sourceText));
    items.Add(new RewardUpdateSubscription(sourceText));
    items.Add(new RewardRemoveSubscription(sourceText));
    items.Add(new RedemptionAddSubscription(sourceText));
    items.Add(new HypeTrainBeginSubscription(sourceText));
    items.Add(new HypeTrainProgressSubscription(sourceText));
    items.Add(new HypeTrainEndSubscription(sourceText));

    // Items are handed over before processing starts, so processing begins with the full set.
    await channel.SubscribeAsync(items);
    await channel.StartKeepaliveWatch();
  }

  /// <summary>
  /// Announces a community goal contribution and reads it out with the configured voice
  /// </summary>
  private async void SpeakGoalContribution(SpeakerInfo contribution)
  {
    if (!settings.Enabled || !settings.events.CommunityGoal)
    {
      return;
    }

    Viewer viewer = await GetViewerAsync(contribution.GetUserId(), contribution.GetLogin(), contribution.GetUserName(), ViewerRole.Viewer, null).ConfigureAwait(false);

    RaiseMessageReceived(Module.p<string>(1162081682), string.Format(Module.p<string>(509838647), contribution.GetDescription(), contribution.GetUserName(), contribution.GetAmount()));

    LogRecord<string, string, string, int, int, string> record = new LogRecord<string, string, string, int, int, string>(
      GetDisplayName(viewer),
      string.Format(Module.q<string>(-1625419813), contribution.GetAmount()),
      contribution.GetDescription(),
      contribution.GetCurrentAmount(),
      contribution.GetTargetAmount(),
      string.Format(Module.s<string>(1396904560), (decimal)contribution.GetProgress() / (decimal)contribution.GetProgressTotal()));

    // The message is raised and the text is formatted even when speaking is off; only playback is
    // skipped.
    string text = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.GoalContribution), new object[] { record });

    if (!settings.events.Speak)
    {
      return;
    }

    // The default voice is passed as a fallback for the alert voice; with no profile or voice,
    // nothing is spoken.
    VoiceProfile profile = clock.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
    if (profile == null)
    {
      return;
    }

    VoiceSettings voice = profile.GetRandomVoice();
    if (voice == null)
    {
      return;
    }

    // The profile's own device takes precedence over the output device setting.
    Guid? deviceGuid = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
    LogContext request = new LogContext
    {
      Source = Module.t<string>(-1565817134) + contribution.GetDescription(),
      Payload = contribution,
      Voice = voice,
      Text = text
    };

    // A speech failure is logged and shown as a message rather than ending the async void method.
    try
    {
      heartbeat.SpeakText(text, voice, deviceGuid, request);
    }
    catch (SpeechMessageException)
    {
      Serilog.Log.Debug(voice.Name + Module.p<string>(865833350) + viewer.Display);
      RaiseMessageReceived(Module.t<string>(-381717856), voice.Name + Module.q<string>(-1733576030) + viewer.Display);
    }
  }
}
