/*
 * Small helper objects carry state into MainForm's callbacks and match tests, each holding the
 * form or a captured value. Viewer property changes become data-table row edits, marshalled onto
 * the UI thread first. List-change events refresh the detail view only when the changed row is the
 * selected one. The voice matchers test commands, channel rewards, viewers or audio devices
 * against one voice. The update relay shows an update label, may show a dialog, then makes sure
 * the poll timer runs.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    private sealed partial class ItemsHolder
    {
        internal void Run()
        {
            // Holding refreshLock makes the whole binding loop one critical section, so it cannot
            // interleave with other code that takes the same lock.
            lock (Host.refreshLock)
            {
                foreach (Viewer item in Items)
                {
                    Host.BindViewerRow(item);
                }
            }
        }
    }

    private sealed class ListChangedContext
    {
        public ListChangedEventArgs Args;
        public MainForm Host;

        internal void Handle()
        {
            // Only in-place item edits matter here, so additions, removals and resets return
            // early.
            if (Args.ListChangedType != ListChangedType.ItemChanged)
                return;

            int selectedIndex = Host.itemListBox.SelectedIndex;
            // A value of -1 means nothing is selected, so there is no detail view to refresh.
            if (selectedIndex == -1)
                return;

            // With row 3 selected, a change at NewIndex 3 refreshes the view, while a change at 5
            // does nothing.
            if (Args.NewIndex == selectedIndex)
                Host.RefreshSelectedViewer();
        }
    }

    private sealed class RowBinding
    {
        public MainForm Owner;
        public DataRow Row;
        public Viewer Participant;

        internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The event may be raised on any thread, so the handler re-posts itself and the row
            // edits run on the UI thread; BeginInvoke returns without waiting for them.
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(() => OnPropertyChanged(sender, e)));
                return;
            }

            Console.WriteLine(e.PropertyName + " changed");
            string propertyName = e.PropertyName;
            if (propertyName == nameof(Viewer.LastActive))
            {
                Row["LastActive"] = Participant.LastActive;
            }
            else if (propertyName == nameof(Viewer.Present))
            {
                Row["SpokenLast30Minutes"] = Participant.Present;
            }
            else
            {
                // Any other property leaves the row untouched and also skips the counter below.
                return;
            }
            // This is reached only for LastActive or Present changes; a count of 4 becomes 5.
            Row["MessageCount"] = Row.Field<int>("MessageCount") + 1;
        }
    }

    private sealed class ViewerHolder
    {
        public Viewer Participant;

        internal bool IsSameVoice(VoiceProfileSnapshot snapshot)
        {
            return Participant.Voice == snapshot.AudioDevice;
        }
    }

    private sealed class VoiceMatcher
    {
        public VoiceProfile Record;

        internal bool MatchesSession(VoiceCommand command)
        {
            return command.Voice == Record.Id;
        }

        internal bool MatchesChannel(ChannelPointReward character)
        {
            return character.Voice == Record.Id;
        }

        internal bool MatchesParticipant(Viewer participant)
        {
            return participant.Voice == Record.Id;
        }
    }

    /// <summary>
    /// The first three tests compare against Id, while the device test compares against the
    /// selected item's profile device instead.
    /// </summary>
    private sealed class SelectionState
    {
        public Guid Id;
        public VoiceProfileListItem Context;

        internal bool MatchesCommandVoice(VoiceCommand command)
        {
            return command.Voice == Id;
        }

        internal bool MatchesChannelVoice(ChannelPointReward character)
        {
            return character.Voice == Id;
        }

        internal bool MatchesParticipantVoice(Viewer participant)
        {
            return participant.Voice == Id;
        }

        internal bool MatchesDeviceVoice(AudioDevice device)
        {
            return device.Identifier == Context.Profile.AudioDevice;
        }
    }

    private sealed class EventRelay
    {
        public MainForm Owner;
        public bool IsCollapsed;
        public UpdateForm Dialog;

        internal void SetStatus(string text)
        {
            // Invoke blocks the calling thread until the UI thread has run this whole block.
            Owner.Invoke(new Action(() =>
            {
                Owner.AddLogEntry("Updater", "Update available: " + text, null);
                Log.Information("Update available: " + text);

                // Removing the earlier label first keeps at most one update label on the tool
                // strip when several updates are reported.
                if (Owner.updateLabel != null)
                    Owner.toolStrip.Items.Remove(Owner.updateLabel);

                Owner.updateLabel = new ToolStripLabel("Update " + text);
                Owner.updateLabel.Alignment = ToolStripItemAlignment.Right;
                Owner.updateLabel.Padding = new Padding(0, 0, 10, 0);
                Owner.toolStrip.Items.Add(Owner.updateLabel);

                // ShowDialog blocks this UI callback, and through Invoke the check that disposes
                // the dialog, until the dialog closes, so the poll timer starts only afterwards.
                if (IsCollapsed)
                    Dialog.ShowDialog();

                // Start is called only when the timer is stopped.
                if (!Owner.updateCheckTimer.Enabled)
                    Owner.updateCheckTimer.Start();
            }));
        }
    }

    private sealed partial class CollectionChangeClosure
    {
        public NotifyCollectionChangedEventArgs Args;
        public MainForm Owner;
    }
}
