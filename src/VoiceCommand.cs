using System.ComponentModel;
using Newtonsoft.Json;

/// <summary>
/// Unlike ChannelPointReward, this has no Id and no custom equality, so it compares by reference.
/// </summary>
public class VoiceCommand : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _command;

    [JsonProperty("command")]
    public string Command
    {
        get => _command;
        set => this.Set(ref _command, value, PropertyChanged);
    }

    public override string ToString()
        => Command;

    /// <summary>
    /// Null means no voice is set.
    /// </summary>
    private System.Nullable<System.Guid> _voice;

    [JsonProperty("voice")]
    public System.Guid? Voice
    {
        get => _voice;
        set => this.Set(ref this._voice, value, PropertyChanged);
    }
}
