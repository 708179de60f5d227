/*
 * Event handlers for the settings form, covering the custom voice command list, role permissions,
 * cloud speech credentials and enabled speech engines. Selecting exactly one list entry loads its
 * command text and voice into the editor. The voice combo then writes back into that command's
 * model. Add and remove keep the list view and settings.customCommands.Commands in step and save
 * after each change. Permission checkboxes carry a UserRole flag in their Tag, which is set or
 * cleared in a bitmask. Credential handlers change settings only in memory, while the engine
 * double-click handler saves.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Speaker.Enums;

public partial class MainForm : Form
{
    private const string ShowSecretText = "Show";
    private const string HideSecretText = "Hide";
    private const string ConfigFileFilter = "JSON files (*.json)|*.json";
    private const string ConfigFileTitle = "Select configuration file";

    private void OnVoiceCommandSelectionChanged(object sender, EventArgs e)
    {
        // With zero or several entries selected, the editor keeps the typed text, so Add follows
        // whether that text is non-blank and Remove is disabled.
        if (voiceList.SelectedItems.Count != 1)
        {
            addButton2.Enabled = !string.IsNullOrWhiteSpace(nameTextBox4.Text);
            removeButton2.Enabled = false;
            return;
        }

        var item = voiceList.SelectedItems[0] as VoiceCommandListItem;
        if (item == null)
        {
            throw new InvalidOperationException("The selected entry is not a voice command.");
        }

        nameTextBox4.Text = item.Model.Command;
        // FindIndex returns -1 when no option's AudioDevice equals the command's voice, which
        // clears the combo selection.
        voiceComboBox.SelectedIndex = voiceOptions.ToList().FindIndex(option => Equals(option.AudioDevice, item.Model.Voice));
        addButton2.Enabled = !string.IsNullOrWhiteSpace(nameTextBox4.Text);
        removeButton2.Enabled = true;
    }

    private void OnVoiceComboSelectionChanged(object sender, EventArgs e)
    {
        if (voiceList.SelectedItems.Count != 1)
        {
            return;
        }

        var item = voiceList.SelectedItems[0] as VoiceCommandListItem;
        if (item == null)
        {
            throw new InvalidOperationException("The selected entry is not a voice command.");
        }

        var comboBox = (ComboBox)sender;
        // A cleared combo selection leaves the command's voice as it was rather than setting it to
        // null.
        if (comboBox.SelectedItem == null)
        {
            return;
        }

        var snapshot = comboBox.SelectedItem as VoiceProfileSnapshot;
        if (snapshot == null)
        {
            throw new InvalidOperationException("The selected entry is not a voice.");
        }

        item.Model.Voice = snapshot.AudioDevice;
    }

    private void OnRemoveCommandClicked(object sender, EventArgs e)
    {
        if (voiceList.SelectedItems.Count != 1)
        {
            return;
        }

        var item = voiceList.SelectedItems[0] as VoiceCommandListItem;
        if (item == null)
        {
            throw new InvalidOperationException("The selected entry is not a voice command.");
        }

        item.DetachVoice();
        // item.Index is read while the item is still in the list, so the removal must come before
        // anything else drops it.
        voiceList.Items.RemoveAt(item.Index);
        settings.customCommands.Commands.Remove(item.Model);
        settings.Save();
        addButton2.Enabled = !string.IsNullOrWhiteSpace(nameTextBox4.Text);
        removeButton2.Enabled = false;
    }

    private void OnAddCommandClicked(object sender, EventArgs e)
    {
        // The new command starts with no voice. Add is enabled only for non-blank text, but the
        // text is stored untrimmed and duplicates are not checked.
        var command = new VoiceCommand { Command = nameTextBox4.Text };
        voiceList.Items.Add(new VoiceCommandListItem(command));
        settings.customCommands.Commands.Add(command);
        settings.Save();
        // Clearing the selection and the text box resets the editor for the next entry.
        voiceList.SelectedItems.Clear();
        nameTextBox4.Text = string.Empty;
    }

    private void OnNameTextChanged(object sender, EventArgs e)
    {
        addButton2.Enabled = !string.IsNullOrWhiteSpace(nameTextBox4.Text);
    }

    private void OnPermissionCheckedChanged(object sender, EventArgs e)
    {
        var checkBox = (CheckBox)sender;
        // Tag must hold a boxed UserRole, or the cast throws. For example, with Permissions 0b011
        // and role 0b010 unchecked, 0b011 & ~0b010 leaves 0b001.
        var role = (UserRole)checkBox.Tag;

        if (checkBox.Checked)
        {
            settings.customCommands.Permissions |= role;
        }
        else
        {
            settings.customCommands.Permissions &= ~role;
        }

        settings.Save();
    }

    private void OnAwsAccessKeyChanged(object sender, EventArgs e)
    {
        // Only the in-memory settings change here, because none of the credential handlers calls
        // Save.
        settings.textToSpeech.AwsAccessKeyId = ((TextBox)sender).Text;
    }

    private void OnAwsSecretKeyChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.AwsSecretAccessKey = ((TextBox)sender).Text;
    }

    private void OnAzureKeyChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.AzureSubscriptionKey = ((TextBox)sender).Text;
    }

    private void OnAzureRegionChanged(object sender, EventArgs e)
    {
        settings.textToSpeech.AzureServiceRegion = ((TextBox)sender).Text;
    }

    private void OnRevealSecretToggled(object sender, EventArgs e)
    {
        // A PasswordChar of '\0' shows the text plainly, so each click flips between plain text
        // and a bullet mask.
        secretTextBox.PasswordChar = secretTextBox.PasswordChar == '\0' ? '●' : '\0';
        // The comparison ignores case, and any label other than the Show text becomes Show.
        revealButton.Text = string.Equals(revealButton.Text, ShowSecretText, StringComparison.OrdinalIgnoreCase)
            ? HideSecretText
            : ShowSecretText;
    }

    private void OnEnabledEngineDoubleClick(object sender, EventArgs e)
    {
        // A double-click with nothing selected (an empty list) turns no engine off.
        if (enabledEnginesListBox.SelectedItem == null)
        {
            return;
        }

        var voiceType = (VoiceType)enabledEnginesListBox.SelectedItem;

        if (enabledVoiceTypes.Count != 0)
        {
            enabledVoiceTypes.Remove(voiceType);
        }

        settings.textToSpeech.EnabledVoiceTypes.Remove(voiceType);
        // The deactivation is not awaited. Speak stays disabled until OnVoiceReady turns it back
        // on.
        speechEngine.DeactivateEngineAsync(voiceType);
        speakButton2.Enabled = false;
        engineButtons[voiceType].Enabled = true;
        settings.Save();
    }

    private void OnVoiceReady(object sender, EventArgs e)
    {
        speakButton2.Enabled = true;
    }

    private void OnBrowseConfigClicked(object sender, EventArgs e)
    {
        browseDialog.Filter = ConfigFileFilter;
        browseDialog.Title = ConfigFileTitle;
        // Prefilling FileName opens the dialog on the current path. On cancel nothing changes, and
        // a chosen file is not saved here.
        browseDialog.FileName = configPathTextBox.Text;

        if (browseDialog.ShowDialog() == DialogResult.OK)
        {
            configPathTextBox.Text = browseDialog.FileName;
            settings.textToSpeech.GoogleJsonConfig = browseDialog.FileName;
        }
    }
}
