using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    #region Voices

    void ShowSelectedVoice(object sender, EventArgs x)
    {
        if (deviceList.SelectedItems.Count != 1)
            return;

        var item = deviceList.SelectedItems[0] as VoiceSettingsListItem;
        if (item == null)
            return;

        startTextBox.Text = item.Settings.Pitch.ToString();
        _y9mFzcEZ4vWb5M3XncalUlvnize.Text = item.Settings.Rate.ToString();
        // Volume is stored as a fraction and the track bar as a whole percent, so 0.75 shows as
        // 75; the cast truncates any remainder.
        levelTrackBar.Value = (int)(item.Settings.Volume * 100f);
        // FindIndex returns -1 when the saved name is not listed, which leaves the combo box
        // with no selection.
        languageComboBox.SelectedIndex = pendingActions.FindIndex(option => (option as VoiceDescriptor)?.DisplayName == item.Settings.Name);
    }

    void HandleDeleteKey2(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
            RemoveSelectedItem();
    }

    void OnDeleteClicked(object sender, EventArgs x)
    {
        RemoveSelectedItem();
    }

    void RemoveSelectedItem()
    {
        if (deviceList.SelectedItems.Count != 1)
            return;

        var item = deviceList.SelectedItems[0] as VoiceSettingsListItem;
        if (item == null)
            return;

        if (languageList.SelectedItems.Count != 1)
            return;

        var profileItem = languageList.SelectedItems[0] as VoiceProfileListItem;
        if (profileItem == null)
            return;

        // The voice is removed from the registry before the row, since the row's item is what
        // identifies it; both lists must have exactly one selection or nothing happens.
        deviceRegistry.RemoveVoice(profileItem.Profile, item.Settings);

        deviceList.Items.Remove(item);
    }

    void DeleteSelectedDevice(object sender, EventArgs x)
    {
        if (languageList.SelectedItems.Count != 1)
            return;

        var profileItem = languageList.SelectedItems[0] as VoiceProfileListItem;
        if (profileItem == null)
            return;

        // Clears every voice of the selected profile, not only the highlighted row, and then
        // empties the list to match.
        deviceRegistry.ClearVoices(profileItem.Profile);
        deviceList.Items.Clear();
    }

    void SaveProfile(object sender, EventArgs x)
    {
        // Builds the same voice as the add handler but only speaks it as a preview; nothing is
        // stored.
        var voice = new VoiceSettings
        {
            Pitch = DoubleParsingExtensions.ParseDouble(startTextBox.Text),
            Rate = DoubleParsingExtensions.ParseDouble(_y9mFzcEZ4vWb5M3XncalUlvnize.Text),
            Volume = levelTrackBar.Value / 100f
        };

        // Without a chosen voice the name falls back to "Default".
        var selectedVoice = languageComboBox.SelectedItem as VoiceDescriptor;
        if (selectedVoice != null)
            voice.Name = selectedVoice.DisplayName;
        else
            voice.Name = "Default";

        var request = new DeviceRequest { Settings = voice, Text = nameTextBox.Text };
        changeNotifier.SpeakText(nameTextBox.Text, voice, settings.textToSpeech.DeviceGuid, request);
    }

    void ResetFormFields(object sender, EventArgs x)
    {
        nameTextBox.Text = "This is a test message.";
        startTextBox.Text = "0";
        _y9mFzcEZ4vWb5M3XncalUlvnize.Text = "0";
        // 100 on the track bar means full volume, a fraction of 1.
        levelTrackBar.Value = 100;
        languageComboBox.SelectedIndex = 0;
    }

    void UpdateSelectedProfile(object sender, EventArgs x)
    {
        if (languageList.SelectedItems.Count != 1)
            return;

        var profileItem = languageList.SelectedItems[0] as VoiceProfileListItem;
        if (profileItem == null)
            return;

        var voice = new VoiceSettings
        {
            Pitch = DoubleParsingExtensions.ParseDouble(startTextBox.Text),
            Rate = DoubleParsingExtensions.ParseDouble(_y9mFzcEZ4vWb5M3XncalUlvnize.Text),
            Volume = levelTrackBar.Value / 100f
        };

        var selectedVoice = languageComboBox.SelectedItem as VoiceDescriptor;
        if (selectedVoice != null)
            voice.Name = selectedVoice.DisplayName;
        else
            voice.Name = "Default";

        // Each call adds a new entry; the same settings added twice appear twice.
        deviceRegistry.AddVoice(profileItem.Profile, voice);
        deviceList.Items.Add(new VoiceSettingsListItem(voice));
    }

    void UpdateValueLabel(object sender, EventArgs x)
    {
        var value = levelTrackBar.Value / 100f;
        // Shows the fraction, so a track bar at 50 reads 0.5.
        valueLabel.Text = string.Format("{0}", value);
    }

    #endregion


    #region Server

    void InitializeBindings()
    {
        // OnPropertyChanged writes each edit straight into the saved settings instead of waiting
        // for focus to leave the control.
        autoStartCheckBox.DataBindings.Add("Checked", settings.websockets, "AutoStart", false, DataSourceUpdateMode.OnPropertyChanged);
        tokenTextBox.DataBindings.Add("Text", settings.websockets, "Token", false, DataSourceUpdateMode.OnPropertyChanged);
        userTextBox.DataBindings.Add("Text", settings.websockets, "Port", false, DataSourceUpdateMode.OnPropertyChanged);
        hostTextBox.DataBindings.Add("Text", settings.websockets, "Address", false, DataSourceUpdateMode.OnPropertyChanged);

        // Stop stays disabled until a start succeeds.
        saveButton.Enabled = false;

        deleteButton.Click += UpdateControlStates;
        saveButton.Click += OnSessionChanged;
        userTextBox.TextChanged += ValidateTextInput;
        userTextBox.KeyPress += FilterDigitKeys;
        userSession.Notification += LogPair;

        // Auto-start runs the start handler directly, with no sender, once the bindings are in
        // place.
        if (settings.websockets.AutoStart)
            UpdateControlStates(null, EventArgs.Empty);
    }

    void ValidateTextInput(object sender, EventArgs x)
    {
        var textBox = sender as TextBox;
        if (textBox == null)
            return;

        // An empty port box is replaced with "0" so the bound port value always has digits to
        // parse.
        if (!string.IsNullOrEmpty(textBox.Text))
            return;

        textBox.Text = "0";
        // Puts the caret after the inserted "0" so typing continues from there.
        textBox.SelectionStart = 1;
    }

    void FilterDigitKeys(object sender, KeyPressEventArgs e)
    {
        // Control characters such as backspace pass, so the port box can still be edited.
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            e.Handled = true;
    }

    void UpdateControlStates(object sender, EventArgs x)
    {
        // Start is disabled first so it cannot be pressed again while the server is starting; it
        // comes back only on failure.
        deleteButton.Enabled = false;

        if (!userSession.StartServer())
        {
            MessageBox.Show("The server could not be started.", "TwitchSpeaker", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            deleteButton.Enabled = true;
            return;
        }

        saveButton.Enabled = true;
        // Token, port and host are locked while the server runs, so the running server matches the
        // shown settings.
        tokenTextBox.Enabled = false;
        userTextBox.Enabled = false;
        hostTextBox.Enabled = false;
    }

    void OnSessionChanged(object sender, EventArgs x)
    {
        // Stopping does nothing unless the server is listening.
        if (!userSession.IsListening)
            return;

        saveButton.Enabled = false;
        userSession.StopServer();
        deleteButton.Enabled = true;
        tokenTextBox.Enabled = true;
        userTextBox.Enabled = true;
        hostTextBox.Enabled = true;
    }

    #endregion
}
