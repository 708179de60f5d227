/*
 * Announces two channel events, a new follower and the start of a hype train, through async void
 * handlers that callers cannot await. Each handler checks the global and per-event switches,
 * resolves a Viewer with GetViewerAsync and raises a chat message. When speaking is on, it fills a
 * random template, picks a voice profile, a random voice and an output device, then speaks. Shared
 * state includes announcedFollowers, hypeTrainContributors, hypeTrainProgress and hypeTrainLevel.
 */
using System;
using System.Threading;

using Serilog;

using Twitch.Common.Enums;

using TwitchSpeaker.Enums;



/// <summary>
/// Announces channel events with the configured voice.
/// </summary>
public partial class ConnectionHandler
{
    #region Function Members

    /// <summary>
    /// Speaker follows announcer.
    /// </summary>
    /// <param name="viewer">
    /// The user followed the channel.
    /// </param>
    private async void SpeakFollow(EventSubUser viewer)
    {
        // This check runs before anything is recorded, so a follow seen while the handler is
        // disabled can still be announced later.
        if (!settings.Enabled)
            return;

        if (!settings.events.Follows)
            return;

        string viewerName = viewer.GetName();

        // every follower is announced only once
        if (announcedFollowers.Contains(viewerName))
            return;

        // The name is recorded before the lookup and the Speak switch. The follower counts as
        // announced even when speech is off or no voice is found. Entries are keyed by GetName,
        // not by id.
        announcedFollowers.Add(viewerName);

        // Because of ConfigureAwait(false), the code after this await may run on a thread-pool
        // thread rather than the caller's context.
        Viewer follower = await GetViewerAsync(viewer.GetId(),
                                                    viewer.GetLogin(),
                                                    viewer.GetDisplayName(),
                                                    ViewerRole.Viewer,
                                                    null).ConfigureAwait(false);

        // The chat message is raised before the Speak check, so it appears even when speech is
        // disabled.
        RaiseMessageReceived("", follower.Display + "");

        if (!settings.events.Speak)
            return;

        string text = TemplateFormatter.Format(
                            settings.events.GetRandomEventString(EventString.Follow),
                            new object[] { new FollowPayload<string>(GetDisplayName(follower)) });

        // The event voice is tried first, with the default voice as the fallback. Null means
        // neither was found, and nothing is spoken.
        VoiceProfile voice = profiles.FindProfile(settings.events.Voice,
                                             new Guid?[] { settings.DefaultVoice });
        if (voice == null)
            return;

        var speaker = voice.GetRandomVoice();
        if (speaker == null)
            return;

        // The profile's own device is preferred, otherwise the text-to-speech device is used.
        Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(voice.AudioDevice,
                                                               settings.textToSpeech.DeviceGuid);

        // Only VoiceNotFoundException is handled. Any other exception escapes the async void
        // method.
        try
        {
            speechEngine.SpeakText(text, speaker, device, null);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(speaker.Name + "" + follower.Display);

            RaiseMessageReceived("", speaker.Name + "" + follower.Display);
        }
    }



    /// <summary>
    /// Speaker hype train started announcer.
    /// </summary>
    /// <param name="data">
    /// The hype train started info.
    /// </param>
    private async void OnHypeTrainStarted(HypeTrainBeginEvent data)
    {
        if (!settings.Enabled)
            return;

        if (!settings.events.HypeTrain)
            return;

        EventSubUser conductorProfile = data.GetLastContributor();

        // Unlike SpeakFollow, this await has no ConfigureAwait(false), so any captured context is
        // resumed.
        Viewer conductor = await GetViewerAsync(conductorProfile.GetId(),
                                                     conductorProfile.GetLogin(),
                                                     conductorProfile.GetDisplayName(),
                                                     ViewerRole.Viewer,
                                                     null);

        // A new train counts its contributors afresh, its conductor first.
        hypeTrainContributors.Clear();
        // Contributors are keyed by viewer Id.
        hypeTrainContributors.TryAdd(conductor.Id, conductor);

        // Fraction of the level already complete, e.g. progress 30 over goal 120 gives
        // 0.25; a zero goal yields Infinity or NaN rather than an exception, because this
        // is double division.
        hypeTrainProgress = (double)data.GetProgress() / data.GetGoal();

        // The level is swapped atomically, while hypeTrainProgress above is a plain assignment.
        Interlocked.Exchange(ref hypeTrainLevel, data.GetLevel());

        RaiseMessageReceived("", string.Format("", hypeTrainProgress, data.GetLevel()));

        if (!settings.events.Speak)
            return;

        // The payload carries the level number and the progress formatted as text for the
        // template.
        var level = new HypeTrainLevelPayload<int, string>(data.GetLevel(),
                                               hypeTrainProgress.ToString(""));

        string text = TemplateFormatter.Format(
                            settings.events.GetRandomEventString(EventString.HypeTrainStarted),
                            new object[] { level });

        VoiceProfile voice = profiles.FindProfile(settings.events.Voice,
                                             new Guid?[] { settings.DefaultVoice });
        if (voice == null)
            return;

        var speaker = voice.GetRandomVoice();
        if (speaker == null)
            return;

        Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(voice.AudioDevice,
                                                               settings.textToSpeech.DeviceGuid);

        // Empty template text stops here, after voice selection. The follow path has no such
        // check.
        if (string.IsNullOrEmpty(text))
            return;

        // The context hands the event data and the chosen voice to the speech engine. SpeakFollow
        // passes null instead.
        AlertContext context = new AlertContext
        {
            Source = "",
            Alert = data,
            Target = speaker,
            Text = text
        };

        try
        {
            speechEngine.SpeakText(text, speaker, device, context);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(speaker.Name + "");

            RaiseMessageReceived("", speaker.Name + "");
        }
    }

    #endregion
}
