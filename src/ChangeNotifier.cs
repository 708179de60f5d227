using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// Property-change helpers for the settings and model classes.
/// </summary>
public static class ChangeNotifier
{
    public static void SetField<T>(object sender, ref T field, T value, PropertyChangedEventHandler handler, [CallerMemberName] string name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        Raise(sender, handler, name);
    }

    public static void SetProperty<T>(object sender, ref T field, T value, PropertyChangedEventHandler handler, [CallerMemberName] string name = null)
        => SetField(sender, ref field, value, handler, name);

    public static void Set<T>(this INotifyPropertyChanged sender, ref T field, T value, PropertyChangedEventHandler handler, [CallerMemberName] string name = null)
        => SetField(sender, ref field, value, handler, name);

    public static void Raise(object sender, PropertyChangedEventHandler handler, string name)
        => handler?.Invoke(sender, new PropertyChangedEventArgs(name));

    public static void NotifyPropertyChanged(object sender, PropertyChangedEventHandler handler, string name)
        => Raise(sender, handler, name);
}
