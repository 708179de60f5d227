using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// List row showing a voice command and the name of its voice; it listens to both the command and
/// the voice so the row stays current.
/// </summary>
public class VoiceCommandListItem
    : ListViewItem
{
    private readonly VoiceCommand _speakerCommand;
    private VoiceProfile _speechVoice;
    private readonly ProfileRepository _appSpeechService;

    public VoiceCommand Model => _speakerCommand;

    public VoiceCommandListItem(VoiceCommand speakerCommand)
    {
        _appSpeechService = (ProfileRepository)AppBootstrap.Services.GetService(typeof(ProfileRepository));

        _speakerCommand = speakerCommand;
        Tag = speakerCommand;
        // Subscribed for the row's lifetime; DetachVoice unsubscribes when the row is discarded.
        _speakerCommand.PropertyChanged += OnConfigChanged;
        Text = speakerCommand.Command;
        // A null result means no profile was found; the row then shows an empty voice name.
        _speechVoice = _appSpeechService.FindProfile(_speakerCommand.Voice, Array.Empty<Guid?>());
        if (_speechVoice != null)
            _speechVoice.PropertyChanged += OnVoiceChanged;

        SubItems.Add(_speechVoice?.Name ?? String.Empty);
    }

    /// <summary>
    /// Unsubscribes from the voice and the command, so neither holds a reference to this row once
    /// the row is discarded.
    /// </summary>
    public void DetachVoice()
    {
        if (_speechVoice != null)
            _speechVoice.PropertyChanged -= OnVoiceChanged;
        _speakerCommand.PropertyChanged -= OnConfigChanged;
    }

    private void OnVoiceChanged(object sender, PropertyChangedEventArgs e)
    {
        // Profile events may arrive off the interface thread; the handler re-posts itself there
        // before touching sub-items.
        if (ListView.InvokeRequired)
        {
            ListView.BeginInvoke(new Action(() => { OnVoiceChanged(sender, e); }));
            return;
        }

        // Reads the field rather than the sender, so it always shows the currently tracked
        // profile.
        SubItems[1].Text = _speechVoice?.Name ?? String.Empty;
    }

    private void OnConfigChanged(object sender, PropertyChangedEventArgs e)
    {
        UpdateUI(e.PropertyName);
    }

    private void UpdateUI(string forPropertyName)
    {
        if (_speakerCommand == null)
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
                    SubItems[0].Text = _speakerCommand.Command;
                    VoiceProfile voice = _appSpeechService.FindProfile(_speakerCommand.Voice, Array.Empty<Guid?>());
                    // Rebinding only when the profile instance changes keeps exactly one
                    // subscription, so a profile never ends up with duplicate handlers.
                    if (!ReferenceEquals(voice, _speechVoice))
                    {
                        if (_speechVoice != null)
                            _speechVoice.PropertyChanged -= OnVoiceChanged;

                        _speechVoice = voice;
                        if (_speechVoice != null)
                            _speechVoice.PropertyChanged += OnVoiceChanged;
                    }

                    SubItems[1].Text = voice?.Name ?? String.Empty;
                    break;
                }
        }
    }
}
