/*
 * Keeps a reward row current by listening to the reward and to the voice profile that
 * ProfileRepository finds for the reward's voice; the repository comes from the app's service
 * container. Each reward change looks the profile up again and moves the profile subscription to
 * match. DetachReward and ReleaseVoice end the two subscriptions separately.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using static ObfuscationMethods;

/// <summary>
/// List row for one reward: name, cost, ignored flag, read-aloud flag and voice profile name, in
/// that column order.
/// </summary>
public class RewardListItem : ListViewItem
{
	private readonly ChannelPointReward _reward;

	private VoiceProfile _profile;

	private readonly ProfileRepository _profileRepository;

	public ChannelPointReward Reward => _reward;

	public RewardListItem(ChannelPointReward reward)
	{
		_profileRepository = (ProfileRepository)AppBootstrap.Services.GetService(typeof(ProfileRepository));
		_reward = reward;
		base.Tag = reward;
		reward.PropertyChanged += OnRewardPropertyChanged;
		base.Text = reward.Name;
		base.SubItems.Add(reward.Cost.ToString());
		base.SubItems.Add(reward.Ignored ? GetString(1939550688) : GetString(-423971618));
		base.SubItems.Add(reward.SayInput ? GetString(2108204792) : GetString(-1064230491));
		// A reward whose voice has no profile still gets a row, with an empty voice column.
		_profile = _profileRepository.FindProfile(_reward.Voice);
		if (_profile != null)
		{
			_profile.PropertyChanged += OnProfilePropertyChanged;
		}
		base.SubItems.Add(_profile?.Name ?? string.Empty);
	}

	/// <summary>
	/// Removes only the profile handler; the reward handler stays attached until DetachReward is
	/// called.
	/// </summary>
	public void ReleaseVoice()
	{
		if (_profile != null)
		{
			_profile.PropertyChanged -= OnProfilePropertyChanged;
		}
	}

	public void DetachReward()
	{
		Reward.PropertyChanged -= OnRewardPropertyChanged;
	}

	private void OnRewardPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Events raised off the UI thread are queued to the ListView's thread, since WinForms
		// controls must be changed there.
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnRewardPropertyChanged(sender, e)));
			return;
		}
		SubItems[0].Text = _reward.Name;
		SubItems[1].Text = _reward.Cost.ToString();
		SubItems[2].Text = _reward.Ignored ? GetString(269893676) : GetString(728628102);
		SubItems[3].Text = _reward.SayInput ? GetString(269893676) : GetString(728628102);
		// The voice may be what changed, so the profile is looked up again on every reward event.
		VoiceProfile profile = _profileRepository.FindProfile(_reward.Voice);
		// These branches keep one handler on the current profile: no match drops the old one, a
		// first match subscribes, and a different instance swaps handlers; the same instance is
		// left alone so it is not subscribed twice.
		if (profile == null)
		{
			if (_profile != null)
			{
				_profile.PropertyChanged -= OnProfilePropertyChanged;
				_profile = null;
			}
		}
		else if (_profile == null)
		{
			_profile = profile;
			_profile.PropertyChanged += OnProfilePropertyChanged;
		}
		else if (!ReferenceEquals(profile, _profile))
		{
			_profile.PropertyChanged -= OnProfilePropertyChanged;
			_profile = profile;
			_profile.PropertyChanged += OnProfilePropertyChanged;
		}
		SubItems[4].Text = profile?.Name ?? string.Empty;
	}

	private void OnProfilePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnProfilePropertyChanged(sender, e)));
		}
		else
		{
			// Reads the stored profile rather than the sender, so the column shows whichever
			// profile is current.
			SubItems[4].Text = _profile?.Name ?? string.Empty;
		}
	}
}
