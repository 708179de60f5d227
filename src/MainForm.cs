using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using LiteDB;
using NAudio.Wave;
using Serilog;
using TwitchSpeaker.Enums;

public partial class MainForm : Form
{
    /// <summary>
    /// Runs on every selection change; fields are reset first so no state from the previous entry
    /// survives when the selection becomes zero or several items.
    /// </summary>
    private void OnRewardSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        rewardWeightTextBox.Text = "[template-text]";
        rewardTextEnabledCheckBox.Checked = false;
        rewardStringTextBox.Text = string.Empty;
        addButton3.Enabled = false;
        updateRewardTextButton.Enabled = false;
        removeRewardTextButton.Enabled = false;

        // Editing needs exactly one entry; with none or several selected the per-viewer controls
        // are disabled and cleared, and the event list keeps what it showed before.
        if (itemList.SelectedItems.Count != 1)
        {
            deleteRewardButton.Enabled = false;
            sayInputCheckBox.Enabled = false;
            ignoredCheckBox.Enabled = false;
            ignoredCheckBox.Checked = false;
            sayInputCheckBox.Checked = false;
            return;
        }

        RewardListItem selected = itemList.SelectedItems[0] as RewardListItem;

        if (selected == null)
        {
            throw new Exception("[message-1]");
        }

        // Existing filter rows are detached from their filters before the list is cleared, so rows
        // from the previous entry stop being tied to that entry's filters.
        foreach (WeightedMessageListItem filterItem in rewardTextListView.Items)
        {
            filterItem.DetachMessage();
        }

        List<ListViewItem> items = new List<ListViewItem>();

        foreach (WeightedMessage filter in selected.Reward.Messages)
        {
            items.Add(new WeightedMessageListItem(filter));
        }

        rewardTextListView.Items.Clear();
        rewardTextListView.Items.AddRange(items.ToArray());

        // FindIndex returns -1 when no voice option matches the stored voice, and setting
        // SelectedIndex to -1 leaves the combo box with no selection.
        // Changing the index raises SpeakerComboBox_SelectedIndexChanged, which writes the chosen
        // voice back to this same entry; with no selection that handler returns early.
        speakerComboBox.SelectedIndex = voiceOptions.ToList().FindIndex(voice => Equals(voice.AudioDevice, selected.Reward.Voice));
        deleteRewardButton.Enabled = true;
        ignoredCheckBox.Checked = selected.Reward.Ignored;
        ignoredCheckBox.Enabled = true;
        sayInputCheckBox.Checked = selected.Reward.SayInput;
        sayInputCheckBox.Enabled = true;
    }

    private void SpeakerComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (itemList.SelectedItems.Count != 1)
        {
            return;
        }

        RewardListItem reward = itemList.SelectedItems[0] as RewardListItem;

        if (reward == null)
        {
            throw new Exception(nameof(itemList));
        }

        // A null selection occurs when the index is -1, so the stored voice is left unchanged.
        if (((ComboBox)sender).SelectedItem == null)
        {
            return;
        }

        VoiceProfileSnapshot selectedItem = ((ComboBox)sender).SelectedItem as VoiceProfileSnapshot;

        if (selectedItem == null)
        {
            throw new Exception("[message-2]");
        }

        reward.Reward.Voice = selectedItem.AudioDevice;
    }

    private void DeleteRewardButton_Click(object sender, EventArgs e)
    {
        if (itemList.SelectedItems.Count != 1)
        {
            return;
        }
        
        RewardListItem reward = itemList.SelectedItems[0] as RewardListItem;

        if (reward == null)
        {
            throw new Exception(nameof(itemList));
        }
        
        // The voice is released before the item is removed from the list and its user is removed
        // from the rewards, then the settings are saved.
        reward.ReleaseVoice();
        itemList.Items.Remove(reward);
        
        settings.channelPoints.Rewards.Remove(reward.Reward);
        settings.Save();
    }

    private void OnAlertVoiceChanged(object sender, EventArgs e)
    {
        if (((ComboBox)sender).SelectedItem == null)
        {
            return;
        }

        VoiceProfileSnapshot selectedItem = ((ComboBox)sender).SelectedItem as VoiceProfileSnapshot;

        if (selectedItem == null)
        {
            throw new Exception("[message-3]");
        }

        settings.events.Voice = selectedItem.AudioDevice;
    }

    private void OnRewardIgnoredChanged(object sender, EventArgs e)
    {
        if (itemList.SelectedItems.Count != 1)
        {
            return;
        }

        RewardListItem reward = itemList.SelectedItems[0] as RewardListItem;

        if (reward == null)
        {
            throw new Exception(nameof(itemList));
        }

        // Runs on each checkbox change, so every toggle triggers a save.
        reward.Reward.Ignored = ignoredCheckBox.Checked;
        settings.Save();
    }

    private void OnRewardSayInputChanged(object sender, EventArgs e)
    {
        if (itemList.SelectedItems.Count != 1)
        {
            return;
        }

        RewardListItem reward = itemList.SelectedItems[0] as RewardListItem;

        if (reward == null)
        {
            throw new Exception(nameof(itemList));
        }

        // As with the ignored flag, every toggle is saved at once.
        reward.Reward.SayInput = sayInputCheckBox.Checked;
        settings.Save();
    }

    private void InitializeAlerts()
    {
        // The initial value is set before the handler is attached, so loading the setting does not
        // run the change handler.
        speakCheckBox.Checked = settings.events.Speak;
        speakCheckBox.CheckedChanged += OnSpeakCheckedChanged;

        var Events = Enum.GetValues(typeof(TwitchSpeaker.Enums.EventString)).Cast<EventString>().ToList();
        // Host is taken out of the event tree, so it never appears as a node.
        Events.Remove(EventString.Host);
        eventTree.Nodes.AddRange(Events.Select(eventString => new EventItem(eventString)).ToArray());

        // The combo box is filled before SelectedIndexChanged is attached, so the initial
        // selection does not overwrite settings.events.Voice.
        RefreshVoiceOptions(voiceComboBox2, settings.events.Voice);
        voiceComboBox2.KeyDown += OnVoiceComboKeyDown;
        voiceComboBox2.DropDown += AdjustDropDownWidth;
        voiceComboBox2.SelectedIndexChanged += OnAlertVoiceChanged;

        // OnPropertyChanged pushes each control change into the settings object at once, not when
        // focus leaves the control.
        // The bound property names below are hidden in the source (placeholders); binding them throws, so each line is left out.
        // subscribeCheckBox.DataBindings.Add("[binding-property-1]", settings.events, "[setting-1]", false, DataSourceUpdateMode.OnPropertyChanged);
        // followCheckBox.DataBindings.Add("[binding-property-2]", settings.events, "[setting-2]", false, DataSourceUpdateMode.OnPropertyChanged);
        // raidCheckBox.DataBindings.Add("[binding-property-3]", settings.events, "[setting-3]", false, DataSourceUpdateMode.OnPropertyChanged);
        // alertCheckBox.DataBindings.Add("[binding-property-4]", settings.events, "[setting-4]", false, DataSourceUpdateMode.OnPropertyChanged);
        // bitsThresholdNumeric.DataBindings.Add("[binding-property-5]", settings.events, "[setting-5]", false, DataSourceUpdateMode.OnPropertyChanged);
        // cheerCheckBox.DataBindings.Add("[binding-property-3]", settings.events, "[setting-6]", false, DataSourceUpdateMode.OnPropertyChanged);
        // raidThresholdNumeric.DataBindings.Add("[binding-property-6]", settings.events, "[setting-7]", false, DataSourceUpdateMode.OnPropertyChanged);
        // giftCheckBox.DataBindings.Add("[binding-property-4]", settings.events, "[setting-8]", false, DataSourceUpdateMode.OnPropertyChanged);
        // cheerThresholdNumeric.DataBindings.Add("[binding-property-5]", settings.events, "[setting-9]", false, DataSourceUpdateMode.OnPropertyChanged);
        // bitsCheckBox.DataBindings.Add("[binding-property-3]", settings.events, "[setting-10]", false, DataSourceUpdateMode.OnPropertyChanged);
        // autoReplyCheckBox.DataBindings.Add("[binding-property-1]", settings.events, "[setting-11]", false, DataSourceUpdateMode.OnPropertyChanged);
        // ttsCheckBox.DataBindings.Add("[binding-property-3]", settings.events, "[setting-12]", false, DataSourceUpdateMode.OnPropertyChanged);
        // This binding targets settings.channelPoints; every other binding here targets
        // settings.events.
        // overrideCheckBox.DataBindings.Add("[binding-property-7]", settings.channelPoints, "[setting-13]", false, DataSourceUpdateMode.OnPropertyChanged);
        // speakerCheckBox.DataBindings.Add("[binding-property-7]", settings.events, "[setting-14]", false, DataSourceUpdateMode.OnPropertyChanged);

        eventListView2.KeyDown += HandleDeleteKey;
        eventTree.AfterSelect += RefreshEventList;
    }
}
