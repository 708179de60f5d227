using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form {
	private void SaveVoiceSettings(object sender, EventArgs e) {
		if (itemList.SelectedIndices.Count != 1)
			return;

		var voiceItem = itemList.SelectedItems[0] as RewardListItem;
		if (voiceItem == null)
			throw new ApplicationException("Cannot be null");

		if (eventListView.SelectedIndices.Count == 1) {
			var filterItem = eventListView.SelectedItems[0] as WeightedMessageListItem;
			if (filterItem == null)
				throw new ApplicationException("Cannot be null");
			
			// A failed parse leaves weight at 0, so text that is not a number is saved as weight
			// 0.
			float.TryParse(templateTextBox.Text, out var weight);
			
			filterItem.Message.Weight  = weight;
			filterItem.Message.Enabled = enableEffectsCheckBox.Checked;
			filterItem.Message.String  = nameTextBox2.Text;
			voiceItem.Reward.Invalidate();
			
			settings.Save();
		}
	}

	private void UpdateButtonStates2(object sender, EventArgs e) {
		// Saving needs a non-blank filter string; an empty weight is accepted because the parse in
		// SaveVoiceSettings then stores 0.
		addButton3.Enabled =
			!string.IsNullOrWhiteSpace(nameTextBox2.Text) &&
			(string.IsNullOrWhiteSpace(templateTextBox.Text) ||
			 float.TryParse(templateTextBox.Text, out _));

		cancelButton.Enabled =
			eventListView.SelectedItems.Count == 1 &&
			addButton3.Enabled;
	}

	private void LoadVoiceDetails(object sender, EventArgs e) {
		if (eventListView.SelectedItems.Count != 1) {
			cancelButton.Enabled  = false;
			confirmButton.Enabled = false;
			return;
		}
		
		var filterItem = eventListView.SelectedItems[0] as WeightedMessageListItem;
		if (filterItem == null)
			throw new ApplicationException("Cannot be null");

		nameTextBox2.Text             = filterItem.Message.String;
		cancelButton.Enabled          = true;
		confirmButton.Enabled         = true;
		enableEffectsCheckBox.Checked = filterItem.Message.Enabled;
		// Weight is shown with one decimal, so 0.25 is displayed as "0.3" and saving it back
		// without an edit stores 0.3.
		templateTextBox.Text          = filterItem.Message.Weight.ToString("0.0");
	}

	void LoadProfileItems() {
		// The "Default" entry has a null Id and is always at index 0; DeleteProfile relies on that
		// position.
		speakerChoices.Add(new IgnoreProfileItem {
			Name = "Default",
			Id   = null
		});

		foreach (var profile in settings.ignoredVoicesProfiles)
			speakerChoices.Add(new IgnoreProfileItem(profile));

		// With no selected profile, null == null matches "Default"; if nothing matches, the index
		// is -1 and the combo box is left with no selection.
		var selectedIndex = speakerChoices.ToList().FindIndex(item =>
			item.Id == selectedProfile?.Id);
			
		presetComboBox.Items.Clear();
		presetComboBox.Items.AddRange(speakerChoices.ToArray());
		presetComboBox.SelectedIndex = selectedIndex;
	}

	private void ShowSelectedProfile(object sender, EventArgs e) {
		var selectedObject = presetComboBox.SelectedItem;

		var selectedItem = selectedObject as IgnoreProfileItem;
		if (selectedItem == null)
			throw new ApplicationException("Cannot be null");

		var profileId = selectedItem.Id;
		settings.IgnoredVoicesProfile = profileId;

		// A null Id matches no stored profile, so selectedProfile becomes null for "Default" and
		// the edit lists are hidden below.
		selectedProfile = settings.ignoredVoicesProfiles.FirstOrDefault(profile => profile.Id == selectedItem.Id);

		changeNotifier.ApplyIgnoredVoices(selectedProfile);

		primaryList.Visible                  = profileId != null;
		activeListBox.Visible                = profileId != null;
		filteredListBox.Visible              = profileId != null;
		_G7ivDjKSWf2SeDSWz8guaPhevtH.Visible = profileId != null;

		newNameTextBox.Text                  = profileId != null ? selectedItem.Name : string.Empty;
		_3NXnt5zaxATHny1iIaib9xOdm0f.Visible = profileId != null;
		RefreshVoiceLists();
	}

	
	private void UpdateCreateButton(object sender, EventArgs e) {
		createButton.Enabled = !string.IsNullOrWhiteSpace(newNameTextBox.Text);
	}
	
	private void CreateProfile(object sender, EventArgs e) {
		var name = newNameTextBox.Text.Trim();

		// Names are compared after trimming and with exact case, so "a" and "A" can both exist.
		if (settings.ignoredVoicesProfiles.Any(profile => profile.Name == name))
			return;
		
		var newProfile = new IgnoreProfile {
			Id   = Guid.NewGuid(),
			Name = name
		};
		settings.ignoredVoicesProfiles.Add(newProfile);

		var newItem = new IgnoreProfileItem(newProfile);
		
		speakerChoices.Add(newItem);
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
		speakerChoices.Remove(selectedItem);
		presetComboBox.Items.Remove(selectedItem);
	}
	
	private void HandleIncludedListMouseUp(object sender, MouseEventArgs e) {
		if (filteredListBox.SelectedIndex == -1)
			return;

		// Only the first selected entry is moved on each mouse-up.
		var entry = filteredListBox.SelectedItems[0] as string;

		_G7ivDjKSWf2SeDSWz8guaPhevtH.Items.Add(entry);
		// The list boxes and the profile's Tags are changed together so the view matches what is
		// saved and applied.
		selectedProfile.Users.Add(entry);
		filteredListBox.Items.Remove(entry);
		
		settings.Save();
		changeNotifier.ApplyIgnoredVoices(selectedProfile);
	}
	
	private void HandleTagListMouseUp(object sender, MouseEventArgs e) {
		if (_G7ivDjKSWf2SeDSWz8guaPhevtH.SelectedIndex == -1)
			return;

		var entry = _G7ivDjKSWf2SeDSWz8guaPhevtH.SelectedItems[0] as string;
		
		filteredListBox.Items.Add(entry);
		_G7ivDjKSWf2SeDSWz8guaPhevtH.Items.Remove(entry);
		selectedProfile.Users.Remove(entry);
		
		settings.Save();
		changeNotifier.ApplyIgnoredVoices(selectedProfile);
	}

	private void HandleSecondaryListMouseUp(object sender, MouseEventArgs e) {
		if (activeListBox.SelectedIndex == -1)
			return;

		var entry = activeListBox.SelectedItems[0] as string;

		primaryList.Items.Add(entry);
		activeListBox.Items.Remove(entry);
		
		selectedProfile.Voices.Add(entry);
		
		settings.Save();
		changeNotifier.ApplyIgnoredVoices(selectedProfile);
	}
	
	private void HandlePrimaryListMouseUp(object sender, MouseEventArgs e) {
		if (primaryList.SelectedIndex == -1)
			return;

		var entry = primaryList.SelectedItems[0] as string;

		selectedProfile.Voices.Remove(entry);

		primaryList.Items.Remove(entry);
		activeListBox.Items.Add(entry);
		
		settings.Save();
		changeNotifier.ApplyIgnoredVoices(selectedProfile);
	}
}
