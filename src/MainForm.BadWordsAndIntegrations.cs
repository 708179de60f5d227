/*
 * Event handlers for the main window that keep the filtered-word list, the filter mode and the
 * auto-connect options in the settings object, and save it after list, filter-mode and stop
 * changes. Three groups are each wired up by an OnShown_ method and partly unwired by the matching
 * OnClosing_ method: the chat client, the sign-in manager and the event socket client. Client
 * events can arrive off the UI thread, so every client handler passes a status update to Invoke
 * instead of touching controls directly. In each OnShown_ method, checkboxes and the token box are
 * filled from settings before their change handlers are attached, so loading values does not write
 * them straight back.
 */
using Serilog;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
    #region Bad words

    /// <summary>
    /// The word is stored as typed, with no trimming or duplicate check. The list box and
    /// settings.badWords are both updated so the display and the saved list stay in step. The add
    /// button is disabled again until new text is entered.
    /// </summary>
    private void addWordButton_Click(object sender, EventArgs e)
    {
        string word = textBoxWord.Text;
        if (string.IsNullOrEmpty(word))
            return;

        badWordsListBox.Items.Add(word);
        settings.badWords.Add(word);
        settings.Save();
        textBoxWord.Text = string.Empty;
        addWordButton.Enabled = false;
    }

    private void deleteWordButton_Click(object sender, EventArgs e)
    {
        // A SelectedIndex of -1 means nothing is selected, so there is nothing to remove.
        if (badWordsListBox.SelectedIndex < 0)
            return;

        var word = badWordsListBox.SelectedItem as string;
        badWordsListBox.Items.Remove(word);
        settings.badWords.Remove(word);
        settings.Save();
        // Clearing the selection raises badWordsListBox_SelectedIndexChanged, which disables the
        // delete button.
        badWordsListBox.SelectedItem = null;
    }

    #endregion

    #region ComboBox

    private void comboBadWordFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The combo box position is cast straight to the enum, so the item order must match the
        // UrlFilterMode values: index 0 maps to the enum member with value 0.
        settings.BadWordFilter = (UrlFilterMode)((ComboBox)sender).SelectedIndex;
        settings.Save();
    }

    private void badWordsListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        deleteWordButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }

    #endregion

    #region Chat

    public void OnShown_Chat()
    {
        tipSpeakerClient.MessageReceived += OnChatMessageReceived;
        tipSpeakerClient.Connected += OnChatConnected;
        tipSpeakerClient.Left += OnChatLeft;
        tipSpeakerClient.Reconnecting += OnChatReconnecting;
        tipSpeakerClient.Joined += OnChatJoined;
        tipSpeakerClient.Disconnected += OnChatDisconnected;
        tipSpeakerClient.LogReceived += LogPair;

        // Set before the CheckedChanged handlers below are attached, so loading these values does
        // not go through the handlers.
        checkBoxChatAutoConnect.Checked = settings.streamElements.AutoConnect;
        checkBoxChatAutoReconnect.Checked = settings.streamElements.AutoReconnect;

        stopButton.Click += OnStopClick;
        speakButton.Click += OnSpeakClick;
        checkBoxChatAutoConnect.CheckedChanged += OnAutoConnectCheckBoxCheckedChanged;
        checkBoxChatAutoReconnect.CheckedChanged += OnAutoReconnectCheckBoxCheckedChanged;
    }

    public void OnClosing_Chat()
    {
        tipSpeakerClient.MessageReceived -= OnChatMessageReceived;
        tipSpeakerClient.Connected -= OnChatConnected;
        tipSpeakerClient.Joined -= OnChatJoined;
        tipSpeakerClient.Disconnected -= OnChatDisconnected;
        tipSpeakerClient.Left -= OnChatLeft;
        tipSpeakerClient.Reconnecting -= OnChatReconnecting;
        tipSpeakerClient.LogReceived -= LogPair;
    }

    /// <summary>
    /// Invoke runs the update on the UI thread and blocks the client's thread until it finishes.
    /// </summary>
    private void OnChatMessageReceived(object sender, EventArgs e)
    {
        Invoke(new Action(SetSpeaking));
    }

    private void OnChatConnected(object sender, EventArgs e)
    {
        Invoke(new Action(SetSpeakBusy));
    }

    private void OnChatLeft(object sender, EventArgs e)
    {
        Invoke(new Action(ShowSpeakFailed));
    }

    private void OnChatReconnecting(object sender, EventArgs e)
    {
        Invoke(new Action(SetSpeakPaused));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnChatDisconnected(object sender, EventArgs e)
    {
        Log.Information(Module.q<string>(1285028433));
        Invoke(new Action(SetSpeakStopped));
    }

    private void OnChatJoined(object sender, EventArgs e)
    {
        Invoke(new Action(SetSpeakReady));
    }

    /// <summary>
    /// Only the in-memory settings change here; it reaches disk at the next Save, such as the one
    /// in OnStopClick.
    /// </summary>
    private void OnAutoConnectCheckBoxCheckedChanged(object sender, EventArgs e)
    {
        settings.streamElements.AutoConnect = ((CheckBox)sender).Checked;
    }

    private void OnAutoReconnectCheckBoxCheckedChanged(object sender, EventArgs e)
    {
        settings.streamElements.AutoReconnect = ((CheckBox)sender).Checked;
        // Turning auto-reconnect off also cancels a reconnect that is already pending.
        if (!settings.streamElements.AutoReconnect)
            tipSpeakerClient.CancelReconnect();
    }

    private void OnStopClick(object sender, EventArgs e)
    {
        // Returns early when the client is already stopped, so Stop and Save run only for a live
        // client.
        if (tipSpeakerClient.IsStopped)
            return;

        tipSpeakerClient.Stop();
        settings.Save();
    }

    #endregion

    #region Session

    public void OnShown_Session()
    {
        connectionManager.SignedIn += OnProfileLoaded;
        connectionManager.Failed += OnSessionMessageReceived;
        pictureBoxLogo.Image = LocalizedResources.ProfileImagePlaceholder;
        pictureBoxLogo.Refresh();

        labelTitle.Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold);
        replayButton.Click += OnReplayButtonClick;
        buttonSignIn.Click += OnSignInClick;
    }

    private void OnSessionMessageReceived(object sender, NoticeArgs e)
    {
        Log.Error(e.Message);
        // The message box is shown on the calling thread; only the re-enabling of the replay
        // button goes through Invoke.
        MessageBox.Show(e.Message, e.Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        Invoke(new Action(EnableReplay));
    }

    public void OnClosing_Session()
    {
        connectionManager.SignedIn -= OnProfileLoaded;
        connectionManager.Failed -= OnSessionMessageReceived;
    }

    private void OnProfileLoaded(object sender, TwitchAccount e)
    {
        // The updater carries this form and the signed-in account, so UpdatePreview can run on the
        // UI thread with no extra arguments.
        var updater = new PreviewUpdater();
        updater.Owner = this;
        updater.Profile = e;
        Invoke(new Action(updater.UpdatePreview));
    }

    private void OnSignInClick(object sender, EventArgs e)
    {
        // SignInAsync is started without being awaited, so this handler returns at once. A click
        // while already signed in does nothing.
        if (!connectionManager.IsSignedIn)
            connectionManager.SignInAsync(false);
    }

    #endregion

    #region Monitor

    public void OnShown_Monitor()
    {
        eventSocketClient.Connected += OnMonitorConnected;
        eventSocketClient.Disconnected += OnMonitorDisconnected;
        eventSocketClient.StateChanged += OnMonitorStateChanged;
        eventSocketClient.LogReceived += LogPair;

        checkBoxMonitorAutoConnect.Checked = settings.streamlabs.AutoConnect;
        checkBoxMonitorAutoReconnect.Checked = settings.streamlabs.AutoReconnect;

        // The stored token is copied into the box only when a session is found and its access
        // token is non-empty; otherwise the box keeps its current text.
        if (tokenStore.TryGetToken(KnownGuids.StreamlabsKey, out TwitchSession session) && !string.IsNullOrEmpty(session.AccessToken))
            textBoxToken.Text = session.AccessToken;

        // Attached after the prefill above, so loading the stored token does not raise
        // OnTokenTextChanged.
        textBoxToken.TextChanged += OnTokenTextChanged;

        startButton.Click += OnStartClick;
        checkBoxMonitorAutoConnect.CheckedChanged += OnMonitorAutoConnectCheckedChanged;
        checkBoxMonitorAutoReconnect.CheckedChanged += OnMonitorAutoReconnectCheckedChanged;
    }

    public void OnClosing_Monitor()
    {
        eventSocketClient.Connected -= OnMonitorConnected;
        eventSocketClient.Disconnected -= OnMonitorDisconnected;
        eventSocketClient.StateChanged -= OnMonitorStateChanged;
    }

    private void OnMonitorConnected(object sender, EventArgs e)
    {
        Invoke(new Action(SetStartRunning));
    }

    private void OnMonitorDisconnected(object sender, EventArgs e)
    {
        Invoke(new Action(SetStartReady));
    }

    private void OnMonitorStateChanged(object sender, EventArgs e)
    {
        // Any state change shows the busy state. A later Connected or Disconnected event then
        // switches to running or ready.
        Invoke(new Action(SetStartBusy));
    }

    private void OnMonitorAutoConnectCheckedChanged(object sender, EventArgs e)
    {
        settings.streamlabs.AutoConnect = ((CheckBox)sender).Checked;
    }

    private void OnMonitorAutoReconnectCheckedChanged(object sender, EventArgs e)
    {
        settings.streamlabs.AutoReconnect = ((CheckBox)sender).Checked;
        if (!settings.streamlabs.AutoReconnect)
            eventSocketClient.CancelReconnect();
    }

    #endregion
}
