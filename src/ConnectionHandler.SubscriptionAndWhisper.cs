/*
 * Handles subscription notices and whispers. For a subscription, the subscriber id is recorded and
 * the viewer looked up. Then, only if speaking subscription events is enabled, the attached
 * message is filtered for emotes, bad words, URLs and length, and a random template is filled with
 * the viewer's name, tier and message. The result is reported and spoken in a voice from the
 * configured profile. For a whisper, if whisper commands are enabled, trimmed text starting with a
 * set prefix goes to HandleCommand.
 */
using System;
using System.Collections.Generic;
using Serilog;
using TwitchSpeaker.Enums;

public partial class ConnectionHandler
{
	private async void OnSubscription(SubNotice source)
	{
		// The id is stored before any setting is checked, so subscribers are recorded even when
		// speech is off.
		subscriberIds.Add(source.UserId);
		Viewer viewer = await GetViewerAsync(source.UserId, source.UserLogin, source.UserName).ConfigureAwait(false);
		if (!settings.Enabled)
		{
			return;
		}
		if (!settings.events.Speak)
		{
			return;
		}
		if (!settings.events.Subscriptions)
		{
			return;
		}

		string tier = SpokenPlan.Extract(source.Plan);
		string viewerName = GetDisplayName(viewer);
		// The emotes' places count from the start of the message as sent, so they are taken out
		// before it is trimmed or a word is removed.
		string message = source.Message;
		if (!string.IsNullOrEmpty(message))
		{
			ApplyEmoteFilters(source.Emotes, new List<CheerEmote>(), ref message);
		}
		message = message.Trim();
		if (TryFilterBadWords(ref message))
		{
			RaiseMessageReceived(Module.t<string>(-381717856), Module.p<string>(-1613352019) + viewer.Display + Module.q<string>(-320440178));
			message = string.Empty;
		}
		if (!string.IsNullOrEmpty(message) && settings.UrlFilter != UrlFilterMode.None)
		{
			int index = message.IndexOf(Module.p<string>(872380096));
			if (index > -1)
			{
				// Strip mode keeps the text before the first occurrence of the marker. For
				// example, a marker found at index 5 leaves the first five characters. Any other
				// mode except None drops the whole message.
				if (settings.UrlFilter == UrlFilterMode.Strip)
				{
					RaiseMessageReceived(Module.t<string>(-381717856), Module.t<string>(-949799097) + viewer.Display + Module.q<string>(172304664));
					message = message.Substring(0, index);
				}
				else
				{
					RaiseMessageReceived(Module.q<string>(1285788472), Module.r<string>(1141640833) + viewer.Display + Module.q<string>(285781154));
					message = string.Empty;
				}
			}
		}
		int wordCount;
		// ExceedsWordLimit fills wordCount, and it is only read here for the report when the limit
		// is exceeded.
		if (!string.IsNullOrEmpty(message) && ExceedsWordLimit(message, out wordCount))
		{
			RaiseMessageReceived(Module.s<string>(-840426545), string.Format(Module.s<string>(1662395420), viewer.Display, wordCount, message));
			message = string.Empty;
		}
		SubPayload<string, string, string> payload = new SubPayload<string, string, string>(viewerName, tier, message);

		string template;
		// The template follows the message as sent, not as filtered, so a message emptied by a
		// filter still picks the with-message template.
		if (source.Message.Length > 0)
		{
			template = settings.events.GetRandomEventString(EventString.SubWithMessage);
		}
		else
		{
			template = settings.events.GetRandomEventString(EventString.Sub);
		}
		string text = TemplateFormatter.Format(template, new object[]
		{
			payload
		});

		RaiseMessageReceived(Module.t<string>(-1944456162), string.Concat(new string[]
		{
			Module.s<string>(220533831),
			viewer.Display,
			Module.p<string>(-991080696),
			tier,
			Module.r<string>(2008812754)
		}));
		RaiseMessageReceived(Module.t<string>(-381717856), Module.s<string>(1631777949) + text + Module.q<string>(358138645));

		VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[]
		{
			settings.DefaultVoice
		});
		// A missing profile or a profile with no voice ends the handler without speaking, after
		// the alert has already been reported.
		if (profile == null)
		{
			return;
		}
		var voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return;
		}
		Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);

		AlertContext context = new AlertContext
		{
			EventType = Module.q<string>(1595321023),
			Event = source,
			Voice = voice,
			Message = text
		};
		try
		{
			speechEngine.SpeakText(text, voice, device, context);
		}
		catch (VoiceNotFoundException)
		{
			Log.Debug(voice.Name + Module.r<string>(746314237) + viewer.Display);
			RaiseMessageReceived(Module.r<string>(-1638714972), voice.Name + Module.p<string>(117128433) + viewer.Display);
		}
	}

	private async void OnWhisper(WhisperEventArgs whisperEvent)
	{
		if (!settings.WhisperCommands)
		{
			return;
		}
		Viewer viewer = await GetViewerAsync(whisperEvent.Message.UserId, whisperEvent.Message.UserLogin, whisperEvent.Message.UserName).ConfigureAwait(false);
		// Trimming first lets a prefix preceded by spaces still match.
		string text = whisperEvent.Message.Text.Trim();
		if (text.StartsWith(Module.p<string>(775602274)))
		{
			HandleCommand(viewer, text, false);
		}
	}
}
