using System;
using System.ComponentModel;
using System.Windows.Forms;

public class VoiceProfileListItem : ListViewItem
{
	private readonly VoiceProfile _profile;

	public VoiceProfile Profile => _profile;

	public VoiceProfileListItem(VoiceProfile profile)
	{
		// Sub-item 0 holds Text, so this count becomes sub-item 1, which the handler below
		// rewrites.
		SubItems.Add(profile.Voices.Count.ToString());
		Tag = profile;
		Text = profile.Name;
		profile.PropertyChanged += OnProfilePropertyChanged;
		_profile = profile;
	}

	private void OnProfilePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// A row taken out of its list lets go of the profile, which may live on without it.
		if (base.ListView == null)
		{
			_profile.PropertyChanged -= OnProfilePropertyChanged;
			return;
		}
		if (base.ListView.InvokeRequired)
		{
			// Re-enters on the UI thread.
			base.ListView.BeginInvoke(new Action(() => OnProfilePropertyChanged(sender, e)));
			return;
		}
		SubItems[0].Text = Profile.Name;
		SubItems[1].Text = Profile.Voices.Count.ToString();
	}
}
