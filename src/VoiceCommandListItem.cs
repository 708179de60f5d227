/*
 * Shows a VoiceCommand as a ListView row: the command text, then the name of the voice profile it
 * refers to, found through the ProfileRepository from AppBootstrap.Services. The row listens to
 * both the command and the profile it resolved. A command change looks up the profile again and
 * moves the subscription if the profile is a different object. A profile change refreshes only the
 * name cell. Events raised off the UI thread are re-posted with BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class VoiceCommandListItem
    : ListViewItem
{
    private readonly VoiceCommand _command;
    private VoiceProfile _profile;
    private readonly ProfileRepository _profileRepository;

    public VoiceCommand Model => _command;

    public VoiceCommandListItem(VoiceCommand command)
    {
        _profileRepository = (ProfileRepository)AppBootstrap.Services.GetService(typeof(ProfileRepository));

        _command = command;
        Tag = command;
        // Subscribed for the row's lifetime; DetachVoice unsubscribes when the row is discarded.
        _command.PropertyChanged += OnCommandChanged;
        Text = command.Command;
        // A null result leaves the name cell empty and no profile subscription.
        _profile = _profileRepository.FindProfile(_command.Voice, Array.Empty<Guid?>());
        if (_profile != null)
            _profile.PropertyChanged += OnVoiceChanged;

        SubItems.Add(_profile?.Name ?? String.Empty);
    }

    /// <summary>
    /// Unsubscribes from the voice and the command, so neither holds a reference to this row once
    /// the row is discarded.
    /// </summary>
    public void DetachVoice()
    {
        if (_profile != null)
            _profile.PropertyChanged -= OnVoiceChanged;
        _command.PropertyChanged -= OnCommandChanged;
    }

    private void OnVoiceChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ListView.InvokeRequired)
        {
            ListView.BeginInvoke(new Action(() => { OnVoiceChanged(sender, e); }));
            return;
        }

        // Reads the tracked profile rather than sender, so the cell always shows whichever profile
        // the row currently follows.
        SubItems[1].Text = _profile?.Name ?? String.Empty;
    }

    private void OnCommandChanged(object sender, PropertyChangedEventArgs e)
    {
        UpdateUI(e.PropertyName);
    }

    private void UpdateUI(string forPropertyName)
    {
        if (_command == null)
            return;

        if (ListView.InvokeRequired)
        {
            ListView.BeginInvoke(new Action(() => { UpdateUI(forPropertyName); }));
            return;
        }

        switch (forPropertyName)
        {
            default:
                {
                    SubItems[0].Text = _command.Command;
                    VoiceProfile voice = _profileRepository.FindProfile(_command.Voice, Array.Empty<Guid?>());
                    // Swapping only when the reference differs keeps one handler on the current
                    // profile. For example, if Voice moves from profile A to B, the row
                    // unsubscribes from A and subscribes to B, while editing only the command text
                    // finds A again and changes nothing.
                    if (!ReferenceEquals(voice, _profile))
                    {
                        if (_profile != null)
                            _profile.PropertyChanged -= OnVoiceChanged;

                        _profile = voice;
                        if (_profile != null)
                            _profile.PropertyChanged += OnVoiceChanged;
                    }

                    SubItems[1].Text = voice?.Name ?? String.Empty;
                    break;
                }
        }
    }
}
