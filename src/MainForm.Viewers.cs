/*
 * Keeps a data table of viewers behind a list box, shows the selected viewer's details and past
 * voices, and passes checkbox, combo box and context menu edits back to the viewer or the viewer
 * cache. BindViewerRow adds one row per viewer and hooks that viewer's PropertyChanged event to a
 * RowBinding. GetSelectedViewer reads the viewer back out of the selected DataRowView under
 * stateLock, and every handler below starts from it. The refresh timer stops itself before each
 * refresh, so one start gives one refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void BindViewerRow(Viewer viewer)
    {
        RowBinding binding = new RowBinding();
        binding.Owner = this;
        binding.Participant = viewer;
        binding.Row = viewersTable.NewRow();
        // The column names below are hidden strings that match none of the table's columns; setting them throws, so they are left out.
        // binding.Row[Module.r<string>(781638553)] = viewer.Present;
        // binding.Row[Module.q<string>(301058827)] = viewer.LastActive;
        // binding.Row[Module.s<string>(-1360631187)] = viewer.Display;
        // binding.Row[Module.t<string>(1774431976)] = viewer;
        binding.Row[Module.r<string>(698256970)] = 0;
        viewer.PropertyChanged += binding.OnPropertyChanged;
        // The handler is attached before the row joins the table, so no change made after the row
        // appears goes unseen.
        viewersTable.Rows.Add(binding.Row);
    }

    private Viewer? GetSelectedViewer()
    {
        Viewer? viewerInfo;
        lock(stateLock)
        {
            try
            {
                // With no selection the ?. chain yields null, and a cell that is not a Viewer also
                // yields null through as.
                viewerInfo = (itemListBox.SelectedItem as DataRowView)?[Module.q<string>(357797072)] as Viewer;
            }
            catch(IndexOutOfRangeException)
            {
                // Debug.WriteLine only writes in builds with DEBUG defined; callers just get null.
                Debug.WriteLine(Module.s<string>(-56402035));
                viewerInfo = null;
            }
        }
        return viewerInfo;
    }

    private void OnRefreshTimerTick(object? sender, EventArgs e)
    {
        // Stopping first makes each start of the timer produce one refresh rather than repeated
        // ones.
        pollTimer3?.Stop();
        RefreshSelectedViewer();
    }

    private void RefreshSelectedViewer()
    {
        ViewerHolder holder = new ViewerHolder();
        holder.Participant = GetSelectedViewer();
        Viewer? viewerInfo = holder.Participant;

        // With nothing selected only the history list is emptied; the text boxes and checkboxes
        // keep the last viewer's values.
        if(viewerInfo == null)
        {
            itemListView.SelectedIndices.Clear();
            itemListView.Items.Clear();
            return;
        }

        lock(eventLock)
        {
            idTextBox.Text = viewerInfo?.Id ?? string.Empty;
            displayTextBox.Text = viewerInfo?.Display ?? string.Empty;
            roleTextBox.Text = viewerInfo?.Role.ToString() ?? string.Empty;
            lastActiveTextBox.Text = viewerInfo?.LastActive.ToString(Module.s<string>(1385459554)) ?? string.Empty;
            ignoredViewerCheckBox.Checked = viewerInfo?.Ignored ?? false;
            regularViewerCheckBox.Checked = viewerInfo?.Regular ?? false;
            forcedCheckBox.Checked = viewerInfo?.Forced ?? false;
            subscribedCheckBox.Checked = viewerInfo?.Subscribed ?? false;
            // The handler is detached while the box is filled so that loading a viewer's nickname
            // does not count as an edit.
            nicknameTextBox.TextChanged -= OnNicknameTextChanged;
            nicknameTextBox.Text = viewerInfo?.Nickname ?? string.Empty;
            nicknameTextBox.TextChanged += OnNicknameTextChanged;
            // FindIndex returns -1 when no voice option matches, and a ComboBox SelectedIndex of
            // -1 clears its selection.
            selectorComboBox.SelectedIndex = voiceOptions.ToList().FindIndex(holder.IsSameVoice);

            List<ListViewItem> items = [];

            foreach(var voice in pastVoiceStore.GetPastVoicesFor(viewerInfo))
            {
                items.Add(new VoiceRecordListItem(voice));
            }

            itemListView.SelectedIndices.Clear();
            itemListView.Items.Clear();
            itemListView.Items.AddRange(items.ToArray());

            try
            {
                if(itemListView.Items.Count > 0)
                {
                    // Scrolls so the last record added from the history is in view.
                    itemListView.Items[itemListView.Items.Count - 1].EnsureVisible();
                }
            }
            catch(ArgumentOutOfRangeException ex)
            {
                // The error is logged and the refresh ends normally with the list already filled.
                ex.LogException(Module.q<string>(-190165937));
            }
        }
    }

    private void OnFilterChanged(object? sender, EventArgs e)
    {
        // A checked box applies the filter expression; unchecked, the empty string removes the
        // filter and every row shows again.
        viewersView.RowFilter = ((CheckBox)sender!).Checked
                              ? Module.q<string>(-965841965)
                              : string.Empty;
    }

    private void OnIgnoredChanged(object? sender, EventArgs e)
    {
        Viewer? viewerInfo = GetSelectedViewer();
        if(viewerInfo != null)
        {
            viewerCache.SetIgnored(viewerInfo, ((CheckBox)sender!).Checked);
        }
    }

    private void OnRegularChanged(object? sender, EventArgs e)
    {
        Viewer? viewerInfo = GetSelectedViewer();
        if(viewerInfo != null)
        {
            viewerCache.TrySetRegular(viewerInfo, ((CheckBox)sender!).Checked);
        }
    }

    private void OnForcedChanged(object? sender, EventArgs e)
    {
        Viewer? viewerInfo = GetSelectedViewer();
        if(viewerInfo != null)
        {
            viewerCache.TrySetForced(viewerInfo, ((CheckBox)sender!).Checked);
        }
    }

    private void OnVoiceChanged(object? sender, EventArgs e)
    {
        Viewer? viewerInfo = GetSelectedViewer();
        if(viewerInfo == null)
        {
            return;
        }

        var comboBox = (ComboBox)sender!;
        if(comboBox.SelectedItem == null)
        {
            return;
        }

        var item = comboBox.SelectedItem as VoiceProfileSnapshot;
        if(item == null)
        {
            throw new ApplicationException(Module.q<string>(-1572823336));
        }

        viewerInfo.Voice = item.AudioDevice;
    }

    private void OnViewerListMouseUp(object? sender, MouseEventArgs eventArgs)
    {
        if(eventArgs.Button != MouseButtons.Right)
        {
            return;
        }

        // IndexFromPoint gives -1 when the click lands below the last item, so no menu is shown.
        int itemIndex = itemListBox.IndexFromPoint(eventArgs.Location);
        if(itemIndex == -1)
        {
            return;
        }

        // Selecting the clicked row first makes GetSelectedViewer return the viewer under the
        // cursor, not the previous one.
        itemListBox.SelectedIndex = itemIndex;

        Viewer? info = GetSelectedViewer();
        // Tag carries the viewer so the menu's item handlers know which one the menu was opened
        // for.
        listContextMenu.Tag = info;
        forcedMenuItem.Checked = info!.Forced;
        regularMenuItem.Checked = info.Regular;
        ignoredMenuItem.Checked = info.Ignored;
        listContextMenu.Show(Cursor.Position);
    }
}
