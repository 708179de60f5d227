/*
 * Shows one voice history record as a fixed row of timestamp, voice name, rate, pitch and volume;
 * the record is kept in Tag, and later changes to it are not shown.
 */
using System.Windows.Forms;

public class VoiceRecordListItem : ListViewItem
{
	private readonly VoiceHistoryStore.VoiceRecord _record;

	public VoiceHistoryStore.VoiceRecord Record => _record;

	public VoiceRecordListItem(VoiceHistoryStore.VoiceRecord record)
	{
		_record = record;
		Tag = record;
		Text = record.Timestamp.ToString();
		SubItems.Add(record.VoiceName);
		SubItems.Add(record.VoiceRate.ToString());
		SubItems.Add(record.VoicePitch.ToString());
		SubItems.Add(record.VoiceVolume.ToString());
	}
}
