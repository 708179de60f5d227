/*
 * Keeps the form's voice lists, profile list and volume setting in step with the settings and
 * speech engine, moving calls from other threads onto the UI thread with BeginInvoke before any
 * control is touched. RefreshVoiceLists splits the engine's voice names between the filtered and
 * active boxes and the boxes holding the ignore profile's users and voices. Added and deleted
 * profiles update the shared voiceOptions binding list, and the device form is built on demand and
 * forgotten once disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void RefreshVoiceLists()
    {
        // When called off the UI thread, the method queues itself on the UI thread and returns, so
        // controls are only changed there.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(RefreshVoiceLists));
            return;
        }

        List<string> profileUsers = new List<string>();
        List<string> profileVoices = new List<string>();
        Guid? ignoredVoicesProfile = settings.IgnoredVoicesProfile;
        if (ignoredVoicesProfile.HasValue)
        {
            Guid profileId = ignoredVoicesProfile.HasValue ? ignoredVoicesProfile.GetValueOrDefault() : Guid.Empty;
            IgnoreProfile profile = settings.ignoredVoicesProfiles.FirstOrDefault(candidate => candidate.Id == profileId);
            if (profile == null)
            {
                // A selected profile id with no matching profile throws instead of falling back to
                // empty lists.
                throw new InvalidOperationException();
            }
            profileVoices = profile.Voices.ToList();
            profileUsers = profile.Users.ToList();
        }

        // Except also drops duplicate names; for engine names A, B, C and users [B], the filtered
        // box shows A and C.
        IEnumerable<string> available = speechEngine.VoiceOptions.Select(voice => voice.DisplayName).Except(profileUsers);
        filteredListBox.Items.Clear();
        filteredListBox.Items.AddRange(available.OrderBy(name => name).Cast<object>().ToArray());
        profileUsersListBox.Items.Clear();
        profileUsersListBox.Items.AddRange(profileUsers.OrderBy(name => name).Cast<object>().ToArray());
        // Unlike the first pair, these two lists are not sorted and keep engine and profile order.
        IEnumerable<string> remaining = speechEngine.VoiceOptions.Select(voice => voice.DisplayName).Except(profileVoices);
        activeListBox.Items.Clear();
        activeListBox.Items.AddRange(remaining.Cast<object>().ToArray());
        primaryList.Items.Clear();
        primaryList.Items.AddRange(profileVoices.Cast<object>().ToArray());
    }

    private void OnVolumeChanged(object sender, EventArgs e)
    {
        // A slider value of 75 becomes 0.75, which is shown and stored.
        float volume = volumeSlider.Value / 100f;
        volumeLabel.Text = string.Format("{0}", volume);
        settings.Volume = volume;
    }

    private void OnProfileAdded(object sender, VoiceProfile profile)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnProfileAdded(sender, profile)));
            return;
        }

        voiceOptions.Add(new VoiceProfileSnapshot(profile));
        VoiceProfileListItem item = new VoiceProfileListItem(profile);
        profileList.Items.Add(item);
        // Clearing first leaves only the new item selected.
        profileList.SelectedItems.Clear();
        item.Selected = true;
        item.EnsureVisible();
    }

    /// <summary>
    /// A deleted profile leaves the voice options every voice combo box is bound to; the reset
    /// then lets each combo box show its own choice again.
    /// </summary>
    private void RemoveVoiceOption(object sender, VoiceProfile profile)
    {
        // Options are matched by AudioDevice against the profile's Id; with no match, option is
        // null and Detach is skipped.
        VoiceProfileSnapshot option = voiceOptions.FirstOrDefault(candidate => candidate.AudioDevice == profile.Id);
        option?.Detach();
        voiceOptions.Remove(option);
        voiceOptions.ResetBindings();
    }

    private void EnsureDeviceFormShown(object sender, EventArgs e)
    {
        if (deviceForm == null)
        {
            deviceForm = serviceResolver.GetDeviceForm();
            deviceForm.Disposed += OnDeviceFormClosed;
        }
        deviceForm.ShowAsChildOf(this);
    }

    private void OnDeviceFormClosed(object sender, EventArgs e)
    {
        // Clearing the field makes the next EnsureDeviceFormShown build a new form rather than
        // show a disposed one.
        deviceForm.Disposed -= OnDeviceFormClosed;
        deviceForm = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
