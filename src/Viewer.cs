using System;
using System.ComponentModel;
using Twitch.Common.Enums;

/// <summary>
/// A viewer as the viewer cache keeps and saves them: who they are, presence, role, flags and
/// voice.
/// </summary>
public class Viewer : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _id, _name, _display, _nickname, _type, _source;
    private ViewerRole _role;
    private bool _present, _subscribed, _timedOut, _forced, _regular, _ignored;
    private DateTime _lastActive;
    private VoiceSettings _lastVoice;
    private Guid? _lastVoiceDevice, _voice;

    public string Id { get => _id; set => this.Set(ref _id, value, PropertyChanged); }
    public string Name { get => _name; set => this.Set(ref _name, value, PropertyChanged); }
    public string Display { get => _display; set => this.Set(ref _display, value, PropertyChanged); }
    public string Nickname { get => _nickname; set => this.Set(ref _nickname, value, PropertyChanged); }
    public string Type { get => _type; set => this.Set(ref _type, value, PropertyChanged); }
    public string Source { get => _source; set => this.Set(ref _source, value, PropertyChanged); }
    public ViewerRole Role { get => _role; set => this.Set(ref _role, value, PropertyChanged); }
    public bool Present { get => _present; set => this.Set(ref _present, value, PropertyChanged); }
    public bool Subscribed { get => _subscribed; set => this.Set(ref _subscribed, value, PropertyChanged); }
    public bool TimedOut { get => _timedOut; set => this.Set(ref _timedOut, value, PropertyChanged); }
    public bool Forced { get => _forced; set => this.Set(ref _forced, value, PropertyChanged); }
    public bool Regular { get => _regular; set => this.Set(ref _regular, value, PropertyChanged); }
    public bool Ignored { get => _ignored; set => this.Set(ref _ignored, value, PropertyChanged); }
    public DateTime LastActive { get => _lastActive; set => this.Set(ref _lastActive, value, PropertyChanged); }
    public VoiceSettings LastVoice { get => _lastVoice; set => this.Set(ref _lastVoice, value, PropertyChanged); }
    public Guid? LastVoiceDevice { get => _lastVoiceDevice; set => this.Set(ref _lastVoiceDevice, value, PropertyChanged); }
    public Guid? Voice { get => _voice; set => this.Set(ref _voice, value, PropertyChanged); }

    public Viewer()
    {
    }

    /// <summary>
    /// A viewer seen now, from an API user record.
    /// </summary>
    public Viewer(TwitchUser source)
    {
        Id = source.UserId;
        Name = source.UserLogin();
        Display = source.GetName();
        Role = source.Role;
        Subscribed = source.IsSubscribed;
        Present = true;
        LastActive = DateTime.Now;
    }

    public void SetSource(string source) => Source = source;
}
