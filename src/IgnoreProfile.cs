using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// A named set of ignored voices and users (BotSettings.ignoredVoicesProfiles).
/// </summary>
public class IgnoreProfile : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _name;

    public Guid Id { get; set; }
    public string Name { get => _name; set => this.Set(ref _name, value, PropertyChanged); }
    public ObservableCollection<string> Voices { get; set; } = new ObservableCollection<string>();
    public ObservableCollection<string> Users { get; set; } = new ObservableCollection<string>();
}
