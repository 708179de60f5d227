/*
 * Wraps an IgnoreProfile for display. It copies the profile's Name and Id and follows later
 * property changes to keep Name current, until Detach unsubscribes. Equality and hashing use Id
 * alone.
 */
using System;
using System.ComponentModel;

public class IgnoreProfileItem : IEquatable<IgnoreProfileItem>
{
    private readonly IgnoreProfile _profile = null!;

    public string Name { get; set; } = null!;
    public Guid? Id { get; set; }

    public IgnoreProfileItem()
    {
    }

    public IgnoreProfileItem(IgnoreProfile profile)
    {
        _profile = profile;
        // Any property change re-reads Name, but Id is copied once here and never refreshed.
        _profile.PropertyChanged += OnProfilePropertyChanged;
        Name = _profile.Name;
        Id = _profile.Id;
    }

    private void OnProfilePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        Name = _profile.Name;
    }

    public void Detach()
    {
        // Items built with the parameterless constructor hold no profile, so there is nothing to
        // unsubscribe.
        if (_profile == null!)
            return;

        _profile.PropertyChanged -= OnProfilePropertyChanged;
    }

    public override string ToString() => Name;
    public override bool Equals(object? obj) => Equals(obj as IgnoreProfileItem);

    public bool Equals(IgnoreProfileItem? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        if (GetType() != other.GetType())
            return false;

        // Only Id is compared, so items with different names but the same Id are equal, and so are
        // two items whose Ids are both null.
        return Id == other.Id;
    }

    public override int GetHashCode() => Id.GetHashCode();

    public static bool operator ==(IgnoreProfileItem? left, IgnoreProfileItem? right)
    {
        if (left is null)
            return right is null;

        return left.Equals(right);
    }

    public static bool operator !=(IgnoreProfileItem? left, IgnoreProfileItem? right)
    {
        return !(left == right);
    }
}
