using System.Windows.Forms;

/// <summary>
/// List row that carries one history record for lookups when it is selected.
/// </summary>
public class VoiceRecordListItem : ListViewItem
{
	private readonly VoiceHistoryStore.VoiceRecord _session;

	public VoiceHistoryStore.VoiceRecord Session => _session;

	public VoiceRecordListItem(VoiceHistoryStore.VoiceRecord session)
	{
		_session = session;
		Tag = session;
		Text = session.Timestamp.ToString();
		SubItems.Add(session.VoiceName);
		SubItems.Add(session.VoiceRate.ToString());
		SubItems.Add(session.VoicePitch.ToString());
		SubItems.Add(session.VoiceVolume.ToString());
	}
}
