/*
 * Builds MainForm's general-settings page from the shared settings object and writes the user's
 * edits back to it. BindSettings copies the stored values into the checkboxes, the two voice combo
 * boxes, the URL filter, the list boxes and the role checkboxes, then attaches event handlers.
 * Those handlers update settings; the list and role handlers also call settings.Save right away.
 * Each list box is kept in step with a settings list, so every add or remove touches both.
 * BindSettings attaches handlers with +=, so a second call would attach each handler twice.
 */
using Speaker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void BindSettings()
    {
        // Click fires only when the user clicks the box, not when Checked is assigned in code, so
        // loading the stored value here does not run OnEnabledCheckedChanged.
        enabledCheckBox3.Checked = settings.Enabled;
        enabledCheckBox3.Click += OnEnabledCheckedChanged;

        stickyCheckBox.Checked = settings.StickyRandomVoice;
        stickyCheckBox.Click += OnStickyCheckedChanged;

        // The bound property names of the boundControl lines are hidden in the source (blank); binding them throws, so each is left out.
        // boundControl1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

        RefreshVoiceOptions(defaultVoiceComboBox, settings.DefaultVoice);
        // RefreshVoiceOptions fills the list and preselects the stored voice before
        // SelectedIndexChanged is attached. That preselection therefore does not feed back into
        // OnDefaultVoiceChanged; attaching the handler first would let it write to settings during
        // loading.
        defaultVoiceComboBox.KeyDown += OnVoiceComboKeyDown;
        defaultVoiceComboBox.DropDown += AdjustDropDownWidth;
        defaultVoiceComboBox.SelectedIndexChanged += OnDefaultVoiceChanged;
        // boundControl2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

        // boundControl3.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl4.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

        RefreshVoiceOptions(highlightVoiceComboBox, settings.HighlightVoice);
        highlightVoiceComboBox.KeyDown += OnVoiceComboKeyDown;
        highlightVoiceComboBox.DropDown += AdjustDropDownWidth;
        highlightVoiceComboBox.SelectedIndexChanged += OnHighlightVoiceChanged;
        // boundControl5.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

        // boundControl6.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl7.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl8.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl9.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl10.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl11.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

        urlFilterComboBox.SelectedIndex = (int)settings.UrlFilter;

        // Clearing first means the list box holds exactly the entries of
        // settings.speakingCommands, in the same order, which the add and remove handlers rely on.
        commandsListBox.Items.Clear();
        foreach (var command in settings.speakingCommands)
            commandsListBox.Items.Add(command);

        prefixesListBox.Items.Clear();
        foreach (var prefix in settings.ignorePrefixes)
            prefixesListBox.Items.Add(prefix);

        // Each checkbox carries its own UserRole flag in Tag, so one shared handler like
        // OnRoleCheckedChanged can tell which role was toggled from the sender alone.
        moderatorCheckBox.Tag = UserRole.Moderator;
        subscriberCheckBox.Tag = UserRole.Subscriber;
        vipCheckBox.Tag = UserRole.Vip;
        regularCheckBox.Tag = UserRole.Regular;
        viewerCheckBox.Tag = UserRole.Viewer;

        // Permissions is a flag combination; for example, Moderator|Vip checks only the moderator
        // and vip boxes.
        moderatorCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Moderator);
        subscriberCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Subscriber);
        vipCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Vip);
        regularCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Regular);
        viewerCheckBox.Checked = settings.Permissions.HasFlag(UserRole.Viewer);

        // boundControl12.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl13.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl14.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl15.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl16.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl17.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

        allowedEmotesListBox.Items.Clear();
        // Like commands and prefixes, the emote list box is rebuilt from scratch to match
        // settings.allowedEmotes.
        foreach (var emote in settings.allowedEmotes)
            allowedEmotesListBox.Items.Add(emote);

        addAllowedEmoteButton.Click += OnAddAllowedEmote;
        removeAllowedEmoteButton.Click += OnRemoveAllowedEmote;
        allowedEmotesListBox.MouseUp += OnAllowedEmotesMouseUp;
        allowedEmotesListBox.SelectedIndexChanged += OnAllowedEmoteSelectionChanged;
        allowedEmoteTextBox.TextChanged += OnAllowedEmoteTextChanged;

        // boundControl18.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl19.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl20.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl21.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl22.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl23.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
        // boundControl24.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
    }

    /// <summary>
    /// An empty selection returns with no change, while any selected item that is not a
    /// VoiceProfileSnapshot throws. Only the snapshot's AudioDevice is stored as HighlightVoice,
    /// and no Save happens in this handler.
    /// </summary>
    private void OnHighlightVoiceChanged(object sender, EventArgs e)
    {
        if (((ComboBox)sender).SelectedItem == null)
            return;
        var voice = ((ComboBox)sender).SelectedItem as VoiceProfileSnapshot;
        if (voice == null)
            throw new InvalidOperationException("");
        settings.HighlightVoice = voice.AudioDevice;
    }

    /// <summary>
    /// Same steps as OnHighlightVoiceChanged, except the AudioDevice goes into DefaultVoice.
    /// </summary>
    private void OnDefaultVoiceChanged(object sender, EventArgs e)
    {
        if (((ComboBox)sender).SelectedItem == null)
            return;
        var voice = ((ComboBox)sender).SelectedItem as VoiceProfileSnapshot;
        if (voice == null)
            throw new InvalidOperationException("");
        settings.DefaultVoice = voice.AudioDevice;
    }

    /// <summary>
    /// Sets or clears only this role's bit. For example, with Permissions = Moderator|Vip,
    /// unchecking vip runs &amp;= ~Vip and leaves Moderator. The result is saved after every
    /// toggle.
    /// </summary>
    private void OnRoleCheckedChanged(object sender, EventArgs e)
    {
        var checkBox = (CheckBox)sender;
        var role = (UserRole)checkBox.Tag;
        if (checkBox.Checked)
            settings.Permissions |= role;
        else
            settings.Permissions &= ~role;
        settings.Save();
    }
    /// <summary>
    /// The dialog opens at the stored folder. Save runs even when the user cancels, in which case
    /// the unchanged value is written again.
    /// </summary>
    private void OnBrowseAudioFolder(object sender, EventArgs e)
    {
        audioFolderDialog.ShowNewFolderButton = true;
        audioFolderDialog.SelectedPath = settings.AudioFolder;
        audioFolderDialog.Description = "";

        if (audioFolderDialog.ShowDialog(this) == DialogResult.OK)
        {
            settings.AudioFolder = audioFolderDialog.SelectedPath;
        }

        settings.Save();
    }
    /// <summary>
    /// The remove button is enabled only while an item is selected.
    /// </summary>
    private void OnCommandSelectionChanged(object sender, EventArgs e)
    {
        removeCommandButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }
    /// <summary>
    /// Text made only of whitespace keeps the add button disabled.
    /// </summary>
    private void OnCommandTextChanged(object sender, EventArgs e)
    {
        addCommandButton.Enabled = !string.IsNullOrWhiteSpace(commandTextBox.Text);
    }
    /// <summary>
    /// Whitespace is checked again here because this method can be reached without going through
    /// the button state. Duplicates are not checked, so the same text can appear twice in both
    /// lists. After saving, the box is cleared and the button disabled until new text is typed.
    /// </summary>
    private void OnAddCommand(object sender, EventArgs e)
    {
        var text = commandTextBox.Text;
        if (string.IsNullOrWhiteSpace(text))
            return;

        commandsListBox.Items.Add(text);
        settings.speakingCommands.Add(text);
        settings.Save();
        commandTextBox.Text = string.Empty;
        addCommandButton.Enabled = false;
    }
    /// <summary>
    /// A SelectedIndex of -1 means nothing is selected. Removal goes by value rather than index, so
    /// with duplicate texts the first equal entry in the list box is the one removed.
    /// </summary>
    private void OnRemoveCommand(object sender, EventArgs e)
    {
        if (commandsListBox.SelectedIndex < 0)
            return;
        var text = commandsListBox.SelectedItem as string;
        commandsListBox.Items.Remove(text);
        settings.speakingCommands.Remove(text);
        settings.Save();
        commandsListBox.SelectedItem = null;
    }

    /// <summary>
    /// Mirrors OnCommandSelectionChanged for the prefix list.
    /// </summary>
    private void OnPrefixSelectionChanged(object sender, EventArgs e)
    {
        removePrefixButton.Enabled = ((ListBox)sender).SelectedItem != null;
    }
    /// <summary>
    /// Mirrors OnCommandTextChanged, gating the add button on non-whitespace prefix text.
    /// </summary>
    private void OnPrefixTextChanged(object sender, EventArgs e)
    {
        addPrefixButton.Enabled = !string.IsNullOrWhiteSpace(prefixTextBox.Text);
    }
    /// <summary>
    /// Same steps as OnAddCommand: both the list box and settings.ignorePrefixes get the text, then
    /// the result is saved and the input reset. No duplicate check is made.
    /// </summary>
    private void OnAddPrefix(object sender, EventArgs e)
    {
        var text = prefixTextBox.Text;
        if (string.IsNullOrWhiteSpace(text))
            return;

        prefixesListBox.Items.Add(text);
        settings.ignorePrefixes.Add(text);
        settings.Save();
        prefixTextBox.Text = string.Empty;
        addPrefixButton.Enabled = false;
    }
}
