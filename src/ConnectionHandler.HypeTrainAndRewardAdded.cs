/*
 * Tracks a hype train's level, progress ratio and distinct contributors in shared fields, and
 * announces level-ups and the train's end through a voice profile and the speech engine.
 * OnHypeTrainProgress updates those fields on each event and speaks only when the level rises.
 * OnHypeTrainEnded reads the same fields for its announcement and then clears them. OnRewardAdded
 * adds a channel point reward to settings, saves them and raises RewardAdded, but only when no
 * stored reward has the same Id.
 */
using Serilog;
using System;
using System.Linq;
using System.Threading;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;

public partial class ConnectionHandler
{
	private async void OnHypeTrainEnded(HypeTrainEndEvent request)
	{
		// Nothing is announced or reset unless the global switch, event speech and hype train
		// events are all enabled.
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

		RaiseMessageReceived("", string.Format("", hypeTrainLevel, hypeTrainProgress, hypeTrainContributors.Count));

		// Progress is formatted with up to four decimals, so 0.33333 becomes "0.3333" and 1.5
		// stays "1.5".
		var progress = new HypeTrainEndPayload<int, int, string>(hypeTrainLevel, hypeTrainContributors.Count, hypeTrainProgress.ToString("0.####"));
		var speakMessage = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.HypeTrainEnded), new object[] { progress });

		// Counters reset once the end announcement is made, even when nothing is spoken (no
		// text, voice or speaker), so the next train starts from level zero.
		hypeTrainLevel = 0;
		hypeTrainProgress = 0d;
		hypeTrainContributors.Clear();

		if (!string.IsNullOrEmpty(speakMessage))
		{
			VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });

			if (profile is null)
			{
				return;
			}

			var speaker = profile.GetRandomVoice();

			if (speaker == null)
			{
				return;
			}

			Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);

			var context = new AlertContext()
			{
				Type = "",
				Source = request,
				Speaker = speaker,
				Text = speakMessage
			};

			// Because the method is async void, an exception escaping here would not reach any
			// caller, so a missing voice is logged and reported instead.
			try
			{
				speechEngine.SpeakText(speakMessage, speaker, device, context);
			}
			catch (VoiceNotFoundException)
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

		// Contributors are keyed by viewer Id, so repeat contributions from one viewer add nothing
		// to the count.
		hypeTrainContributors.TryAdd(viewer.Id, viewer);
		// The cast forces floating-point division, so 1500 of 2000 gives 0.75 rather than integer
		// 0.
		hypeTrainProgress = (double)chat.GetProgress() / chat.GetGoal();

		var speakMessage = string.Empty;

		// Only a higher level is announced: with a stored level of 2, an event at level 3 is
		// spoken, and a later event still at level 3 only raises a message.
		if (chat.GetLevel() > hypeTrainLevel)
		{
			Interlocked.Exchange(ref hypeTrainLevel, chat.GetLevel());
			RaiseMessageReceived("", string.Format("", hypeTrainProgress, hypeTrainLevel));

			var level = new HypeTrainLevelPayload<int, string>(hypeTrainLevel, hypeTrainProgress.ToString("0.####"));
			speakMessage = TemplateFormatter.Format(settings.events.GetRandomEventString(EventString.HypeTrainLevelUp), new object[] { level });
		}
		else
		{
			RaiseMessageReceived("", string.Format("", hypeTrainProgress, hypeTrainLevel, hypeTrainContributors.Count));
		}

		if (string.IsNullOrEmpty(speakMessage))
		{
			return;
		}

		VoiceProfile profile = profiles.FindProfile(settings.events.Voice, new Guid?[] { settings.DefaultVoice });

		if (profile is null)
		{
			return;
		}

		var speaker = profile.GetRandomVoice();

		if (speaker == null)
		{
			return;
		}

		Guid? device = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);

		var context = new AlertContext()
		{
			Type = "",
			Source = chat,
			Speaker = speaker,
			Text = speakMessage
		};

		try
		{
			speechEngine.SpeakText(speakMessage, speaker, device, context);
		}
		catch (VoiceNotFoundException)
		{
			Log.Debug(speaker.Name + "");
			RaiseMessageReceived("", speaker.Name + "");
		}
	}

	private async void OnRewardAdded(RewardAddedEvent e)
	{
		// Rewards are matched by Id alone, so an existing entry is never updated from the event.
		var stored = settings.channelPoints.Rewards.FirstOrDefault(x => x.Id == e.Id);

		if (stored is null)
		{
			// New rewards start not ignored, with input not spoken and no voice assigned.
			var reward = new ChannelPointReward()
			{
				Id = e.Id,
				Name = e.Title,
				Cost = e.Cost,
				UserInput = e.IsUserInputRequired,
				Ignored = false,
				SayInput = false,
				Voice = Guid.Empty
			};
			settings.channelPoints.Rewards.Add(reward);

			// Settings are saved before RewardAdded is raised.
			settings.Save();

			RewardAdded?.Invoke(this, reward);
		}
	}
}
