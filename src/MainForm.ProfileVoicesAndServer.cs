/*
 * Lets the user edit the voices of the selected profile and control the WebSocket server. Pitch,
 * rate, volume and voice-name fields are read into a new VoiceSettings that is stored in the
 * profile repository and shown in the voice list, or only spoken as a test. Selecting a listed
 * voice copies its values back into those fields. The server handlers bind the connection fields
 * to the websocket settings, keep the port numeric, and toggle which buttons and fields are
 * enabled as the server starts and stops.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    #region Voices

    void ShowSelectedVoice(object sender, EventArgs e)
    {
        if (profileVoiceList.SelectedItems.Count != 1)
            return;

        var item = profileVoiceList.SelectedItems[0] as VoiceSettingsListItem;
        if (item == null)
            return;

        pitchTextBox.Text = item.Settings.Pitch.ToString();
        rateTextBox.Text = item.Settings.Rate.ToString();
        // Volume is stored as a fraction and the track bar uses hundredths, so 0.75 becomes 75; a
        // value outside the bar's range makes the setter throw.
        levelTrackBar.Value = (int)(item.Settings.Volume * 100f);
        // FindIndex returns -1 when the saved name is not listed, which leaves the combo box
        // with no selection.
        voiceNameComboBox.SelectedIndex = voiceNameOptions.FindIndex(option => (option as VoiceDescriptor)?.DisplayName == item.Settings.Name);
    }

    void HandleDeleteKey2(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
            RemoveSelectedItem();
    }

    void OnRemoveVoiceMenuClick(object sender, EventArgs e)
    {
        RemoveSelectedItem();
    }

    /// <summary>
    /// Needs exactly one selected voice and one selected profile; the repository is updated before
    /// the list, so an early return leaves both unchanged.
    /// </summary>
    void RemoveSelectedItem()
    {
        if (profileVoiceList.SelectedItems.Count != 1)
            return;

        var item = profileVoiceList.SelectedItems[0] as VoiceSettingsListItem;
        if (item == null)
            return;

        if (profileList.SelectedItems.Count != 1)
            return;

        var profileItem = profileList.SelectedItems[0] as VoiceProfileListItem;
        if (profileItem == null)
            return;

        profileRepository.RemoveVoice(profileItem.Profile, item.Settings);

        profileVoiceList.Items.Remove(item);
    }

    void OnClearVoicesClick(object sender, EventArgs e)
    {
        if (profileList.SelectedItems.Count != 1)
            return;

        var profileItem = profileList.SelectedItems[0] as VoiceProfileListItem;
        if (profileItem == null)
            return;

        // Empties the stored voices and the displayed list together so they stay in step.
        profileRepository.ClearVoices(profileItem.Profile);
        profileVoiceList.Items.Clear();
    }

    void OnTestVoiceClick(object sender, EventArgs e)
    {
        // The track bar's hundredths become a fraction, so 85 gives Volume 0.85.
        var voice = new VoiceSettings
        {
            Pitch = DoubleParsingExtensions.ParseDouble(pitchTextBox.Text),
            Rate = DoubleParsingExtensions.ParseDouble(rateTextBox.Text),
            Volume = levelTrackBar.Value / 100f
        };

        var selectedVoice = voiceNameComboBox.SelectedItem as VoiceDescriptor;
        // With no voice descriptor selected, the name "Default" is used.
        if (selectedVoice != null)
            voice.Name = selectedVoice.DisplayName;
        else
            voice.Name = "Default";

        var request = new DeviceRequest { Settings = voice, Text = testMessageTextBox.Text };
        // The request carries the same settings and text that are passed directly.
        speechEngine.SpeakText(testMessageTextBox.Text, voice, settings.textToSpeech.DeviceGuid, request);
    }

    /// <summary>
    /// Restores the test text, neutral pitch and rate, full volume and the first voice name.
    /// </summary>
    void ResetFormFields(object sender, EventArgs e)
    {
        testMessageTextBox.Text = "This is a test message.";
        pitchTextBox.Text = "0";
        rateTextBox.Text = "0";
        levelTrackBar.Value = 100;
        voiceNameComboBox.SelectedIndex = 0;
    }

    void OnAddVoiceClick(object sender, EventArgs e)
    {
        if (profileList.SelectedItems.Count != 1)
            return;

        var profileItem = profileList.SelectedItems[0] as VoiceProfileListItem;
        if (profileItem == null)
            return;

        // Built the same way as the test voice, so a tested voice adds unchanged.
        var voice = new VoiceSettings
        {
            Pitch = DoubleParsingExtensions.ParseDouble(pitchTextBox.Text),
            Rate = DoubleParsingExtensions.ParseDouble(rateTextBox.Text),
            Volume = levelTrackBar.Value / 100f
        };

        var selectedVoice = voiceNameComboBox.SelectedItem as VoiceDescriptor;
        if (selectedVoice != null)
            voice.Name = selectedVoice.DisplayName;
        else
            voice.Name = "Default";

        profileRepository.AddVoice(profileItem.Profile, voice);
        // The list item wraps the same object that was given to the repository.
        profileVoiceList.Items.Add(new VoiceSettingsListItem(voice));
    }

    void UpdateValueLabel(object sender, EventArgs e)
    {
        // Shows the volume as a fraction, so 85 displays as 0.85.
        valueLabel.Text = string.Format("{0}", levelTrackBar.Value / 100f);
    }

    #endregion


    #region Server

    void InitializeBindings()
    {
        // OnPropertyChanged writes each edit into settings.websockets at once, without waiting for
        // validation.
        autoStartCheckBox.DataBindings.Add("Checked", settings.websockets, "AutoStart", false, DataSourceUpdateMode.OnPropertyChanged);
        tokenTextBox.DataBindings.Add("Text", settings.websockets, "Token", false, DataSourceUpdateMode.OnPropertyChanged);
        portTextBox.DataBindings.Add("Text", settings.websockets, "Port", false, DataSourceUpdateMode.OnPropertyChanged);
        hostTextBox.DataBindings.Add("Text", settings.websockets, "Address", false, DataSourceUpdateMode.OnPropertyChanged);

        // The server is not running yet, so only starting is offered.
        stopServerButton.Enabled = false;

        startServerButton.Click += OnStartServerClick;
        stopServerButton.Click += OnStopServerClick;
        portTextBox.TextChanged += ValidateTextInput;
        portTextBox.KeyPress += FilterDigitKeys;
        // Handlers are attached before any auto-start, so notifications raised during startup
        // reach LogPair.
        webSocketServer.Notification += LogPair;

        if (settings.websockets.AutoStart)
            OnStartServerClick(null, EventArgs.Empty);
    }

    /// <summary>
    /// An emptied box gets "0" with the caret after it, so the bound port always receives a number.
    /// </summary>
    void ValidateTextInput(object sender, EventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null)
            return;

        if (!string.IsNullOrEmpty(textBox.Text))
            return;

        textBox.Text = "0";
        textBox.SelectionStart = 1;
    }

    void FilterDigitKeys(object sender, KeyPressEventArgs e)
    {
        // Control keys such as Backspace pass; any other non-digit is dropped.
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            e.Handled = true;
    }

    void OnStartServerClick(object sender, EventArgs e)
    {
        // Disabled first to block repeat clicks, and enabled again only if starting fails.
        startServerButton.Enabled = false;

        if (!webSocketServer.StartServer())
        {
            MessageBox.Show("The server could not be started.", "TwitchSpeaker", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            startServerButton.Enabled = true;
            return;
        }

        stopServerButton.Enabled = true;
        // The connection fields are locked while the server runs, so their bound settings cannot
        // change under it.
        tokenTextBox.Enabled = false;
        portTextBox.Enabled = false;
        hostTextBox.Enabled = false;
    }

    void OnStopServerClick(object sender, EventArgs e)
    {
        // Does nothing unless the server is listening.
        if (!webSocketServer.IsListening)
            return;

        stopServerButton.Enabled = false;
        webSocketServer.StopServer();
        startServerButton.Enabled = true;
        tokenTextBox.Enabled = true;
        portTextBox.Enabled = true;
        hostTextBox.Enabled = true;
    }

    #endregion
}
