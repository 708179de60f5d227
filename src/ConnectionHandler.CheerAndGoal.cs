/*
 * Handles channel events for the connection. Reward, hype train and whisper events are passed
 * straight on to the matching handlers, and redemptions start async state machines. Cheers and
 * finished community goals become spoken alerts. Both speaking methods check the global and event
 * switches first, then report what they decided through RaiseMessageReceived and fill a random
 * event template with a payload. They then pick a voice profile, voice and output device, and hand
 * the text to speechEngine along with an AlertContext. Cheer text goes through emote, bad-word,
 * URL and word-limit filters before the template is filled.
 */
using System;
using System.Runtime.CompilerServices;

public partial class ConnectionHandler
{
	/// <summary>
	/// These handlers only start a state machine with the async void builder, or an async void
	/// body, so the sender gets back control at the first await and any exception inside goes to
	/// the captured context, not to the caller.
	/// </summary>
	private void HandleRedemptionAsync(object sender, RedemptionEventArgs e)
	{
		RedemptionDispatchStateMachine stateMachine = default(RedemptionDispatchStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Redemption = e;
		// State -1 marks the machine as not yet started, so its first step runs from the
		// beginning.
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	private void OnChannelRewardAdded(object sender, RewardAddedEvent e)
	{
		OnRewardAdded(e);
	}

	private void OnChannelRedemption(object sender, RedemptionAddedEvent e)
	{
		// Same start-up pattern as HandleRedemptionAsync, but with a separate state machine type
		// for RedemptionAddedEvent.
		RedemptionStateMachine stateMachine = default(RedemptionStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.Redemption = e;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SpeakCheer(Viewer viewer, ChatMessageEventArgs alert)
	{
		if (!settings.Enabled)
		{
			return;
		}
		if (!settings.events.Speak)
		{
			return;
		}
		if (!settings.events.Cheers)
		{
			return;
		}
		// A null viewer passes this check, so cheers without a known viewer still go on to be
		// filtered and spoken.
		if (viewer != null && viewer.Ignored)
		{
			return;
		}
		// A minimum of zero or less turns the threshold off. For example, with a minimum of 100 a
		// 50-bit cheer is only reported and never spoken.
		if (settings.events.CheerMinAmount > 0 && settings.events.CheerMinAmount > GetBits(GetContext(alert)))
		{
			RaiseMessageReceived(Module.r<string>(-1638714972), FormatText(Module.s<string>(2132893324), viewer != null ? Concatenate(Module.t<string>(2082701102), viewer.Display) : string.Empty, GetBits(GetContext(alert)), settings.events.CheerMinAmount));
			return;
		}
		// Each later filter runs only while the message is still non-empty, so one that clears the
		// text skips the rest, yet the cheer is still announced with its amount.
		// The emotes' places count from the start of the message as sent, so they are taken out
		// before it is trimmed or a word is removed.
		string message = GetMessageText(GetContext(alert));
		if (!IsEmpty(message))
		{
			ApplyEmoteFilters(GetEmotes(GetContext(alert)), GetCheerEmotes(GetContext(alert)), ref message);
		}
		message = Trim(message);
		// A bad-word hit empties the whole message instead of editing it, so the URL and
		// word-limit checks below are skipped.
		if (TryFilterBadWords(ref message))
		{
			RaiseMessageReceived(Module.q<string>(1285788472), Concatenate(Module.s<string>(1432993768), viewer != null ? Concatenate(Module.q<string>(228282870), viewer.Display) : string.Empty, Module.p<string>(159286538)));
			message = string.Empty;
		}
		if (!IsEmpty(message) && settings.UrlFilter != UrlFilterMode.None)
		{
			int index = IndexOf(message, Module.p<string>(872380096));
			if (index > -1)
			{
				// Strip mode keeps only the text before the first match, and a match at index 0
				// leaves an empty string. Every other non-None mode drops the whole message.
				if (settings.UrlFilter != UrlFilterMode.Strip)
				{
					RaiseMessageReceived(Module.p<string>(775208168), Concatenate(Module.r<string>(1679861658), viewer != null ? Concatenate(Module.q<string>(228282870), viewer.Display) : string.Empty, Module.p<string>(-2126462074)));
					message = string.Empty;
				}
				else
				{
					RaiseMessageReceived(Module.p<string>(775208168), Concatenate(Module.p<string>(444965622), viewer != null ? Concatenate(Module.s<string>(-792892331), viewer.Display) : string.Empty, Module.q<string>(172304664)));
					message = Substring(message, 0, index);
				}
			}
		}
		int wordCount;
		// wordCount is only read when the limit is exceeded. It goes into the report along with
		// the text that is being dropped.
		if (!IsEmpty(message) && ExceedsWordLimit(message, out wordCount))
		{
			RaiseMessageReceived(Module.s<string>(-840426545), FormatText(Module.s<string>(-73820310), viewer != null ? Concatenate(Module.s<string>(-792892331), viewer.Display) : string.Empty, wordCount, message));
			message = string.Empty;
		}
		// The cheer is reported before any voice lookup, so it is still logged when no profile or
		// voice is found below.
		RaiseMessageReceived(Module.r<string>(657381950), FormatText(Module.r<string>(-928836352), viewer == null ? Module.t<string>(1056796695) : (viewer.Display ?? ""), GetBits(GetContext(alert)), message));
		// Anonymous cheers use the CheerAnon template, whose payload has only the bits and
		// message. Other cheers use the Cheer template, which adds the viewer's display name.
		if (IsAnonymous(GetContext(alert)))
		{
			AnonymousCheerPayload<int, string> anonymousCheer = new AnonymousCheerPayload<int, string>(GetBits(GetContext(alert)), message);
			message = TemplateFormatter.Format(settings.events.GetRandomEventString(TwitchSpeaker.Enums.EventString.CheerAnon), new object[]
			{
				anonymousCheer
			});
		}
		else
		{
			CheerPayload<string, int, string> cheer = new CheerPayload<string, int, string>(viewer.Display, GetBits(GetContext(alert)), message);
			message = TemplateFormatter.Format(settings.events.GetRandomEventString(TwitchSpeaker.Enums.EventString.Cheer), new object[]
			{
				cheer
			});
		}
		// settings.DefaultVoice is passed as the extra candidate next to the event voice. A null
		// result ends the method silently.
		VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[]
		{
			settings.DefaultVoice
		});
		if (profile == null)
		{
			return;
		}
		VoiceSettings voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return;
		}
		// The profile's own audio device is preferred, and the global text-to-speech device is
		// used only when it has none.
		Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
		AlertContext context = new AlertContext
		{
			Type = Module.r<string>(2110175888),
			Source = alert,
			Voice = voice,
			Text = message
		};
		// Only VoiceNotFoundException is caught and reported; any other exception leaves this method.
		try
		{
			speechEngine.SpeakText(message, voice, device, context);
		}
		catch (VoiceNotFoundException)
		{
			LogDebug(Concatenate(voice.Name, Module.t<string>(-1412376191), viewer?.Display));
			RaiseMessageReceived(Module.p<string>(775208168), Concatenate(voice.Name, Module.r<string>(-783654505), viewer?.Display));
		}
	}

	private void OnChannelHypeTrainBegin(object sender, HypeTrainBeginEvent e)
	{
		OnHypeTrainStarted(e);
	}

	private void OnChannelHypeTrainProgress(object sender, HypeTrainProgressEvent e)
	{
		OnHypeTrainProgress(e);
	}

	private void OnChannelHypeTrainEnd(object sender, HypeTrainEndEvent e)
	{
		OnHypeTrainEnded(e);
	}

	private void OnPubSubWhisper(object sender, WhisperEventArgs e)
	{
		OnWhisper(e);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SpeakGoalProgress(object sender, GoalEventArgs e)
	{
		// Only finished goals are spoken, and any other GoalEventArgs returns before the settings
		// are checked.
		GoalFinishedEvent finished = e as GoalFinishedEvent;
		if (finished == null)
		{
			return;
		}
		if (!settings.Enabled)
		{
			return;
		}
		if (!settings.events.Speak)
		{
			return;
		}
		if (!settings.events.CommunityGoal)
		{
			return;
		}
		RaiseMessageReceived(Module.t<string>(-1944456162), FormatText(Module.r<string>(-568497390), GetTitle(finished), GetContributedAmount(finished)));
		// e and finished are the same object, so the title and amount read here match the report
		// above. The contributed amount is formatted as text, while the target stays numeric.
		GoalFinishedPayload<string, string, int> progress = new GoalFinishedPayload<string, string, int>(GetTitle(e), FormatText(Module.q<string>(-1625419813), GetContributedAmount(e)), GetTargetAmount(e));
		string text = TemplateFormatter.Format(settings.events.GetRandomEventString(TwitchSpeaker.Enums.EventString.GoalFinished), new object[]
		{
			progress
		});
		VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[]
		{
			settings.DefaultVoice
		});
		if (profile == null)
		{
			return;
		}
		VoiceSettings voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return;
		}
		Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
		AlertContext context = new AlertContext
		{
			Type = Concatenate(Module.p<string>(-858100356), GetTitle(e)),
			Source = e,
			Voice = voice,
			Text = text
		};
		// As in SpeakCheer, only VoiceNotFoundException is caught and reported here; any other
		// exception leaves this method.
		try
		{
			speechEngine.SpeakText(text, voice, device, context);
		}
		catch (VoiceNotFoundException)
		{
			LogDebug(Concatenate(voice.Name, Module.s<string>(-219180206)));
			RaiseMessageReceived(Module.r<string>(-1638714972), Concatenate(voice.Name, Module.t<string>(-398876819)));
		}
	}
}
