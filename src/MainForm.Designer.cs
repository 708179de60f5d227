using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

// The window's controls, one per name the code uses, laid out on the tabs the code implies. The
// texts of the original layout are not in the source: each control shows its own name.
public partial class MainForm : Form
{
    private IContainer components;

    private ToolStrip toolStrip = new ToolStrip();
    private ToolStripDropDownButton speechDropDown = new ToolStripDropDownButton();
    private ToolStripMenuItem showMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem stopMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem statusMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem connectedMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem pausedMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem resourcesMenuItem = new ToolStripMenuItem();
    private ContextMenuStrip trayContextMenu = new ContextMenuStrip();
    private ToolStripMenuItem trayShowMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem trayStopMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem closeMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem exitMenuItem = new ToolStripMenuItem();
    private TabControl mainTabControl = new TabControl();
    private TabPage hiddenTabPage = new TabPage();

    // Log
    private TreeView logTreeView = new TreeView();
    private ListBox queueListBox = new ListBox();
    private ListBox spokenHistoryListBox = new ListBox();

    // Twitch account
    private Label statusLabel = new Label();

    // Channel-point rewards
    private ListView rewardTextListView = new ListView();
    private TextBox rewardWeightTextBox = new TextBox();
    private CheckBox rewardTextEnabledCheckBox = new CheckBox();
    private TextBox rewardStringTextBox = new TextBox();
    private Button addButton3 = new Button();
    private Button updateRewardTextButton = new Button();
    private Button removeRewardTextButton = new Button();
    private Button deleteRewardButton = new Button();
    private CheckBox sayInputCheckBox = new CheckBox();
    private CheckBox ignoredCheckBox = new CheckBox();
    private ComboBox speakerComboBox = new ComboBox();

    // Event alerts
    private CheckBox speakCheckBox = new CheckBox();
    private TreeView eventTree = new TreeView();
    private ComboBox voiceComboBox2 = new ComboBox();
    private CheckBox subscribeCheckBox = new CheckBox();
    private CheckBox followCheckBox = new CheckBox();
    private CheckBox raidCheckBox = new CheckBox();
    private CheckBox alertCheckBox = new CheckBox();
    private NumericUpDown bitsThresholdNumeric = new NumericUpDown();
    private CheckBox cheerCheckBox = new CheckBox();
    private NumericUpDown raidThresholdNumeric = new NumericUpDown();
    private CheckBox giftCheckBox = new CheckBox();
    private NumericUpDown cheerThresholdNumeric = new NumericUpDown();
    private CheckBox bitsCheckBox = new CheckBox();
    private CheckBox autoReplyCheckBox = new CheckBox();
    private CheckBox ttsCheckBox = new CheckBox();
    private CheckBox overrideCheckBox = new CheckBox();
    private CheckBox speakerCheckBox = new CheckBox();
    private ListView eventListView2 = new ListView();
    private TextBox stringTextBox = new TextBox();
    private TextBox weightTextBox = new TextBox();
    private CheckBox enabledCheckBox = new CheckBox();
    private Button addButton4 = new Button();
    private Button updateButton = new Button();
    private Button removeButton = new Button();

    // Settings
    private CheckBox enabledCheckBox3 = new CheckBox();
    private CheckBox stickyCheckBox = new CheckBox();
    private ComboBox defaultVoiceComboBox = new ComboBox();
    private ComboBox highlightVoiceComboBox = new ComboBox();
    private ComboBox urlFilterComboBox = new ComboBox();
    private CheckBox boundControl1 = new CheckBox();
    private CheckBox boundControl2 = new CheckBox();
    private CheckBox boundControl3 = new CheckBox();
    private CheckBox boundControl4 = new CheckBox();
    private CheckBox boundControl5 = new CheckBox();
    private CheckBox boundControl6 = new CheckBox();
    private CheckBox boundControl7 = new CheckBox();
    private CheckBox boundControl8 = new CheckBox();
    private CheckBox boundControl9 = new CheckBox();
    private CheckBox boundControl10 = new CheckBox();
    private CheckBox boundControl11 = new CheckBox();
    private CheckBox boundControl12 = new CheckBox();
    private CheckBox boundControl13 = new CheckBox();
    private CheckBox boundControl14 = new CheckBox();
    private CheckBox boundControl15 = new CheckBox();
    private CheckBox boundControl16 = new CheckBox();
    private CheckBox boundControl17 = new CheckBox();
    private CheckBox boundControl18 = new CheckBox();
    private CheckBox boundControl19 = new CheckBox();
    private CheckBox boundControl20 = new CheckBox();
    private CheckBox boundControl21 = new CheckBox();
    private CheckBox boundControl22 = new CheckBox();
    private CheckBox boundControl23 = new CheckBox();
    private CheckBox boundControl24 = new CheckBox();
    private ListBox commandsListBox = new ListBox();
    private TextBox commandTextBox = new TextBox();
    private Button addCommandButton = new Button();
    private Button removeCommandButton = new Button();
    private ListBox prefixesListBox = new ListBox();
    private TextBox prefixTextBox = new TextBox();
    private Button addPrefixButton = new Button();
    private Button removePrefixButton = new Button();
    private CheckBox moderatorCheckBox = new CheckBox();
    private CheckBox subscriberCheckBox = new CheckBox();
    private CheckBox vipCheckBox = new CheckBox();
    private CheckBox regularCheckBox = new CheckBox();
    private CheckBox viewerCheckBox = new CheckBox();
    private ListBox allowedEmotesListBox = new ListBox();
    private TextBox allowedEmoteTextBox = new TextBox();
    private Button addAllowedEmoteButton = new Button();
    private Button removeAllowedEmoteButton = new Button();
    private Button audioFolderButton = new Button();
    private FolderBrowserDialog audioFolderDialog = new FolderBrowserDialog();
    private TrackBar volumeSlider = new TrackBar();
    private Label volumeLabel = new Label();
    private ComboBox logLevelComboBox = new ComboBox();
    private ComboBox categoryComboBox = new ComboBox();
    private TextBox instanceNameTextBox = new TextBox();
    private Button newInstanceIdButton = new Button();
    private Button saveNameButton = new Button();

    // Text replacements and bad words
    private ListView entryListView = new ListView();
    private TextBox matchTextBox = new TextBox();
    private TextBox replacementTextBox = new TextBox();
    private CheckBox enabledCheckBox2 = new CheckBox();
    private Button addRuleButton = new Button();
    private Button updateRuleButton = new Button();
    private Button deleteRuleButton = new Button();
    private Label errorLabel = new Label();
    private TextBox inputTextBox = new TextBox();
    private TextBox previewTextBox = new TextBox();
    private ComboBox filterModeComboBox = new ComboBox();
    private ListBox badWordsListBox = new ListBox();
    private TextBox textBoxWord = new TextBox();
    private Button addWordButton = new Button();
    private Button deleteWordButton = new Button();

    // Integrations
    private CheckBox checkBoxChatAutoConnect = new CheckBox();
    private CheckBox checkBoxChatAutoReconnect = new CheckBox();
    private Button speakButton = new Button();
    private Button stopButton = new Button();
    private PictureBox pictureBoxLogo = new PictureBox();
    private Label labelTitle = new Label();
    private PictureBox profilePictureBox = new PictureBox();
    private TextBox descriptionBox = new TextBox();
    private PictureBox statusPictureBox = new PictureBox();
    private Button buttonSignIn = new Button();
    private Button secondaryButton = new Button();
    private Button replayButton = new Button();
    private CheckBox checkBoxMonitorAutoConnect = new CheckBox();
    private CheckBox checkBoxMonitorAutoReconnect = new CheckBox();
    private TextBox textBoxToken = new TextBox();
    private TextBox textBoxMonitor = new TextBox();
    private Button startButton = new Button();

    // Viewers
    private CheckBox showHiddenCheckBox = new CheckBox();
    private ListBox itemListBox = new ListBox();
    private TextBox idTextBox = new TextBox();
    private TextBox displayTextBox = new TextBox();
    private TextBox roleTextBox = new TextBox();
    private TextBox lastActiveTextBox = new TextBox();
    private CheckBox ignoredViewerCheckBox = new CheckBox();
    private CheckBox regularViewerCheckBox = new CheckBox();
    private CheckBox forcedCheckBox = new CheckBox();
    private CheckBox subscribedCheckBox = new CheckBox();
    private TextBox nicknameTextBox = new TextBox();
    private ComboBox selectorComboBox = new ComboBox();
    private ListView itemListView = new ListView();
    private ContextMenuStrip listContextMenu = new ContextMenuStrip();
    private ToolStripMenuItem ignoredMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem regularMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem forcedMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem editViewerMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem nicknameMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem resetNicknameMenuItem = new ToolStripMenuItem();
    private ContextMenuStrip listViewContextMenu = new ContextMenuStrip();
    private ToolStripMenuItem addToProfileMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem newProfileMenuItem = new ToolStripMenuItem();
    private ToolStripSeparator menuSeparator = new ToolStripSeparator();
    private ToolStripMenuItem clearPastMenuItem = new ToolStripMenuItem();

    // Voice profiles
    private ComboBox profileDeviceComboBox = new ComboBox();
    private TreeView voiceTree = new TreeView();
    private TextBox testMessageTextBox = new TextBox();
    private TextBox pitchTextBox = new TextBox();
    private TextBox rateTextBox = new TextBox();
    private Label valueLabel = new Label();
    private ContextMenuStrip voiceContextMenu = new ContextMenuStrip();

    // Voice commands
    private ListView voiceList = new ListView();
    private TextBox nameTextBox4 = new TextBox();
    private Button addButton2 = new Button();
    private Button removeButton2 = new Button();
    private CheckBox commandModeratorCheckBox = new CheckBox();
    private CheckBox commandSubscriberCheckBox = new CheckBox();
    private CheckBox commandVipCheckBox = new CheckBox();
    private CheckBox commandRegularCheckBox = new CheckBox();
    private CheckBox commandViewerCheckBox = new CheckBox();

    // Ignored voices
    private ComboBox presetComboBox = new ComboBox();
    private TextBox newNameTextBox = new TextBox();
    private Button createButton = new Button();
    private Button deleteProfileButton = new Button();
    private ListBox primaryList = new ListBox();
    private ListBox activeListBox = new ListBox();
    private ListBox filteredListBox = new ListBox();
    private ListBox profileUsersListBox = new ListBox();

    // Voice engines and output device
    private ComboBox deviceComboBox = new ComboBox();
    private Button refreshButton = new Button();
    private ListBox enabledEnginesListBox = new ListBox();
    private Button speakButton2 = new Button();
    private TextBox awsAccessKeyBox = new TextBox();
    private TextBox awsSecretKeyBox = new TextBox();
    private Button amazonEngineButton = new Button();
    private TextBox configPathTextBox = new TextBox();
    private Button configBrowseButton = new Button();
    private OpenFileDialog browseDialog = new OpenFileDialog();
    private Button googleEngineButton = new Button();
    private TextBox serviceFileBox = new TextBox();
    private Button watsonEngineButton = new Button();
    private TextBox secretTextBox = new TextBox();
    private Button revealButton = new Button();
    private TextBox azureRegionBox = new TextBox();
    private Button azureEngineButton = new Button();
    private Button windowsEngineButton = new Button();
    private TextBox welderiaUsernameBox = new TextBox();
    private TextBox welderiaPasswordBox = new TextBox();
    private Button toggleWelderiaButton = new Button();
    private Button welderiaEngineButton = new Button();
    private TextBox allaVelUsernameBox = new TextBox();
    private TextBox allaVelPasswordBox = new TextBox();
    private Button toggleAllaVelButton = new Button();
    private Button allaVelEngineButton = new Button();
    private TextBox mideMexClientIdBox = new TextBox();
    private TextBox mideMexSecretBox = new TextBox();
    private TextBox minimumQualityBox = new TextBox();
    private Button toggleMideMexButton = new Button();
    private Button mideMexEngineButton = new Button();
    private TextBox ttsMonsterUserIdBox = new TextBox();
    private TextBox ttsMonsterApiKeyBox = new TextBox();
    private Button toggleTtsMonsterButton = new Button();
    private Button ttsMonsterEngineButton = new Button();

    // Local WebSocket server
    private CheckBox autoStartCheckBox = new CheckBox();
    private TextBox tokenTextBox = new TextBox();
    private TextBox portTextBox = new TextBox();
    private TextBox hostTextBox = new TextBox();
    private Button startServerButton = new Button();
    private Button stopServerButton = new Button();

    private void InitializeComponent()
    {
        components = new Container();
        itemList = new ListView();
        subtitleLabel = new Label();
        titleLabel = new Label();
        previewBox = new PictureBox();
        connectButton = new Button();
        nextButton = new Button();
        cancelButton2 = new Button();
        clearButton = new Button();
        closeButton = new Button();
        profileList = new ListView();
        contextMenu = new ContextMenuStrip();
        deleteProfileMenuItem = new ToolStripMenuItem();
        duplicateProfileMenuItem = new ToolStripMenuItem();
        profileVoiceList = new ListView();
        addVoiceButton = new Button();
        resetVoiceButton = new Button();
        voiceNameComboBox = new ComboBox();
        testVoiceButton = new Button();
        removeVoiceMenuItem = new ToolStripMenuItem();
        clearVoicesMenuItem = new ToolStripMenuItem();
        renameProfileButton = new Button();
        profileNameTextBox = new TextBox();
        addProfileButton = new Button();
        voiceComboBox = new ComboBox();
        levelTrackBar = new TrackBar();
        SuspendLayout();

        speechDropDown.DropDownItems.AddRange(new ToolStripItem[] { showMenuItem, stopMenuItem, statusMenuItem, connectedMenuItem, pausedMenuItem, resourcesMenuItem });
        toolStrip.Items.Add(speechDropDown);
        trayContextMenu.Items.AddRange(new ToolStripItem[] { trayShowMenuItem, trayStopMenuItem, closeMenuItem, exitMenuItem });
        listContextMenu.Items.AddRange(new ToolStripItem[] { ignoredMenuItem, regularMenuItem, forcedMenuItem, editViewerMenuItem, nicknameMenuItem, resetNicknameMenuItem });
        listViewContextMenu.Items.AddRange(new ToolStripItem[] { addToProfileMenuItem, newProfileMenuItem, menuSeparator, clearPastMenuItem });
        contextMenu.Items.AddRange(new ToolStripItem[] { deleteProfileMenuItem, duplicateProfileMenuItem });
        voiceContextMenu.Items.AddRange(new ToolStripItem[] { removeVoiceMenuItem, clearVoicesMenuItem });

        mainTabControl.Dock = DockStyle.Fill;
        mainTabControl.TabPages.AddRange(new[]
        {
            AddPage("Log", logTreeView, queueListBox, spokenHistoryListBox),
            AddPage("Twitch", previewBox, titleLabel, subtitleLabel, statusLabel, connectButton, nextButton, cancelButton2, clearButton, closeButton),
            AddPage("Rewards", itemList, speakerComboBox, deleteRewardButton, ignoredCheckBox, sayInputCheckBox,
                rewardTextListView, rewardWeightTextBox, rewardStringTextBox, rewardTextEnabledCheckBox, addButton3, updateRewardTextButton, removeRewardTextButton),
            AddPage("Events", speakCheckBox, voiceComboBox2, subscribeCheckBox, followCheckBox, raidCheckBox, raidThresholdNumeric,
                cheerCheckBox, cheerThresholdNumeric, bitsCheckBox, bitsThresholdNumeric, giftCheckBox, alertCheckBox,
                autoReplyCheckBox, ttsCheckBox, overrideCheckBox, speakerCheckBox, eventTree, eventListView2, stringTextBox, weightTextBox,
                enabledCheckBox, addButton4, updateButton, removeButton),
            AddPage("Settings", enabledCheckBox3, stickyCheckBox, defaultVoiceComboBox, highlightVoiceComboBox, urlFilterComboBox,
                volumeSlider, volumeLabel, logLevelComboBox, categoryComboBox, instanceNameTextBox, newInstanceIdButton, saveNameButton,
                boundControl1, boundControl2, boundControl3, boundControl4, boundControl5, boundControl6, boundControl7, boundControl8,
                boundControl9, boundControl10, boundControl11, boundControl12, boundControl13, boundControl14, boundControl15, boundControl16,
                boundControl17, boundControl18, boundControl19, boundControl20, boundControl21, boundControl22, boundControl23, boundControl24,
                commandsListBox, commandTextBox, addCommandButton, removeCommandButton, prefixesListBox, prefixTextBox, addPrefixButton,
                removePrefixButton, moderatorCheckBox, subscriberCheckBox, vipCheckBox, regularCheckBox, viewerCheckBox,
                allowedEmotesListBox, allowedEmoteTextBox, addAllowedEmoteButton, removeAllowedEmoteButton, audioFolderButton),
            AddPage("Replacements", entryListView, matchTextBox, replacementTextBox, enabledCheckBox2, addRuleButton, updateRuleButton,
                deleteRuleButton, errorLabel, inputTextBox, previewTextBox, filterModeComboBox, badWordsListBox, textBoxWord, addWordButton,
                deleteWordButton),
            AddPage("Integrations", checkBoxChatAutoConnect, checkBoxChatAutoReconnect, speakButton, stopButton,
                pictureBoxLogo, labelTitle, profilePictureBox, descriptionBox, statusPictureBox, buttonSignIn, secondaryButton, replayButton,
                checkBoxMonitorAutoConnect, checkBoxMonitorAutoReconnect, textBoxToken, textBoxMonitor, startButton),
            AddPage("Viewers", showHiddenCheckBox, itemListBox, idTextBox, displayTextBox, roleTextBox, lastActiveTextBox,
                ignoredViewerCheckBox, regularViewerCheckBox, forcedCheckBox, subscribedCheckBox, nicknameTextBox, selectorComboBox, itemListView),
            AddPage("Voices", profileList, profileNameTextBox, addProfileButton, renameProfileButton, profileDeviceComboBox, voiceTree, profileVoiceList,
                voiceNameComboBox, pitchTextBox, rateTextBox, levelTrackBar, valueLabel, testMessageTextBox, testVoiceButton,
                addVoiceButton, resetVoiceButton),
            AddPage("Commands", voiceList, nameTextBox4, voiceComboBox, addButton2, removeButton2, commandModeratorCheckBox,
                commandSubscriberCheckBox, commandVipCheckBox, commandRegularCheckBox, commandViewerCheckBox),
            AddPage("Ignored voices", presetComboBox, newNameTextBox, createButton, deleteProfileButton, filteredListBox,
                profileUsersListBox, activeListBox, primaryList),
            AddPage("Engines", deviceComboBox, refreshButton, enabledEnginesListBox, speakButton2, windowsEngineButton,
                awsAccessKeyBox, awsSecretKeyBox, amazonEngineButton, configPathTextBox, configBrowseButton, googleEngineButton,
                serviceFileBox, watsonEngineButton, secretTextBox, revealButton, azureRegionBox, azureEngineButton,
                welderiaUsernameBox, welderiaPasswordBox, toggleWelderiaButton, welderiaEngineButton, allaVelUsernameBox, allaVelPasswordBox,
                toggleAllaVelButton, allaVelEngineButton, mideMexClientIdBox, mideMexSecretBox, minimumQualityBox, toggleMideMexButton,
                mideMexEngineButton, ttsMonsterUserIdBox, ttsMonsterApiKeyBox, toggleTtsMonsterButton, ttsMonsterEngineButton),
            AddPage("Server", autoStartCheckBox, tokenTextBox, portTextBox, hostTextBox, startServerButton, stopServerButton),
            hiddenTabPage
        });

        foreach (var field in typeof(MainForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            var value = field.GetValue(this);
            if (value is Control control)
            {
                control.Name = field.Name;
                if (control is ButtonBase || control is Label)
                {
                    control.Text = field.Name;
                    control.AutoSize = true;
                }
            }
            else if (value is ToolStripItem item)
            {
                item.Name = field.Name;
                item.Text = field.Name;
            }
        }

        foreach (var listView in new[] { itemList, rewardTextListView, eventListView2, entryListView, itemListView, profileList, profileVoiceList, voiceList })
        {
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.HideSelection = false;
            listView.Size = new System.Drawing.Size(400, 150);
            for (var i = 0; i < 5; i++)
                listView.Columns.Add(string.Empty, 75);
        }
        itemList.MultiSelect = false;
        logTreeView.Size = new System.Drawing.Size(700, 300);
        volumeSlider.Maximum = levelTrackBar.Maximum = 200;
        bitsThresholdNumeric.Maximum = raidThresholdNumeric.Maximum = cheerThresholdNumeric.Maximum = int.MaxValue;
        urlFilterComboBox.Items.AddRange(Enum.GetNames(typeof(UrlFilterMode)));
        filterModeComboBox.Items.AddRange(Enum.GetNames(typeof(UrlFilterMode)));
        categoryComboBox.Items.Add(string.Empty);
        secretTextBox.PasswordChar = '●';
        errorLabel.Visible = false;

        // Handlers the code writes and nothing in it attaches.
        itemList.ItemSelectionChanged += OnRewardSelectionChanged;
        deleteRewardButton.Click += DeleteRewardButton_Click;
        ignoredCheckBox.CheckedChanged += OnRewardIgnoredChanged;
        sayInputCheckBox.CheckedChanged += OnRewardSayInputChanged;
        rewardTextListView.SelectedIndexChanged += OnRewardTextSelectionChanged;
        rewardWeightTextBox.TextChanged += UpdateRewardTextButtons;
        rewardStringTextBox.TextChanged += UpdateRewardTextButtons;
        updateRewardTextButton.Click += OnUpdateRewardTextClick;
        eventListView2.SelectedIndexChanged += ShowEntryFields;
        stringTextBox.TextChanged += UpdateButtonStates;
        weightTextBox.TextChanged += UpdateButtonStates;
        addButton4.Click += AddEntry;
        updateButton.Click += ApplyFieldsToEntry;
        removeButton.Click += RemoveSelectedEntry;
        urlFilterComboBox.SelectedIndexChanged += OnFilterModeChanged;
        commandsListBox.SelectedIndexChanged += OnCommandSelectionChanged;
        commandTextBox.TextChanged += OnCommandTextChanged;
        addCommandButton.Click += OnAddCommand;
        removeCommandButton.Click += OnRemoveCommand;
        prefixesListBox.SelectedIndexChanged += OnPrefixSelectionChanged;
        prefixTextBox.TextChanged += OnPrefixTextChanged;
        addPrefixButton.Click += OnAddPrefix;
        removePrefixButton.Click += OnRemovePrefix;
        foreach (var roleBox in new[] { moderatorCheckBox, subscriberCheckBox, vipCheckBox, regularCheckBox, viewerCheckBox })
            roleBox.Click += OnRoleCheckedChanged;
        foreach (var roleBox in new[] { commandModeratorCheckBox, commandSubscriberCheckBox, commandVipCheckBox, commandRegularCheckBox, commandViewerCheckBox })
            roleBox.Click += OnPermissionCheckedChanged;
        audioFolderButton.Click += OnBrowseAudioFolder;
        volumeSlider.ValueChanged += OnVolumeChanged;
        voiceList.SelectedIndexChanged += OnVoiceCommandSelectionChanged;
        nameTextBox4.TextChanged += OnNameTextChanged;
        addButton2.Click += OnAddCommandClicked;
        removeButton2.Click += OnRemoveCommandClicked;
        presetComboBox.SelectedIndexChanged += ShowSelectedProfile;
        newNameTextBox.TextChanged += UpdateCreateButton;
        createButton.Click += CreateProfile;
        deleteProfileButton.Click += DeleteProfile;
        filteredListBox.MouseUp += HandleIncludedListMouseUp;
        profileUsersListBox.MouseUp += HandleTagListMouseUp;
        activeListBox.MouseUp += HandleSecondaryListMouseUp;
        primaryList.MouseUp += HandlePrimaryListMouseUp;
        ignoredMenuItem.Click += OnIgnoredClick;
        regularMenuItem.Click += OnRegularClick;
        forcedMenuItem.Click += OnForcedClick;
        editViewerMenuItem.Click += OnEditViewerClick;
        nicknameMenuItem.Click += OnNicknameClick;
        resetNicknameMenuItem.Click += OnResetNicknameClick;
        clearPastMenuItem.Click += OnClearPastClick;
        spokenHistoryListBox.MouseDoubleClick += OnReplayItemClick;
        awsAccessKeyBox.TextChanged += OnAwsAccessKeyChanged;
        awsSecretKeyBox.TextChanged += OnAwsSecretKeyChanged;
        secretTextBox.TextChanged += OnAzureKeyChanged;
        azureRegionBox.TextChanged += OnAzureRegionChanged;
        revealButton.Click += OnRevealSecretToggled;
        configBrowseButton.Click += OnBrowseConfigClicked;
        enabledEnginesListBox.DoubleClick += OnEnabledEngineDoubleClick;
        windowsEngineButton.Click += (sender, e) => EnableWindowsVoices();
        amazonEngineButton.Click += (sender, e) => SaveAwsCredentials();
        googleEngineButton.Click += (sender, e) => EnableGoogleVoices();
        azureEngineButton.Click += (sender, e) => EnableAzureVoices();
        watsonEngineButton.Click += serviceFileSaveButton_Click;
        FormClosing += HandleFormClosing;

        Controls.Add(mainTabControl);
        Controls.Add(toolStrip);
        ClientSize = new System.Drawing.Size(1000, 700);
        ResumeLayout(false);
        PerformLayout();
    }

    private static TabPage AddPage(string text, params Control[] controls)
    {
        var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        panel.Controls.AddRange(controls);
        var page = new TabPage(text);
        page.Controls.Add(panel);
        return page;
    }
}
