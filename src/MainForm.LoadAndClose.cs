/*
 * Builds the main window's state on load and tears it down on close. Loading fills the log tree
 * view with existing entries, then subscribes to later changes, applies the loaded state, starts
 * background work and connects to Streamlabs or StreamElements when their settings ask for it.
 * Closing stops the update timer, detaches the handlers on the log, speech engine and socket
 * client, stops speech, saves settings and releases resources. Helper methods rebind voice and
 * device combo boxes and size their drop-downs. A settings-change handler moves itself onto the UI
 * thread and copies changed values into the matching controls.
 */
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

public partial class MainForm : Form
{
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        InitializeForm();

        ConfigureTree(logTreeView, GetTreeOptions());

        foreach (var record in logEntries)
        {
            var node = new TreeNode(record.Description);

            // The node count is read before the add, so the node added at index 1, 3 and so on
            // gets defaultBackColor. For example, the first node is added at count 0 and keeps its
            // own color, and the second is added at count 1 and is recolored.
            node.BackColor = logTreeView.Nodes.Count % 2 == 1 ? defaultBackColor : node.BackColor;

            logTreeView.Nodes.Add(node);
            // Each call scrolls the tree, so the last entry ends up in view.
            node.EnsureVisible();
        }

        // This subscription comes after the loop, so the loop shows entries already present and
        // OnLogEntriesChanged shows only those added later.
        logEntries.CollectionChanged += OnLogEntriesChanged;

        // OnLoad already runs on the UI thread, so this Invoke runs ApplyLoadedState right away,
        // before the background task starts.
        Invoke(new Action(ApplyLoadedState));

        // The task is not awaited, so OnLoad goes on while LoadInBackgroundAsync runs on the
        // thread pool.
        Task.Run(new Func<Task>(LoadInBackgroundAsync));

        if (settings.streamlabs.AutoConnect)
        {
            Invoke(new Action(ConnectStreamlabs));
        }

        if (settings.streamElements.AutoConnect)
        {
            Invoke(new Action(ConnectStreamElements));
        }

        Task.Run(new Func<Task>(FinishLoadingAsync));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowUpdateLabel(object sender, string version)
    {
        // The old label is always removed, so repeated calls never stack labels. An empty or
        // whitespace version leaves no label shown.
        toolStrip.Items.Remove(updateLabel);

        if (!String.IsNullOrWhiteSpace(version))
        {
            updateLabel = new ToolStripLabel($"Update: v{version}");
            updateLabel.Alignment = ToolStripItemAlignment.Right;
            updateLabel.Padding = new Padding(0, 0, 10, 0);
            toolStrip.Items.Add(updateLabel);
        }
    }

    private void OnLogEntriesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // The closure carries the event args and the form to the UI thread. Invoke blocks the
        // raising thread until the nodes are added.
        var closure = new CollectionChangeClosure();
        closure.Args = e;
        closure.Owner = this;

        Invoke(new Action(closure.AddNewNodes));
    }

    #region Controls

    #region Twitch

    #region Accounts

    private void OnVoiceComboKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            comboBox.DroppedDown = false;
        }
    }

    private void RefreshVoiceOptions(ComboBox comboBox, Guid? voiceId)
    {
        var context = new RefreshContext();
        context.VoiceId = voiceId;

        // A new BindingContext gives each combo box its own position over the shared list. Without
        // it, combo boxes bound to the same list would share one selection.
        comboBox.BindingContext = new BindingContext();
        comboBox.DataSource = voiceOptions;

        // FindIndex returns -1 when no option has the voice, and an index of -1 clears the
        // selection.
        comboBox.SelectedIndex = voiceOptions.ToList().FindIndex(context.HasSameVoice);
    }

    private void ResetVoiceOptions(ComboBox comboBox)
    {
        comboBox.BindingContext = new BindingContext();
        comboBox.DataSource = voiceOptions;
    }

    private void ResetDeviceOptions(ComboBox comboBox)
    {
        comboBox.BindingContext = new BindingContext();
        comboBox.DataSource = availableDevices;
    }

    private void AdjustDropDownWidth(object sender, EventArgs e)
    {
        var comboBox = sender as ComboBox;

        var maxWidth = 0;

        foreach (var item in comboBox.Items)
        {
            var size = TextRenderer.MeasureText(comboBox.GetItemText(item), comboBox.Font);

            if (size.Width > maxWidth)
            {
                maxWidth = size.Width;
            }
        }

        // For example, a widest item of 180 px with a 17 px scroll bar gives a drop-down width of
        // 197.
        comboBox.DropDownWidth = maxWidth + SystemInformation.VerticalScrollBarWidth;
    }

    /// <summary>
    /// The sorted devices replace the content of sortedDevices. Connected devices sort before
    /// disconnected ones because false orders before true, then by display name.
    /// </summary>
    private void SortDevices(object sender, EventArgs e)
    {
        sortedDevices.Clear();

        sortedDevices.AddRange(deviceNotifier.Devices
            .OrderBy(DelegateCache.Instance.IsNotDisconnected)
            .ThenBy(DelegateCache.Instance.GetDisplayNameOf));
    }

    #endregion Accounts

    #endregion Twitch

    #region Update

    #region Save

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleFormClosing(object sender, FormClosingEventArgs e)
    {
        Serilog.Log.Warning(Module.p<string>(130616031));

        // The timer is stopped and its handler removed only when it is running.
        if (updateCheckTimer.Enabled)
        {
            updateCheckTimer.Stop();
            updateCheckTimer.Elapsed -= OnUpdateCheckTimerElapsed;
        }

        logEntries.CollectionChanged -= OnLogEntriesChanged;

        UnwireEvents();

        speechEngine.SpeechStarted -= RemoveFromQueueList;
        speechEngine.SpeechPlayed -= AddToSpokenHistory;
        speechEngine.SpeechFailed -= LogVoiceMessage;
        speechEngine.SpeechStopped -= AddToQueueList;
        speechEngine.StateChanged -= OnStateChanged;
        speechEngine.ErrorOccurred -= LogMessage;

        eventSocketClient.LogMessage -= LogPair;

        // Speech stops only after every handler is detached, so queue and history handlers do not
        // run during shutdown.
        StopSpeech();

        SaveSettings();
        ReleaseResources();
    }

    #endregion Save

    #endregion Update

    #region Modules

    #region Description

    private void OnVoiceOptionsChanged(object sender, EventArgs e)
    {
        RefreshVoiceLists();
    }

    #endregion Description

    #region Behaviours

    #region Control

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var handler = new PropertyChangedHandler();
        handler.Owner = this;
        handler.Sender = sender;
        handler.ChangedArgs = e;

        // The handler object carries the sender and args to the UI thread. The return makes sure
        // this call never touches controls from another thread.
        if (InvokeRequired)
        {
            Invoke(new Action(handler.RaisePropertyChanged));
            return;
        }

        // Each branch compares the name against a string from Module and copies only that one
        // setting into its control.
        if (handler.ChangedArgs.PropertyName == Module.r<string>(1532072800))
        {
            enabledCheckBox3.Checked = settings.Enabled;
        }
        else if (handler.ChangedArgs.PropertyName == Module.s<string>(-182589466))
        {
            stickyCheckBox.Checked = settings.StickyRandomVoice;
        }
        else if (handler.ChangedArgs.PropertyName == Module.p<string>(1412859453))
        {
            presetComboBox.SelectedIndex = ignoredProfileChoices.ToList().FindIndex(handler.MatchesIgnoredVoice);
        }
        else if (handler.ChangedArgs.PropertyName == Module.r<string>(-764680197))
        {
            speakCheckBox.Checked = settings.events.Speak;
        }
        else if (handler.ChangedArgs.PropertyName == Module.t<string>(1359618273))
        {
            // Each check box mirrors one flag of Permissions, so a combined value checks several
            // boxes at once.
            moderatorCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Moderator);
            regularCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Regular);
            viewerCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Viewer);
            subscriberCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Subscriber);
            vipCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Vip);
        }
    }

    #endregion Control

    #endregion Behaviours

    #endregion Modules

    #endregion Controls
}
