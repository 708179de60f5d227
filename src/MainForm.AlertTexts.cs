/*
 * Edits the list of alert text entries for the event type chosen in the tree. Picking a tree node
 * loads that type's entries, and picking one entry copies its fields into the edit boxes. The add,
 * update and remove buttons, and the Delete key, write changes back to the event settings, each
 * followed by settings.Save(). Weights are typed in percent and stored divided by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TwitchSpeaker.Enums;
using System.Runtime.CompilerServices;

public partial class MainForm : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshEventList(object sender, TreeViewEventArgs e)
	{
		// A node that is not an EventItem leaves the current list as it is.
		EventItem node = e.Node as EventItem;
		if (node == null)
		{
			return;
		}
		EventString eventType = node.Event;
		// Each old row is released before the list is cleared.
		foreach (DataListViewItem item in eventListView2.Items)
		{
			item.ReleaseItem();
		}
		eventListView2.Items.Clear();
		List<ListViewItem> list = new List<ListViewItem>();
		foreach (EventEntry entry in settings.events.EventStrings.Where((EventEntry candidate) => candidate.Type == eventType))
		{
			list.Add(new DataListViewItem(entry));
		}
		eventListView2.Items.AddRange(list.ToArray());
		// No row is selected after a reload, so the fields go back to defaults and the buttons are
		// disabled.
		addButton4.Enabled = false;
		stringTextBox.Text = string.Empty;
		weightTextBox.Text = "100%";
		enabledCheckBox.Checked = false;
		removeButton.Enabled = false;
		updateButton.Enabled = false;
	}

	private void UpdateButtonStates(object sender, EventArgs e)
	{
		float result;
		// Add needs non-empty text. An empty weight box counts as valid, and a trailing % is
		// stripped first, so "50%" and "50" both pass.
		addButton4.Enabled = !string.IsNullOrEmpty(stringTextBox.Text) && (string.IsNullOrEmpty(weightTextBox.Text) || float.TryParse(weightTextBox.Text.TrimEnd('%'), out result));
		// Update also needs exactly one selected row.
		updateButton.Enabled = eventListView2.SelectedItems.Count == 1 && addButton4.Enabled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AddEntry(object sender, EventArgs e)
	{
		EventEntry listString;
		EventItem node = eventTree.SelectedNode as EventItem;
		if (node == null)
		{
			return;
		}
		EventString eventString = node.Event;
		// If parsing fails, for example on an empty box, weight stays 0, so the entry is stored
		// with weight 0. "75%" gives 75, then 0.75.
		float weight;
		// The weight is shown and typed in percent ("100%" is a weight of 1).
		float.TryParse(weightTextBox.Text.TrimEnd('%'), out weight);
		weight /= 100f;
		listString = new EventEntry(eventString, weight, stringTextBox.Text, enabledCheckBox.Checked);
		settings.events.AddEventString(listString);
		eventListView2.Items.Add(new DataListViewItem(listString));
		eventListView2.SelectedItems.Clear();
		settings.Save();
		weightTextBox.Text = "100%";
		stringTextBox.Text = string.Empty;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RemoveSelectedEntry(object sender, EventArgs e)
	{
		// It acts only when exactly one row is selected.
		if (eventListView2.SelectedIndices.Count != 1)
		{
			return;
		}
		DataListViewItem listViewItem = eventListView2.SelectedItems[0] as DataListViewItem;
		if (listViewItem == null)
		{
			throw new Exception("Expected DataListViewItem");
		}
		eventListView2.Items.RemoveAt(listViewItem.Index);
		settings.events.RemoveEventString(listViewItem.Item);
		settings.Save();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleDeleteKey(object sender, KeyEventArgs e)
	{
		if (e.KeyCode != Keys.Delete)
		{
			return;
		}
		if (eventListView2.SelectedIndices.Count != 1)
		{
			return;
		}
		DataListViewItem listViewItem = eventListView2.SelectedItems[0] as DataListViewItem;
		if (listViewItem == null)
		{
			throw new Exception("Expected int");
		}
		int index = listViewItem.Index;
		eventListView2.Items.RemoveAt(index);
		settings.events.RemoveEventString(listViewItem.Item);
		settings.Save();
		// The selection moves to the row that took the deleted row's place, or back one if the
		// last row went. Deleting index 2 of 3 rows selects index 1, and deleting the only row
		// gives -1, which selects nothing.
		if (index >= eventListView2.Items.Count)
		{
			index--;
		}
		if (index >= 0)
		{
			eventListView2.Items[index].Selected = true;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyFieldsToEntry(object sender, EventArgs e)
	{
		if (eventListView2.SelectedIndices.Count != 1)
		{
			return;
		}
		DataListViewItem listViewItem = eventListView2.SelectedItems[0] as DataListViewItem;
		if (listViewItem == null)
		{
			throw new Exception("Expected DataListViewItem");
		}
		float result;
		float.TryParse(weightTextBox.Text.TrimEnd('%'), out result);
		result /= 100f;
		// The entry held by the row is changed in place, then UpdateEventType is called with its
		// type before saving.
		listViewItem.Item.Weight = result;
		listViewItem.Item.Enabled = enabledCheckBox.Checked;
		listViewItem.Item.String = stringTextBox.Text;
		settings.events.UpdateEventType(listViewItem.Item.Type);
		settings.Save();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ShowEntryFields(object sender, EventArgs e)
	{
		if (eventListView2.SelectedIndices.Count != 1)
		{
			updateButton.Enabled = false;
			removeButton.Enabled = false;
			return;
		}
		DataListViewItem listViewItem = eventListView2.SelectedItems[0] as DataListViewItem;
		if (listViewItem == null)
		{
			throw new Exception("Expected DataListViewItem");
		}
		// The "0%" format multiplies by 100 and rounds, so 0.755 shows as "76%". Saving again
		// reparses that rounded text.
		weightTextBox.Text = listViewItem.Item.Weight.ToString("0%");
		enabledCheckBox.Checked = listViewItem.Item.Enabled;
		stringTextBox.Text = listViewItem.Item.String;
		updateButton.Enabled = true;
		removeButton.Enabled = true;
	}
}
