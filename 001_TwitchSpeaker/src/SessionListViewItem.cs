using System.Windows.Forms;

/// <summary>
/// List row that carries one history record for lookups when it is selected.
/// </summary>
public class SessionListViewItem : ListViewItem
{
	private readonly VoiceHistoryStore.VoiceRecord _session;

	public VoiceHistoryStore.VoiceRecord Session => _session;
}
