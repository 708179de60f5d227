/*
 * Filters one chat message and speaks it aloud. Emotes are stripped, then the message goes through
 * bad-word, command-prefix, link and word-limit checks, any of which can drop it. The speaker's
 * name can be prefixed depending on settings and on per-viewer state kept in lastSpokeTimes and
 * lastSpokerId. A voice and audio device are then chosen by precedence and handed to speechEngine.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

public partial class ConnectionHandler {

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpeakChatMessage(ChatMessage context, Viewer viewer, string commandPrefix = null, VoiceSettings voiceOverride = null, bool skipUserName = true) {
        // The emotes' places count from the start of the message as sent, so they are taken out
        // before it is trimmed or a word is removed.
        string message = GetMessageText(context);
        ApplyEmoteFilters(GetEmotes(context), GetCheerEmotes(context), ref message);
        message = Trim(message);

        // A true result from the bad-word filter drops the whole message.
        if (TryFilterBadWords(ref message))
            return;

        if (!IsEmpty(commandPrefix)) {
            // Skips the prefix and the one character after it. For prefix "!tts" (length 4) and
            // message "!tts hi" (length 7), start is 5 and "hi" remains. For "!tts " (length 5),
            // nothing would remain, so the message is dropped.
            int start = GetLength(commandPrefix) + 1;
            if (start >= GetLength(message))
                return;
            message = Substring(message, start);
        }

        if (settings.UrlFilter != UrlFilterMode.None) {
            int linkIndex = IndexOf(message, Module.p<string>(872380096));
            // The Strip mode keeps only the text before the first match. Any other mode except
            // None drops the message.
            if (linkIndex > -1) {
                if (settings.UrlFilter != UrlFilterMode.Strip)
                    return;
                message = Substring(message, 0, linkIndex);
            }
        }

        // Over-limit messages are never spoken. They are reported with the viewer's display name,
        // the word count and the text.
        if (ExceedsWordLimit(message, out int wordCount)) {
            RaiseMessageReceived(Module.s<string>(-840426545), FormatText(Module.q<string>(-753406619), viewer.Display, wordCount, message));
            return;
        }

        // A message can be empty here, for example when a link started at index 0 and was
        // stripped.
        if (GetLength(message) == 0)
            return;

        if (!skipUserName && settings.SayUserName) {
            string name = viewer.Display;
            if (!IsEmpty(viewer.Nickname))
                name = viewer.Nickname;

            if (settings.LastSpokeGraceSeconds > 0d) {
                // An unseen viewer gets DateTime.MinValue, so their first message always gets the
                // name. Because the time is refreshed on every message, the name returns only
                // after a silence of the grace period. With a 30-second grace, messages 20 seconds
                // apart never repeat it.
                lastSpokeTimes.TryGetValue(viewer.Id, out DateTime lastSpoke);
                if (DateTime.Now >= lastSpoke.AddSeconds(settings.LastSpokeGraceSeconds)) {
                    StringBuilder builder = NewBuilder();
                    Append(builder, Concatenate(name, Module.s<string>(1616406229)));
                    if (!IsAction(context) && !IsEmpty(settings.UserSaidPostfix))
                        Append(builder, Concatenate(settings.UserSaidPostfix, Module.r<string>(-1063555577)));
                    Append(builder, message);
                    message = ToText(builder);
                }
                lastSpokeTimes[viewer.Id] = DateTime.Now;
            }
            else if (!settings.SayUsernameLastDifferent || Differs(lastSpokerId, viewer.Id)) {
                StringBuilder builder = NewBuilder();
                Append(builder, Concatenate(name, Module.r<string>(-1783577426)));
                if (!IsAction(context) && !IsEmpty(settings.UserSaidPostfix))
                    Append(builder, Concatenate(settings.UserSaidPostfix, Module.r<string>(-1063555577)));
                Append(builder, message);
                message = ToText(builder);
                lastSpokerId = viewer.Id;
            }
        }

        // Each later source overrides the earlier ones: viewer profile, then sticky last voice,
        // then highlight voice. The default profile is used only if none of these gave a voice,
        // and an explicit override wins over all of them.
        VoiceSettings voice = null;
        Guid? device = null;

        VoiceProfile viewerProfile = profiles.FindProfile(viewer.Voice);
        if (viewerProfile != null) {
            voice = viewerProfile.GetRandomVoice();
            device = RandomTokenGenerator.FirstNonEmptyGuid(viewerProfile.AudioDevice, settings.textToSpeech.DeviceGuid);
        }

        if (settings.StickyRandomVoice && viewer.LastVoice != null) {
            voice = viewer.LastVoice;
            device = RandomTokenGenerator.FirstNonEmptyGuid(viewer.LastVoiceDevice, settings.textToSpeech.DeviceGuid);
        }

        if (settings.HighlightVoiceOverride && IsHighlighted(context)) {
            VoiceProfile highlightProfile = profiles.FindProfile(settings.HighlightVoice);
            if (highlightProfile != null) {
                voice = highlightProfile.GetRandomVoice();
                device = RandomTokenGenerator.FirstNonEmptyGuid(highlightProfile.AudioDevice, settings.textToSpeech.DeviceGuid);
            }
        }

        if (voice == null) {
            VoiceProfile defaultProfile = profiles.FindProfile(settings.DefaultVoice);
            if (defaultProfile != null) {
                voice = defaultProfile.GetRandomVoice();
                device = RandomTokenGenerator.FirstNonEmptyGuid(defaultProfile.AudioDevice, settings.textToSpeech.DeviceGuid);
            }
        }

        if (voiceOverride != null) {
            voice = voiceOverride;
            device = settings.textToSpeech.DeviceGuid;
        }

        // Without any voice, nothing is spoken.
        if (voice == null)
            return;

        VoiceAssignment request = new VoiceAssignment {
            User = viewer,
            Context = context,
            Voice = voice,
            Message = message
        };
        try {
            speechEngine.SpeakText(message, voice, device, request);
        }
        catch (VoiceNotFoundException) {
            LogDebug(Concatenate(voice.Name, Module.t<string>(-215004853), viewer.Display));
            RaiseMessageReceived(Module.p<string>(775208168), Concatenate(voice.Name, Module.r<string>(-369690283), viewer.Display));
        }
    }
}
