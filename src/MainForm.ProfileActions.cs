/*
 * Keeps the profile editor in step with the profile list: when exactly one profile is selected,
 * its voices, name, audio device and every setting that uses that profile's Id are shown, and the
 * add, rename, duplicate, delete and device actions go to profileRepository. Each handler first
 * checks that exactly one row is selected, and throws if that row is not a VoiceProfileListItem.
 * Button states are worked out from whether the text box name already exists in the repository.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void RefreshVoiceTree(object sender, EventArgs e)
    {
        // With no selection or several selected, the voice list is emptied and adding a voice is
        // disabled, so no voice can be added to an unclear target.
        if (this.profileList.SelectedItems.Count != 1)
        {
            this.addVoiceButton.Enabled = false;
            this.profileVoiceList.Items.Clear();
            return;
        }

        var selection = new SelectionState();
        selection.Context = this.profileList.SelectedItems[0] as VoiceProfileListItem;
        if (selection.Context == null)
        {
            throw new ArgumentNullException(Module.q<string>(36787043));
        }

        this.profileVoiceList.Items.Clear();
        this.profileVoiceList.BeginUpdate();

        foreach (var voice in selection.Context.Profile.Voices)
        {
            this.profileVoiceList.Items.Add(new VoiceSettingsListItem(voice));
        }

        this.profileVoiceList.EndUpdate();

        this.profileNameTextBox.Text = selection.Context.Profile.Name;
        this.addVoiceButton.Enabled = true;

        this.voiceTree.BeginUpdate();
        this.voiceTree.Nodes.Clear();
        // Id is assigned before the Where filters below run, and those filters are methods of this
        // same selection object.
        selection.Id = selection.Context.Profile.Id;

        if (this.settings.DefaultVoice == selection.Id)
        {
            this.voiceTree.Nodes.Add(Module.p<string>(-15141861));
        }

        if (this.settings.HighlightVoice == selection.Id)
        {
            this.voiceTree.Nodes.Add(Module.p<string>(629450276));
        }

        if (this.settings.events.Voice == selection.Id)
        {
            this.voiceTree.Nodes.Add(Module.p<string>(-442556335));
        }

        // Each group node is added only if its filter matched something, so the tree never shows
        // empty headings.
        var commandsTree = new TreeNode(Module.t<string>(-401600593));
        commandsTree.Nodes.AddRange(this.settings.customCommands.Commands
            .Where(selection.MatchesCommandVoice)
            .Select(DelegateCache.Instance.GetCommandNode)
            .ToArray());

        if (commandsTree.Nodes.Count > 0)
        {
            this.voiceTree.Nodes.Add(commandsTree);
        }

        var rewardsTree = new TreeNode(Module.p<string>(-225378672));
        rewardsTree.Nodes.AddRange(this.settings.channelPoints.Rewards
            .Where(selection.MatchesChannelVoice)
            .Select(DelegateCache.Instance.GetNameNode)
            .ToArray());

        if (rewardsTree.Nodes.Count > 0)
        {
            this.voiceTree.Nodes.Add(rewardsTree);
        }

        var viewersTree = new TreeNode(Module.s<string>(1626389410));
        viewersTree.Nodes.AddRange(this.viewerCache.GetViewers()
            .Where(selection.MatchesParticipantVoice)
            .Select(DelegateCache.Instance.GetItemNode)
            .ToArray());

        if (viewersTree.Nodes.Count > 0)
        {
            this.voiceTree.Nodes.Add(viewersTree);
        }

        // A lone placeholder node is added when no setting, command, reward or viewer uses this
        // profile, so the tree is never blank.
        if (this.voiceTree.Nodes.Count == 0)
        {
            this.voiceTree.Nodes.Add(Module.p<string>(1925575402));
        }

        this.voiceTree.ExpandAll();
        this.voiceTree.EndUpdate();

        // FindIndex returns -1 when no device matches, and setting SelectedIndex to -1 leaves the
        // combo box with nothing selected.
        this.profileDeviceComboBox.SelectedIndex = this.profileDevices.FindIndex(selection.MatchesDeviceVoice);
    }

    private void OnProfileDeviceChanged(object sender, EventArgs e)
    {
        if (this.profileList.SelectedItems.Count != 1)
        {
            return;
        }

        var item = this.profileList.SelectedItems[0] as VoiceProfileListItem;
        if (item == null)
        {
            throw new ArgumentNullException(Module.t<string>(-739433717));
        }

        // A null SelectedItem, as after SelectedIndex -1, fails the type test, so no device is
        // saved.
        if (this.profileDeviceComboBox.SelectedItem is AudioDevice device)
        {
            this.profileRepository.SetAudioDevice(item.Profile, device.Identifier);
        }
    }

    private void OnDeleteProfileClick(object sender, EventArgs e)
    {
        if (this.profileList.SelectedItems.Count != 1)
        {
            return;
        }

        var item = this.profileList.SelectedItems[0] as VoiceProfileListItem;
        if (item == null)
        {
            throw new ArgumentNullException(Module.q<string>(36787043));
        }

        // The profile is removed from the repository first, and only then is its row taken out of
        // the list.
        this.profileRepository.RemoveProfile(item.Profile);

        this.profileList.SelectedItems.Clear();
        this.profileList.Items.Remove(item);
    }

    private void OnDuplicateProfileClick(object sender, EventArgs e)
    {
        if (this.profileList.SelectedItems.Count != 1)
        {
            return;
        }

        var item = this.profileList.SelectedItems[0] as VoiceProfileListItem;
        if (item == null)
        {
            throw new ArgumentNullException(Module.s<string>(-484754264));
        }

        // The first candidate is the original name plus a fixed suffix. Because counter is
        // pre-incremented, the first formatted retry uses 2, then 3, and so on until a free name
        // is found.
        var name    = string.Concat(item.Profile.Name, Module.p<string>(208976654));
        var counter = 1;

        while (this.profileRepository.ProfileNameExists(name))
        {
            name = string.Format(Module.t<string>(-1382812193), item.Profile.Name, ++counter);
        }

        var profile = this.profileRepository.AddProfile(name);

        // Each voice of the source profile is added to the new profile, which copies its voice
        // list.
        foreach (var voice in item.Profile.Voices)
        {
            this.profileRepository.AddVoice(profile, voice);
        }
    }

    private void OnProfileNameTextChanged(object sender, EventArgs e)
    {
        var nameExists = this.profileRepository.ProfileNameExists(this.profileNameTextBox.Text);

        if (this.profileList.SelectedItems.Count == 1)
        {
            var item = this.profileList.SelectedItems[0] as VoiceProfileListItem;
            if (item == null)
            {
                throw new ArgumentNullException(Module.r<string>(-1071393899));
            }

            var nameChanged = item.Profile.Name != this.profileNameTextBox.Text;
            // Rename stays enabled unless the text differs from the current name and also matches
            // another profile. For example, unchanged text exists but is not a change, so Rename
            // is enabled, while another profile's name disables it.
            this.renameProfileButton.Enabled = !(nameChanged & nameExists);
        }

        // Add is enabled only for names that are not already used.
        this.addProfileButton.Enabled = !nameExists;
    }

    private void OnAddProfileClick(object sender, EventArgs e)
    {
        // This handler does no duplicate check itself. It relies on OnProfileNameTextChanged
        // having disabled the button for existing names.
        this.profileRepository.AddProfile(this.profileNameTextBox.Text);
    }

    private void OnRenameClicked(object sender, EventArgs e)
    {
        if (this.profileList.SelectedItems.Count != 1)
        {
            return;
        }

        var item = this.profileList.SelectedItems[0] as VoiceProfileListItem;
        if (item == null)
        {
            throw new ArgumentNullException(Module.q<string>(36787043));
        }

        this.profileRepository.RenameProfile(item.Profile, this.profileNameTextBox.Text);

        // After renaming, the text box holds a name that now exists, so both actions are disabled
        // until the text changes.
        this.renameProfileButton.Enabled = false;
        this.addProfileButton.Enabled    = false;
    }

    private void OnProfileVoiceListMouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right)
        {
            return;
        }

        if (this.profileList.SelectedItems.Count != 1)
        {
            return;
        }

        var hitTest = this.profileVoiceList.HitTest(e.X, e.Y);

        // The remove item is enabled only when the right click lands on a voice row; the
        // menu's Tag then holds that row for the handler.
        this.removeVoiceMenuItem.Enabled = false;
        // Clearing needs no row under the cursor, so it is enabled on any right click while a
        // profile is selected.
        this.clearVoicesMenuItem.Enabled = true;

        var voiceItem = hitTest.Item as VoiceSettingsListItem;
        if (voiceItem != null)
        {
            this.voiceContextMenu.Tag        = voiceItem;
            this.removeVoiceMenuItem.Enabled = true;
        }

        // Cursor.Position is in screen coordinates, which is what this Show overload takes.
        this.voiceContextMenu.Show(Cursor.Position);
    }
}
