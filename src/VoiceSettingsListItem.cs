using System.Windows.Forms;
using static ObfuscationMethods;

/// <summary>
/// Read-only row for a voice modifier; it does not follow later changes to the modifier.
/// </summary>
public class VoiceSettingsListItem : ListViewItem
{
	private readonly VoiceSettings _modifier;

	public VoiceSettings Modifier => _modifier;

	public VoiceSettingsListItem(VoiceSettings modifier)
	{
		_modifier = modifier;
		base.Tag = modifier;
		base.Text = modifier.Name;
		base.SubItems.Add(modifier.Rate.ToString());
		base.SubItems.Add(modifier.Pitch.ToString());
		base.SubItems.Add(string.Format(GetString(433095169), modifier.Volume));
	}
}
