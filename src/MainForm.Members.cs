using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Speaker.Enums;
using Timer = System.Windows.Forms.Timer;

// Members the other MainForm files use and none declares: the constructor's fields, the state the
// handlers share, and the methods called under a name no file gives a body.
public partial class MainForm : Form
{
    private readonly IServiceProvider serviceProvider;
    private readonly TokenStore tokenStore;
    private readonly ProfileRepository profileRepository;
    private readonly NotificationService notificationService;
    private readonly VoiceHistoryStore pastVoiceStore;
    private readonly UsageTracker usageTracker;
    private readonly EventSocketClient eventSocketClient;
    private readonly TipSpeakerClient tipSpeakerClient;
    private readonly DeviceFormResolver serviceResolver;
    private readonly SpeakerWebSocketServer webSocketServer;

    private static Color defaultBackColor;
    private static Random random;

    private BindingList<AudioDevice> availableDevices;
    private Dictionary<VoiceType, Button> engineButtons;
    private bool isKeyHandling;
    private ReplaceRuleListItem selectedEntry;
    private int pollCountdown;
    private bool pollTimerRunning;
    private bool retryTimerRunning;
    private Timer pollTimer;
    private Timer retryTimer;
    private Timer refreshTimer;
    private Timer pollTimer3;
    private DataTable viewersTable;
    private DataView viewersView;
    private ToolStripLabel updateLabel;
    private IgnoreProfile selectedProfile;
    private DeviceForm deviceForm;
    private string lastInputText;
    private NotifyIcon trayIcon;

    private void InitializeTray()
    {
        trayIcon = new NotifyIcon(components);
        trayIcon.Icon = Icon;
        trayIcon.Text = AppBootstrap.AppName;
        trayIcon.ContextMenuStrip = trayContextMenu;
        trayIcon.Visible = true;
    }

    private void InitializeTabs()
    {
        InitializeInstancePanel();
    }

    private void LoadSpeakers()
    {
        InitializeViewerList();
    }

    private void InitializeForm()
    {
        OnShown_Chat();
        OnShown_Monitor();
    }

    // The bodies of the next calls are not in the source, and nothing in it says what they did
    // beyond what the constructor and OnLoad do inline.
    private void LoadWindowState()
    {
    }

    // The default and highlight voice boxes select from the profiles, so the settings are bound
    // once the profiles are listed.
    private void LoadProfiles()
    {
        BindSettings();
    }

    private void LoadCommands()
    {
    }

    private void ApplyLoadedState()
    {
    }

    private Task LoadInBackgroundAsync() => ConnectAsync(true);

    // A kept Twitch token signs in at start; with none, nothing starts until the sign-in button.
    private Task FinishLoadingAsync() => connectionManager.SignInAsync(true);

    private void ResetSession()
    {
    }

    private void LoadNextEntry()
    {
    }

    private void StartRefreshTimer()
    {
    }

    private void ShowStatusMessage(object sender, EventArgs e)
    {
    }

    private void ShowConnectedMessage(object sender, EventArgs e)
    {
    }

    private void ShowPausedMessage(object sender, EventArgs e)
    {
    }

    private void ShowResourceMessage(object sender, EventArgs e)
    {
    }

    private void OnAllowedEmotesMouseUp(object sender, MouseEventArgs e)
    {
    }

    // The log is a flat list of rows.
    private static bool GetTreeOptions() => false;

    private static void ConfigureTree(TreeView tree, bool showLines)
    {
        tree.ShowLines = tree.ShowRootLines = tree.ShowPlusMinus = showLines;
        tree.FullRowSelect = !showLines;
    }

    private void OnUpdateCheckTimerElapsed(object sender, System.Timers.ElapsedEventArgs e) => ConnectInBackground();

    private void ConnectStreamlabs() => StartSession();

    private void ConnectStreamElements() => _ = tipSpeakerClient.ConnectAsync();

    private void StopSpeech() => speechEngine.Stop();

    private void SaveSettings()
    {
        settings.Save();
        // The profile edits (names, voices, devices, deletions) are written with the settings, and
        // the viewers with what was set for them (ignored, nickname, voice...).
        profileRepository.Save();
        viewerCache.Save();
    }

    private void ReleaseResources()
    {
        OnClosing_Chat();
        OnClosing_Monitor();
        connectionManager.Shutdown();
        // The drain waits for the speech thread, which may itself be waiting on this window.
        Task.Run(speechEngine.ShutdownBackendAsync);
        webSocketServer.StopServer();
        trayIcon.Visible = false;
    }

    private void OnClosing(object sender, EventArgs e) => Invoke(new Action(EnableClose));

    private void OnStopClicked(object sender, EventArgs e) => speechEngine.Stop();

    private void OnFormDisposing(object sender, EventArgs e) => Close();

    private void OnExitClicked(object sender, EventArgs e) => Application.Exit();

    private void CancelButton2_Click(object sender, EventArgs e) => ToggleConnection();

    private void OnSpeakClick(object sender, EventArgs e) => ToggleSpeaking();

    private void OnStartClick(object sender, EventArgs e) => StartSession();

    private void OnNewInstanceIdClick(object sender, EventArgs e) => RegenerateInstanceId();

    private void OnToggleAllaVelClick(object sender, EventArgs e) => SaveAllaVelCredentials();

    private void OnToggleWelderiaClick(object sender, EventArgs e) => SaveWelderiaCredentials();

    private void OnToggleMideMexClick(object sender, EventArgs e) => mideMexSaveButton_Click(sender, e);

    private void OnToggleTtsMonsterClick(object sender, EventArgs e) => ttsMonsterSaveButton_Click(sender, e);

    private void WriteLog(string message) => AddLogEntry(string.Empty, message);

    private void RemoveUserItem(RewardListItem item, bool update)
    {
        item.ReleaseVoice();
        item.DetachReward();
        itemList.Items.Remove(item);
    }

    private void OnNicknameTextChanged(object sender, EventArgs e)
    {
        var viewer = GetSelectedViewer();
        if (viewer != null)
            viewerCache.SetNickname(viewer, nicknameTextBox.Text);
    }

    private void SetTTSButtonInfo(State state)
    {
        if (state == State.Waiting)
            SetSpeakReady();
        else if (state == State.Paused)
            SetSpeakPaused();
        else if (state == State.Speaking)
            SetSpeaking();
        else if (state == State.Error)
            ShowSpeakFailed();
    }

    private void OnDeviceSelected(object sender, EventArgs e)
    {
        if (deviceComboBox.SelectedItem is AudioDevice device)
            settings.textToSpeech.DeviceGuid = device.Identifier;
    }

    private void OnRefreshClicked(object sender, EventArgs e) => RunProcessor(deviceNotifier);

    private void OnAllowedEmoteSelectionChanged(object sender, EventArgs e)
    {
        removeAllowedEmoteButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }

    private void OnAllowedEmoteTextChanged(object sender, EventArgs e)
    {
        addAllowedEmoteButton.Enabled = !string.IsNullOrWhiteSpace(allowedEmoteTextBox.Text);
    }

    private void OnAddAllowedEmote(object sender, EventArgs e)
    {
        var text = allowedEmoteTextBox.Text;
        if (string.IsNullOrWhiteSpace(text))
            return;
        allowedEmotesListBox.Items.Add(text);
        settings.allowedEmotes.Add(text);
        settings.Save();
        allowedEmoteTextBox.Text = string.Empty;
        addAllowedEmoteButton.Enabled = false;
    }

    private void OnRemoveAllowedEmote(object sender, EventArgs e)
    {
        if (allowedEmotesListBox.SelectedIndex < 0)
            return;
        var text = allowedEmotesListBox.SelectedItem as string;
        allowedEmotesListBox.Items.Remove(text);
        settings.allowedEmotes.Remove(text);
        settings.Save();
    }

    private void OnWelderiaUsernameChanged(object sender, EventArgs e) => settings.textToSpeech.WelderiaUsername = ((TextBox)sender).Text;

    private void OnWelderiaPasswordChanged(object sender, EventArgs e) => settings.textToSpeech.WelderiaPassword = ((TextBox)sender).Text;

    private void OnAllaVelUsernameChanged(object sender, EventArgs e) => settings.textToSpeech.AllaVelUsername = ((TextBox)sender).Text;

    private void OnAllaVelPasswordChanged(object sender, EventArgs e) => settings.textToSpeech.AllaVelPassword = ((TextBox)sender).Text;

    private void OnMideMexClientChanged(object sender, EventArgs e) => settings.textToSpeech.MideMexClient = ((TextBox)sender).Text;

    private void OnMideMexSecretChanged(object sender, EventArgs e) => settings.textToSpeech.MideMexSecret = ((TextBox)sender).Text;

    private void OnTtsMonsterUserIdChanged(object sender, EventArgs e) => settings.textToSpeech.TtsMonsterUserId = ((TextBox)sender).Text;

    private void OnTtsMonsterApiKeyChanged(object sender, EventArgs e) => settings.textToSpeech.TtsMonsterApiKey = ((TextBox)sender).Text;

    private void OnMinimumQualityChanged(object sender, EventArgs e)
    {
        if (int.TryParse(((TextBox)sender).Text, out var quality))
            settings.textToSpeech.MideMexMinimumQuality = quality;
    }

    [AsyncStateMachine(typeof(ConnectStateMachine))]
    private Task ConnectAsync(bool forceReload)
    {
        ConnectStateMachine stateMachine = default(ConnectStateMachine);
        stateMachine.Builder = AsyncTaskMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.ForceReload = forceReload;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }

    private sealed partial class ItemsHolder
    {
        public MainForm Host;
        public IList<Viewer> Items;
    }

    private sealed class ItemAddedContext
    {
        public MainForm Host;
        public Viewer Item;

        internal void RunLocked()
        {
            lock (Host.refreshLock)
            {
                Host.BindViewerRow(Item);
            }
        }
    }

    private sealed class LoadedClosure
    {
        public MainForm Host;
        public ConnectionHandler.ReconnectArgs Options;

        internal void RunTimerSetup()
        {
            Host.StopPollTimer();
            if (!Options.WillRetry)
                return;
            Host.pollTimerRunning = true;
            Host.pollCountdown = Options.RetrySeconds;
            Host.pollTimer = new Timer();
            Host.pollTimer.Interval = 1000;
            Host.pollTimer.Tick += Host.OnPollTimerTick;
            Host.pollTimer.Start();
        }
    }

    private sealed class DataChangedContext
    {
        public MainForm Host;
        public ConnectionHandler.ReconnectArgs Args;

        internal void RunStatusTimerSetup()
        {
            Host.StopRetryTimer();
            // As the chat's other button (SelectionContext): a countdown while a retry waits,
            // otherwise ready to connect again.
            if (Args.WillRetry)
            {
                Host.retryTimerRunning = true;
                Host.tickCount = Args.RetrySeconds;
                Host.retryTimer = new Timer();
                Host.retryTimer.Interval = 1000;
                Host.retryTimer.Tick += Host.OnRetryTimerTick;
                Host.retryTimer.Start();
            }
            else
                Host.connectButton.Text = Module.s<string>(-751999314);
            Host.connectButton.Enabled = Host.connectionManager.IsSignedIn;
        }
    }

    /// <summary>
    /// The cached delegates the device and voice lists sort and map with.
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();

        internal bool IsVoiceAbsent(AudioDevice device) => !device.Identifier.HasValue;

        internal bool HasVoiceValue(AudioDevice device) => device.Identifier.HasValue;

        internal bool IsNotEnabled(AudioDevice device) => !device.IsActive;

        internal string GetNameOf(AudioDevice device) => device.Name;

        internal bool IsVoiceMissing(AudioDevice device) => !device.Identifier.HasValue;

        internal bool HasVoiceSet(AudioDevice device) => device.Identifier.HasValue;

        internal bool IsNotActive(AudioDevice device) => !device.IsActive;

        internal string GetLabelOf(AudioDevice device) => device.Name;

        // Keyed so that connected devices (false) sort before disconnected ones.
        internal bool IsNotDisconnected(AudioDevice device) => !device.IsActive;

        internal string GetDisplayNameOf(AudioDevice device) => device.Name;

        internal TreeNode GetCommandNode(VoiceCommand command) => new TreeNode(command.Command);

        internal TreeNode GetNameNode(ChannelPointReward character) => new TreeNode(character.Name);

        internal TreeNode GetItemNode(Viewer viewer) => new TreeNode(viewer.Display);
    }
}
