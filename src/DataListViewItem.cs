/*
 * Shows one event entry as a list row of weight, enabled text and string, and keeps the row
 * current through the entry's PropertyChanged event until ReleaseItem unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using static ObfuscationMethods;

public class DataListViewItem : ListViewItem
{
	private readonly EventEntry _item;

	public EventEntry Item => _item;

	public DataListViewItem(EventEntry item)
	{
		_item = item;
		Tag = item;
		Text = item.Weight.ToString(GetString(-1693413456));
		SubItems.Add(item.Enabled ? GetString(2108204792) : GetString(-698801218));
		SubItems.Add(item.String);
		item.PropertyChanged += OnItemPropertyChanged;
	}

	public void ReleaseItem()
	{
		Item.PropertyChanged -= OnItemPropertyChanged;
	}

	private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Events raised off the UI thread are queued again with BeginInvoke, since WinForms
		// controls must be updated on the thread that created them.
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnItemPropertyChanged(sender, e)));
			return;
		}
		SubItems[1].Text = Item.Enabled ? GetString(2108204792) : GetString(-698801218);
		SubItems[2].Text = Item.String;
		SubItems[0].Text = Item.Weight.ToString(GetString(-1693413456));
	}
}
