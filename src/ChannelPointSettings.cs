using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// Channel-point rewards known to the program (BotSettings.channelPoints).
/// </summary>
public class ChannelPointSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private bool _speakGeneric;

    public ObservableCollection<ChannelPointReward> Rewards { get; set; } = new ObservableCollection<ChannelPointReward>();
    public bool SpeakGeneric { get => _speakGeneric; set => this.Set(ref _speakGeneric, value, PropertyChanged); }
}
