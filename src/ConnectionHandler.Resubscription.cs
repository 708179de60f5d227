/*
 * Handles a resubscription notice: the subscriber's id is recorded and the viewer looked up, then,
 * if the settings allow spoken subscription events, the attached message passes through emote,
 * bad-word, URL and word-limit filters in turn. The cleaned text fills a randomly picked template,
 * both are reported through RaiseMessageReceived, and the result is spoken with a voice from the
 * event's profile.
 */
using Serilog;
using System;
using System.Collections.Generic;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;

public partial class ConnectionHandler
{
    /// <summary>
    /// Declared async void, so callers cannot await it and an empty queue skips the update call
    /// entirely.
    /// </summary>
    private async void UpdateLeftViewers(List<ChannelMember> queue)
    {
        if (queue.Count == 0)
            return;

        await UpdateViewersAsync(queue, false);
    }

    private async void OnResubscribe(ResubNotice e)
    {
        // Recorded before the settings checks, so the id is kept even when nothing is spoken.
        subscriberIds.Add(e.GetUserId());

        var viewer = await GetViewerAsync(e.GetUserId(), e.GetLogin(), e.GetDisplayName(), default(ViewerRole), null).ConfigureAwait(false);

        if (!settings.Enabled)
            return;

        if (!settings.events.Speak)
            return;

        if (!settings.events.Subscriptions)
            return;

        var tier = SpokenPlan.Extract(e.GetPlan());
        string spokenName = GetDisplayName(viewer);
        // The emotes' places count from the start of the message as sent, so they are taken out
        // before it is trimmed or a word is removed.
        var message = e.GetMessage();
        if (!string.IsNullOrEmpty(message))
            ApplyEmoteFilters(e.GetEmotes(), new List<CheerEmote>(), ref message);
        message = message.Trim();

        if (TryFilterBadWords(ref message))
        {
            RaiseMessageReceived(Module.r<string>(-1638714972), Module.r<string>(-426259236) + viewer.Display + Module.r<string>(-2001678234));
            message = string.Empty;
        }

        if (!string.IsNullOrEmpty(message) && settings.UrlFilter != UrlFilterMode.None)
        {
            // Strip mode keeps only the text before the first match of this marker, while the
            // other mode drops the whole message.
            var httpIndex = message.IndexOf(Module.q<string>(721027712));
            if (httpIndex > -1)
            {
                if (settings.UrlFilter == UrlFilterMode.Strip)
                {
                    RaiseMessageReceived(Module.p<string>(775208168), Module.p<string>(-513582000) + viewer.Display + Module.p<string>(1734149896));
                    message = message.Substring(0, httpIndex);
                }
                else
                {
                    RaiseMessageReceived(Module.t<string>(-381717856), Module.p<string>(-513582000) + viewer.Display + Module.t<string>(1615716890));
                    message = string.Empty;
                }
            }
        }

        // wordCount is the figure reported in the notice when the limit is exceeded.
        if (!string.IsNullOrEmpty(message) && ExceedsWordLimit(message, out var wordCount))
        {
            RaiseMessageReceived(Module.t<string>(-381717856), string.Format(Module.t<string>(-1235461712), viewer.Display, wordCount, message));
            message = string.Empty;
        }

        var payload = new ResubPayload<string, int, int, string, string>(spokenName, e.GetCumulativeMonths(), e.GetStreakMonths(), tier, message);

        string template;
        // The template is chosen from the unfiltered message, so a message emptied by the filters
        // still takes the with-message template and fills it with an empty string.
        if (!string.IsNullOrEmpty(e.GetMessage()) && e.GetMessage().Length > 0)
            template = settings.events.GetRandomEventString(EventString.ResubWithMessage);
        else
            template = settings.events.GetRandomEventString(EventString.Resub);

        var text = TemplateFormatter.Format(template, new object[] { payload });

        RaiseMessageReceived(Module.q<string>(799123942), string.Format(Module.p<string>(-2006062233), new object[] { viewer.Display, tier, e.GetCumulativeMonths(), e.GetStreakMonths() }));
        RaiseMessageReceived(Module.q<string>(1285788472), Module.q<string>(1670718670) + text + Module.s<string>(-127620158));

        // The default voice is passed as the fallback candidate. If no profile or voice is found,
        // the text has already been reported but nothing is spoken.
        var profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (profile == null)
            return;

        var voice = profile.GetRandomVoice();
        if (voice == null)
            return;

        // The profile's own audio device is used unless it is empty, in which case the
        // text-to-speech device applies.
        var device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);

        var logContext = new AlertContext
        {
            Category = Module.r<string>(566144756),
            Event = e,
            Voice = voice,
            Text = text
        };

        // Only a missing voice is caught here; it is logged at debug level and also reported as a
        // message.
        try
        {
            speechEngine.SpeakText(text, voice, device, logContext);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(voice.Name + Module.t<string>(-137504059) + viewer.Display);
            RaiseMessageReceived(Module.r<string>(-1638714972), voice.Name + Module.p<string>(-282522633) + viewer.Display);
        }
    }
}
