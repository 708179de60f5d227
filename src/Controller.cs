using Serilog;
using System;
using System.Linq;
using System.Threading;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;

public partial class ConnectionHandler
{
	/// <summary>
	/// Async void: exceptions thrown here cannot be awaited by the caller.
	/// </summary>
	private async void OnHypeTrainEnded(HypeTrainEndEvent request)
	{
		if (settings.Enabled == false)
		{
			return;
		}

		if (settings.events.Speak == false)
		{
			return;
		}

		if (settings.events.HypeTrain == false)
		{
			return;
		}

		RaiseMessageReceived("", string.Format("", _messagesPlaying, _queueTime, pendingRequests.Count));

		// The level, contributor count and fraction (for example 0.5) are captured before the
		// reset below, so the end template sees final values.
		var progress = new ProgressEvent<int, int, string>(_messagesPlaying, pendingRequests.Count, _queueTime.ToString("0.####"));
		var speakMessage = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.HypeTrainEnded), new object[] { progress });

		// Counters reset once the end announcement is made, even when nothing is spoken (no
		// text, voice or speaker), so the next train starts from level zero.
		_messagesPlaying = 0;
		_queueTime = 0d;
		pendingRequests.Clear();

		if (!string.IsNullOrEmpty(speakMessage))
		{
			VoiceProfile speakMessageVoice = clock.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });

			if (speakMessageVoice is null)
			{
				return;
			}

			var speaker = speakMessageVoice.GetRandomVoice();

			if (speaker == null)
			{
				return;
			}

			// The voice's own audio device wins; the global device is used only when that one is
			// empty.
			Guid? mixerEndpointDeviceGuid = RandomTokenGenerator.FirstNonEmptyGuid(speakMessageVoice.AudioDevice, settings.textToSpeech.DeviceGuid);

			var id = new LogContext()
			{
				Type = "",
				Source = request,
				Speaker = speaker,
				Text = speakMessage
			};

			try
			{
				heartbeat.SpeakText(speakMessage, speaker, mixerEndpointDeviceGuid, id);
			}
			catch (SpeechMessageException)
			{
				Log.Debug(speaker.Name + "");
				RaiseMessageReceived("", speaker.Name + "");
			}
		}
	}

	private async void OnHypeTrainProgress(HypeTrainProgressEvent chat)
	{
		if (settings.Enabled == false)
		{
			return;
		}

		if (settings.events.Speak == false)
		{
			return;
		}

		if (settings.events.HypeTrain == false)
		{
			return;
		}

		var user = chat.GetLastContributor();
		var viewer = await GetViewerAsync(user.GetId(), user.GetLogin(), user.GetName(), default(ViewerRole), null);

		// TryAdd keeps the first entry per viewer id, so the count read elsewhere is distinct
		// contributors, not events.
		pendingRequests.TryAdd(viewer.Id, viewer);
		// Integer progress is cast to double before dividing, so 250 of 500 gives 0.5 rather than
		// 0; a goal of zero gives infinity or NaN instead of throwing.
		_queueTime = (double)chat.GetProgress() / chat.GetGoal();

		var speakMessage = string.Empty;

		// Only a level above the last recorded one is spoken; repeated or lower levels are
		// reported to listeners but stay silent.
		if (chat.GetLevel() > _messagesPlaying)
		{
			Interlocked.Exchange(ref _messagesPlaying, chat.GetLevel());
			RaiseMessageReceived("", string.Format("", _queueTime, _messagesPlaying));

			var level = new IdMessage<int, string>(_messagesPlaying, _queueTime.ToString("0.####"));
			speakMessage = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.HypeTrainLevelUp), new object[] { level });
		}
		else
		{
			RaiseMessageReceived("", string.Format("", _queueTime, _messagesPlaying, pendingRequests.Count));
		}

		if (string.IsNullOrEmpty(speakMessage))
		{
			return;
		}

		VoiceProfile speakMessageVoice = clock.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });

		if (speakMessageVoice is null)
		{
			return;
		}

		var speaker = speakMessageVoice.GetRandomVoice();

		if (speaker == null)
		{
			return;
		}

		Guid? mixerEndpointDeviceGuid = RandomTokenGenerator.FirstNonEmptyGuid(speakMessageVoice.AudioDevice, settings.textToSpeech.DeviceGuid);

		var id = new LogContext()
		{
			Type = "",
			Source = chat,
			Speaker = speaker,
			Text = speakMessage
		};

		try
		{
			heartbeat.SpeakText(speakMessage, speaker, mixerEndpointDeviceGuid, id);
		}
		catch (SpeechMessageException)
		{
			Log.Debug(speaker.Name + "");
			RaiseMessageReceived("", speaker.Name + "");
		}
	}

	private async void OnRewardAdded(RewardAddedEvent e)
	{
		var xD = settings.channelPoints.Rewards.FirstOrDefault(x => x.Id == e.Id);

		// Only unknown reward ids are added and saved, so a repeated event never duplicates an
		// entry.
		if (xD is null)
		{
			var message = new ChannelPointReward()
			{
				Id = e.Id,
				Name = e.Title,
				Cost = e.Cost,
				UserInput = e.IsUserInputRequired,
				Ignored = false,
				SayInput = false,
				Voice = Guid.Empty
			};
			settings.channelPoints.Rewards.Add(message);

			settings.Save();

			RewardAdded?.Invoke(this, message);
		}
	}
}
