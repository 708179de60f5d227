using System.ComponentModel;

/// <summary>
/// A weighted text line: a reward message (ChannelPointReward.Messages), or an event template (EventEntry).
/// A weight of 0 means a random weight.
/// </summary>
public class WeightedMessage : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private float _weight;
    private bool _enabled;
    private string _string;

    public float Weight { get => _weight; set => this.Set(ref _weight, value, PropertyChanged); }
    public bool Enabled { get => _enabled; set => this.Set(ref _enabled, value, PropertyChanged); }
    public string String { get => _string; set => this.Set(ref _string, value, PropertyChanged); }
}
