/*
 * Drives two parts of the form: editing the weighted reward messages of one selected reward, and
 * managing named ignored-voice profiles. Reward message edits are written into the selected list
 * item's Message, then the reward is invalidated and settings are saved. Profile handlers keep
 * ignoredProfileChoices and presetComboBox in step, with a leading "Default" entry whose Id is
 * null. ShowSelectedProfile sets selectedProfile and hands it to speechEngine. The mouse-up
 * handlers move one string between paired list boxes, mirror that move in selectedProfile, save,
 * and reapply the profile.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form {
	private void OnUpdateRewardTextClick(object sender, EventArgs e) {
		if (itemList.SelectedIndices.Count != 1)
			return;

		var voiceItem = itemList.SelectedItems[0] as RewardListItem;
		if (voiceItem == null)
			throw new ApplicationException("Cannot be null");

		if (rewardTextListView.SelectedIndices.Count == 1) {
			var filterItem = rewardTextListView.SelectedItems[0] as WeightedMessageListItem;
			if (filterItem == null)
				throw new ApplicationException("Cannot be null");
			
			// The parse result is not checked, so text that does not parse, such as "abc" or "",
			// stores a weight of 0.
			float.TryParse(rewardWeightTextBox.Text, out var weight);
			
			filterItem.Message.Weight  = weight;
			filterItem.Message.Enabled = rewardTextEnabledCheckBox.Checked;
			filterItem.Message.String  = rewardStringTextBox.Text;
			// Invalidate runs only after all three message fields have been written.
			voiceItem.Reward.Invalidate();
			
			settings.Save();
		}
	}

	private void UpdateRewardTextButtons(object sender, EventArgs e) {
		// Saving needs a non-blank filter string; an empty weight is accepted because the parse in
		// OnUpdateRewardTextClick then stores 0.
		addButton3.Enabled =
			!string.IsNullOrWhiteSpace(rewardStringTextBox.Text) &&
			(string.IsNullOrWhiteSpace(rewardWeightTextBox.Text) ||
			 float.TryParse(rewardWeightTextBox.Text, out _));

		// Update needs exactly one selected message and the same valid input that enables the add
		// button.
		updateRewardTextButton.Enabled =
			rewardTextListView.SelectedItems.Count == 1 &&
			addButton3.Enabled;
	}

	private void OnRewardTextSelectionChanged(object sender, EventArgs e) {
		if (rewardTextListView.SelectedItems.Count != 1) {
			updateRewardTextButton.Enabled = false;
			removeRewardTextButton.Enabled = false;
			return;
		}
		
		var filterItem = rewardTextListView.SelectedItems[0] as WeightedMessageListItem;
		if (filterItem == null)
			throw new ApplicationException("Cannot be null");

		rewardStringTextBox.Text          = filterItem.Message.String;
		updateRewardTextButton.Enabled    = true;
		removeRewardTextButton.Enabled    = true;
		rewardTextEnabledCheckBox.Checked = filterItem.Message.Enabled;
		// The "0.0" format shows one decimal, so a weight of 1.26 appears as "1.3". Pressing
		// update afterwards stores 1.3.
		rewardWeightTextBox.Text          = filterItem.Message.Weight.ToString("0.0");
	}

	void LoadProfileItems() {
		// "Default" goes in first so that it sits at index 0, which DeleteProfile selects after a
		// removal.
		ignoredProfileChoices.Add(new IgnoreProfileItem {
			Name = "Default",
			Id   = null
		});

		foreach (var profile in settings.ignoredVoicesProfiles)
			ignoredProfileChoices.Add(new IgnoreProfileItem(profile));

		// When selectedProfile is null, both Ids are null and the match is "Default" at index 0.
		// When no Id matches, the index is -1 and the combo box shows no selection.
		var selectedIndex = ignoredProfileChoices.ToList().FindIndex(item =>
			item.Id == selectedProfile?.Id);
			
		presetComboBox.Items.Clear();
		presetComboBox.Items.AddRange(ignoredProfileChoices.ToArray());
		presetComboBox.SelectedIndex = selectedIndex;
	}

	private void ShowSelectedProfile(object sender, EventArgs e) {
		var selectedItem = presetComboBox.SelectedItem as IgnoreProfileItem;
		if (selectedItem == null)
			throw new ApplicationException("Cannot be null");

		var profileId = selectedItem.Id;
		settings.IgnoredVoicesProfile = profileId;

		// This yields null when no stored profile has the item's Id, as for "Default", whose Id is
		// null.
		selectedProfile = settings.ignoredVoicesProfiles.FirstOrDefault(profile => profile.Id == selectedItem.Id);

		speechEngine.ApplyIgnoredVoices(selectedProfile);

		// The profile lists are hidden for "Default". Hidden controls get no mouse events, so the
		// mouse-up handlers below, which dereference selectedProfile, cannot fire then.
		primaryList.Visible                  = profileId != null;
		activeListBox.Visible                = profileId != null;
		filteredListBox.Visible              = profileId != null;
		profileUsersListBox.Visible = profileId != null;

		newNameTextBox.Text                  = profileId != null ? selectedItem.Name : string.Empty;
		deleteProfileButton.Visible = profileId != null;
		RefreshVoiceLists();
	}

	
	private void UpdateCreateButton(object sender, EventArgs e) {
		createButton.Enabled = !string.IsNullOrWhiteSpace(newNameTextBox.Text);
	}
	
	private void CreateProfile(object sender, EventArgs e) {
		var name = newNameTextBox.Text.Trim();

		// A name that matches an existing one exactly, after trimming, is ignored without a
		// message.
		if (settings.ignoredVoicesProfiles.Any(profile => profile.Name == name))
			return;
		
		var newProfile = new IgnoreProfile {
			Id   = Guid.NewGuid(),
			Name = name
		};
		settings.ignoredVoicesProfiles.Add(newProfile);

		var newItem = new IgnoreProfileItem(newProfile);
		
		ignoredProfileChoices.Add(newItem);
		// The new profile is added but not selected, so the current selection stays.
		presetComboBox.Items.Add(newItem);
		createButton.Enabled = false;
	}

	private void DeleteProfile(object sender, EventArgs e) {
		var selectedItem = presetComboBox.SelectedItem as IgnoreProfileItem;
		if (selectedItem == null)
			throw new ApplicationException("Cannot be null");

		// The profile is removed before switching to "Default", since ShowSelectedProfile then
		// resets selectedProfile to null.
		settings.ignoredVoicesProfiles.Remove(selectedProfile);
		presetComboBox.SelectedIndex = 0;
		
		selectedItem.Detach();
		ignoredProfileChoices.Remove(selectedItem);
		presetComboBox.Items.Remove(selectedItem);
	}
	
	/// <summary>
	/// Moves the clicked entry from filteredListBox into profileUsersListBox and adds it to the
	/// profile's Users.
	/// </summary>
	private void HandleIncludedListMouseUp(object sender, MouseEventArgs e) {
		if (filteredListBox.SelectedIndex == -1)
			return;

		var entry = filteredListBox.SelectedItems[0] as string;

		profileUsersListBox.Items.Add(entry);
		selectedProfile.Users.Add(entry);
		filteredListBox.Items.Remove(entry);
		
		// Settings are saved before the profile is reapplied to the speech engine. The other three
		// handlers follow the same order.
		settings.Save();
		speechEngine.ApplyIgnoredVoices(selectedProfile);
	}
	
	private void HandleTagListMouseUp(object sender, MouseEventArgs e) {
		if (profileUsersListBox.SelectedIndex == -1)
			return;

		var entry = profileUsersListBox.SelectedItems[0] as string;
		
		filteredListBox.Items.Add(entry);
		profileUsersListBox.Items.Remove(entry);
		selectedProfile.Users.Remove(entry);
		
		settings.Save();
		speechEngine.ApplyIgnoredVoices(selectedProfile);
	}

	/// <summary>
	/// Moves the clicked entry from activeListBox into primaryList and adds it to the profile's
	/// Voices. HandlePrimaryListMouseUp reverses this move.
	/// </summary>
	private void HandleSecondaryListMouseUp(object sender, MouseEventArgs e) {
		if (activeListBox.SelectedIndex == -1)
			return;

		var entry = activeListBox.SelectedItems[0] as string;

		primaryList.Items.Add(entry);
		activeListBox.Items.Remove(entry);
		
		selectedProfile.Voices.Add(entry);
		
		settings.Save();
		speechEngine.ApplyIgnoredVoices(selectedProfile);
	}
	
	private void HandlePrimaryListMouseUp(object sender, MouseEventArgs e) {
		if (primaryList.SelectedIndex == -1)
			return;

		var entry = primaryList.SelectedItems[0] as string;

		selectedProfile.Voices.Remove(entry);

		primaryList.Items.Remove(entry);
		activeListBox.Items.Add(entry);
		
		settings.Save();
		speechEngine.ApplyIgnoredVoices(selectedProfile);
	}
}
