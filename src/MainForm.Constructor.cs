/*
 * Builds the main window and wires it to the speech engine, the profile repository, the
 * audio-device notifier and the settings object, then fills every tab's controls from the saved
 * settings. The constructor stores its injected services and subscribes engine and repository
 * events before loading the data those events would change. Control values are mostly filled in
 * before their change handlers are attached, so the initial assignments do not write back to
 * settings. The binding lists declared here are the data sources for the queue, history, voice and
 * device lists. The update timer is only configured here and left stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Serilog;
using Serilog.Events;
using Speaker.Enums;
using Timer = System.Timers.Timer;

public partial class MainForm : Form
{
    private int retryCount = 5;
    private int retryLimit = 5;
    private int tickCount = 5;
    private int tickLimit = 5;
    private object stateLock = new object();
    private object eventLock = new object();
    private List<object> voiceNameOptions = new List<object>();
    private List<AudioDevice> profileDevices = new List<AudioDevice>();
    private ObservableCollection<EventRecord> logEntries = new ObservableCollection<EventRecord>();
    private object refreshLock = new object();
    /// <summary>
    /// Voice choices shared by the voice and speaker combo boxes. Index 0 is the synthetic Default
    /// entry added in the constructor, so profile entries sit one place later than in profileList.
    /// </summary>
    private BindingList<VoiceProfileSnapshot> voiceOptions = new BindingList<VoiceProfileSnapshot>();
    private BindingList<VoiceType> enabledVoiceTypes = new BindingList<VoiceType>();
    private List<AudioDevice> sortedDevices = new List<AudioDevice>();
    private BindingList<SpeechRequest> messageQueue = new BindingList<SpeechRequest>();
    private BindingList<EventDetails> spokenHistory = new BindingList<EventDetails>();
    private Timer updateCheckTimer = new Timer();
    private object timerLock = new object();
    private BindingList<IgnoreProfileItem> ignoredProfileChoices = new BindingList<IgnoreProfileItem>();

    /// <summary>
    /// Tells the JIT never to inline this constructor, so it keeps its own stack frame.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public MainForm(IServiceProvider serviceProvider,
                    BotSettings settings,
                    TokenStore tokenStore,
                    ViewerCache viewerCache,
                    ProfileRepository profileRepository,
                    NotificationService notificationService,
                    VoiceHistoryStore voiceHistoryStore,
                    UsageTracker usageTracker,
                    SpeechEngine speechEngine,
                    ConnectionHandler connectionHandler,
                    EventSocketClient eventSocketClient,
                    AudioDeviceNotifier downloadService,
                    TipSpeakerClient tipSpeakerClient,
                    DeviceFormResolver serviceResolver,
                    SpeakerWebSocketServer session)
    {
        // Must run first: every control touched below is created by the designer code.
        InitializeComponent();

        this.serviceProvider = serviceProvider;
        this.settings = settings;
        this.tokenStore = tokenStore;
        this.viewerCache = viewerCache;
        this.profileRepository = profileRepository;
        this.notificationService = notificationService;
        pastVoiceStore = voiceHistoryStore;
        this.usageTracker = usageTracker;
        this.speechEngine = speechEngine;
        connectionManager = connectionHandler;
        this.eventSocketClient = eventSocketClient;
        deviceNotifier = downloadService;
        this.tipSpeakerClient = tipSpeakerClient;
        this.serviceResolver = serviceResolver;
        webSocketServer = session;

        // Format indexes put the version before the instance name, e.g. AppName, 2.0 and "Main"
        // give "AppName 2.0 - Main".
        this.Text = string.Format("{0} {2} - {1}", AppBootstrap.AppName, settings.InstanceName, AppBootstrap.CurrentVersion);
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        // The list offers only these three levels. The saved level is selected before
        // SelectedIndexChanged is hooked, so restoring it does not call OnLogLevelChanged.
        logLevelComboBox.Items.Add(LogEventLevel.Information);
        logLevelComboBox.Items.Add(LogEventLevel.Debug);
        logLevelComboBox.Items.Add(LogEventLevel.Verbose);
        logLevelComboBox.SelectedItem = settings.LogLevel;
        logLevelComboBox.SelectedIndexChanged += OnLogLevelChanged;
        categoryComboBox.SelectedIndex = 0;

        // Only detaches the page from the tab strip. The page object still exists and can be added
        // back later.
        mainTabControl.TabPages.Remove(hiddenTabPage);

        settings.PropertyChanged += OnSettingsPropertyChanged;

        // Binding the lists here means later changes to messageQueue and spokenHistory appear in
        // the list boxes without further code.
        queueListBox.DataSource = messageQueue;
        spokenHistoryListBox.DataSource = spokenHistory;
        Log.Debug("Initializing speech engine");
        // Engine events are hooked before InitializeEngines so that anything the engine raises
        // while starting up already reaches these handlers.
        speechEngine.SpeechStarted += RemoveFromQueueList;
        speechEngine.SpeechPlayed += AddToSpokenHistory;
        speechEngine.SpeechFailed += LogVoiceMessage;
        speechEngine.SpeechStopped += AddToQueueList;

        speechEngine.StateChanged += OnStateChanged;
        speechEngine.ErrorOccurred += LogMessage;

        speechEngine.InitializeEngines();
        LoadWindowState();

        WireEvents();

        InitializeTray();

        InitializeTabs();
        InitializeBindings();

        Log.Debug("Loading profiles");
        // The Default entry has no audio device, which callers can read as "use the normal
        // output".
        voiceOptions.Add(new VoiceProfileSnapshot
        {
            Name = "Default",
            AudioDevice = null
        });
        foreach (var profile in profileRepository.Profiles)
        {
            // Each profile is added both to voiceOptions and to profileList, so the two stay in
            // the same order apart from the leading Default entry.
            voiceOptions.Add(new VoiceProfileSnapshot(profile));
            profileList.Items.Add(new VoiceProfileListItem(profile));
        }
        // Profiles added or removed after this point reach the lists only through these handlers.
        // The loop above covers only the ones already loaded.
        profileRepository.ProfileAdded += OnProfileAdded;
        profileRepository.ProfileRemoved += RemoveVoiceOption;
        InitializeAlerts();
        LoadProfiles();
        LoadCommands();

        // Items are collected first and added in one AddRange call rather than one at a time.
        var commandItems = new List<VoiceCommandListItem>();
        foreach (var command in settings.customCommands.Commands)
        {
            commandItems.Add(new VoiceCommandListItem(command));
        }
        voiceList.Items.AddRange(commandItems.ToArray());

        // Each checkbox keeps its role in Tag, and its checked state comes from whether the saved
        // permission flags contain that role. For example, flags of Moderator|Vip check only those
        // two boxes.
        commandModeratorCheckBox.Tag = UserRole.Moderator;
        commandSubscriberCheckBox.Tag = UserRole.Subscriber;
        commandVipCheckBox.Tag = UserRole.Vip;
        commandRegularCheckBox.Tag = UserRole.Regular;
        commandViewerCheckBox.Tag = UserRole.Viewer;
        commandModeratorCheckBox.Checked = settings.customCommands.Permissions.HasFlag(UserRole.Moderator);
        commandSubscriberCheckBox.Checked = settings.customCommands.Permissions.HasFlag(UserRole.Subscriber);
        commandVipCheckBox.Checked = settings.customCommands.Permissions.HasFlag(UserRole.Vip);
        commandRegularCheckBox.Checked = settings.customCommands.Permissions.HasFlag(UserRole.Regular);
        commandViewerCheckBox.Checked = settings.customCommands.Permissions.HasFlag(UserRole.Viewer);

        // Filled before SelectedIndexChanged is attached, so the initial selection does not run
        // OnVoiceComboSelectionChanged.
        ResetVoiceOptions(voiceComboBox);
        voiceComboBox.KeyDown += OnVoiceComboKeyDown;
        voiceComboBox.DropDown += AdjustDropDownWidth;
        voiceComboBox.SelectedIndexChanged += OnVoiceComboSelectionChanged;

        // Credentials are copied into the boxes before any TextChanged handler is attached below,
        // so loading them does not trigger the save handlers.
        awsAccessKeyBox.Text = settings.textToSpeech.AwsAccessKeyId;
        awsSecretKeyBox.Text = settings.textToSpeech.AwsSecretAccessKey;
        configPathTextBox.Text = settings.textToSpeech.GoogleJsonConfig;
        serviceFileBox.Text = settings.textToSpeech.WatsonServiceFile;
        secretTextBox.Text = settings.textToSpeech.AzureSubscriptionKey;
        azureRegionBox.Text = settings.textToSpeech.AzureServiceRegion;
        welderiaUsernameBox.Text = settings.textToSpeech.WelderiaUsername;
        welderiaPasswordBox.Text = settings.textToSpeech.WelderiaPassword;
        allaVelUsernameBox.Text = settings.textToSpeech.AllaVelUsername;
        allaVelPasswordBox.Text = settings.textToSpeech.AllaVelPassword;
        mideMexClientIdBox.Text = settings.textToSpeech.MideMexClient;
        mideMexSecretBox.Text = settings.textToSpeech.MideMexSecret;
        // The saved number is shown as text, and the box's input is later filtered by
        // FilterDigitKeys on KeyPress.
        minimumQualityBox.Text = settings.textToSpeech.MideMexMinimumQuality.ToString();

        toggleAllaVelButton.Click += OnToggleAllaVelClick;
        welderiaUsernameBox.TextChanged += OnWelderiaUsernameChanged;
        welderiaPasswordBox.TextChanged += OnWelderiaPasswordChanged;
        toggleTtsMonsterButton.Click += OnToggleTtsMonsterClick;
        allaVelUsernameBox.TextChanged += OnAllaVelUsernameChanged;
        allaVelPasswordBox.TextChanged += OnAllaVelPasswordChanged;
        toggleMideMexButton.Click += OnToggleMideMexClick;
        mideMexClientIdBox.TextChanged += OnMideMexClientChanged;
        mideMexSecretBox.TextChanged += OnMideMexSecretChanged;
        minimumQualityBox.KeyPress += FilterDigitKeys;
        minimumQualityBox.TextChanged += OnMinimumQualityChanged;
        toggleWelderiaButton.Click += OnToggleWelderiaClick;
        ttsMonsterUserIdBox.TextChanged += OnTtsMonsterUserIdChanged;
        ttsMonsterApiKeyBox.TextChanged += OnTtsMonsterApiKeyChanged;

        // These subscriptions follow Initialize() above, so an Initialized or VoiceOptionsChanged
        // event raised during that call does not reach these handlers.
        speechEngine.VoiceOptionsChanged += OnVoiceOptionsChanged;
        speechEngine.Initialized += InitializeVoices;
        // Calling the handler directly fills the ignored-voice lists before the engine has raised
        // any event.
        OnVoiceOptionsChanged(null, EventArgs.Empty);

        // Maps each of the nine engine types to its settings button, so code can find a button by
        // VoiceType. A repeated key here would throw when the dictionary is built.
        engineButtons = new Dictionary<VoiceType, Button>
        {
            { VoiceType.SAPI5, windowsEngineButton },
            { VoiceType.AmazonPolly, amazonEngineButton },
            { VoiceType.Google, googleEngineButton },
            { VoiceType.Watson, watsonEngineButton },
            { VoiceType.MicrosoftAzure, azureEngineButton },
            { VoiceType.WelderiaCloud, welderiaEngineButton },
            { VoiceType.CereVoiceCloud, allaVelEngineButton },
            { VoiceType.MideMex, mideMexEngineButton },
            { VoiceType.TtsMonster, ttsMonsterEngineButton }
        };

        // The binding list wraps sortedDevices without copying it, so the devices added to
        // sortedDevices on the next line show through availableDevices. Replacing sortedDevices with a
        // new list would leave the combo box bound to the old one.
        availableDevices = new BindingList<AudioDevice>(sortedDevices);
        // Devices are ordered first by the IsNotDisconnected key and then by display name.
        // SortDevices keeps the list up to date when the notifier reports changes.
        sortedDevices.AddRange(deviceNotifier.Devices.OrderBy(DelegateCache.Instance.IsNotDisconnected).ThenBy(DelegateCache.Instance.GetDisplayNameOf));
        deviceNotifier.DevicesChanged += SortDevices;
        ResetDeviceOptions(deviceComboBox);
        // Run once directly with a null sender before the Refresh button's Click is wired at the
        // end of this block. The handler must therefore not depend on sender.
        OnRefreshClicked(null, EventArgs.Empty);

        // A saved device that is no longer present gives -1, so selection falls back to the first
        // entry; an empty list keeps -1, no selection.
        var index = sortedDevices.FindIndex(IsSelectedDevice);
        if (index < 0 && sortedDevices.Count > 0) index = 0;
        // Set before OnDeviceSelected is attached, so restoring the saved device does not save it
        // again. For example, with three devices and the saved one missing, index becomes 0 and
        // the first device is shown.
        deviceComboBox.SelectedIndex = index;
        deviceComboBox.SelectedIndexChanged += OnDeviceSelected;
        deviceComboBox.DropDown += AdjustDropDownWidth;
        refreshButton.Click += OnRefreshClicked;

        // One RewardListItem per saved channel-point reward, in the saved order.
        foreach (var reward in settings.channelPoints.Rewards)
        {
            itemList.Items.Add(new RewardListItem(reward));
        }

        // Uses the same voice list as voiceComboBox and follows the same order: fill first, then
        // attach the handlers.
        ResetVoiceOptions(speakerComboBox);
        speakerComboBox.KeyDown += OnVoiceComboKeyDown;
        speakerComboBox.DropDown += AdjustDropDownWidth;
        speakerComboBox.SelectedIndexChanged += SpeakerComboBox_SelectedIndexChanged;

        // These loaders run after the combo boxes and device list are filled, so they can select
        // among entries that already exist.
        LoadSpeakers();
        PopulateControls();
        LoadProfileItems();
        InitializeControls();

        // Volume is stored as a fraction and shown as a percentage. 0.5 becomes 50, and any
        // remaining fraction is truncated toward zero by the int cast.
        volumeSlider.Value = (int)(settings.Volume * 100f);

        stopMenuItem.Click += OnStopClicked;
        // The window menu and the tray menu share the same Stop and Show handlers.
        showMenuItem.Click += EnsureDeviceFormShown;
        trayStopMenuItem.Click += OnStopClicked;
        trayShowMenuItem.Click += EnsureDeviceFormShown;
        closeMenuItem.Click += OnFormDisposing;
        exitMenuItem.Click += OnExitClicked;
        statusMenuItem.Click += ShowStatusMessage;
        connectedMenuItem.Click += ShowConnectedMessage;
        pausedMenuItem.Click += ShowPausedMessage;
        resourcesMenuItem.Click += ShowResourceMessage;

        // Configured but left disabled; Interval is 12 hours, 43,200,000 ms. Elapsed on a
        // System.Timers.Timer runs on a thread-pool thread unless a SynchronizingObject is set, so
        // its handler cannot touch controls directly.
        updateCheckTimer.Enabled = false;
        updateCheckTimer.Interval = TimeSpan.FromHours(12).TotalMilliseconds;
        updateCheckTimer.Elapsed += OnUpdateCheckTimerElapsed;
    }
}
