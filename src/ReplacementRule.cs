using System.ComponentModel;

/// <summary>
/// A text replacement applied before speaking: the regex Replace becomes With.
/// </summary>
public class ReplacementRule : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _replace;
    private string _with;
    private bool _enabled;

    public string Replace { get => _replace; set => this.Set(ref _replace, value, PropertyChanged); }
    public string With { get => _with; set => this.Set(ref _with, value, PropertyChanged); }
    public bool Enabled { get => _enabled; set => this.Set(ref _enabled, value, PropertyChanged); }

    public ReplacementRule(string replace, string with, bool enabled)
    {
        Replace = replace;
        With = with;
        Enabled = enabled;
    }
}
