using System.Windows.Forms;
using static ObfuscationMethods;

/// <summary>
/// Read-only row for voice settings; it does not follow later changes to the settings.
/// </summary>
public class VoiceSettingsListItem : ListViewItem
{
	private readonly VoiceSettings _settings;

	public VoiceSettings Settings => _settings;

	public VoiceSettingsListItem(VoiceSettings settings)
	{
		_settings = settings;
		base.Tag = settings;
		base.Text = settings.Name;
		base.SubItems.Add(settings.Rate.ToString());
		base.SubItems.Add(settings.Pitch.ToString());
		base.SubItems.Add(string.Format(GetString(433095169), settings.Volume));
	}
}
