using System;
using System.ComponentModel;

public class IgnoreProfileItem : IEquatable<IgnoreProfileItem>
{
    private readonly IgnoreProfile _voiceProfile = null!;

    public string Name { get; set; } = null!;
    public Guid? Id { get; set; }

    public IgnoreProfileItem()
    {
    }

    public IgnoreProfileItem(IgnoreProfile profile)
    {
        _voiceProfile = profile;
        // Detach must be called to undo this subscription, or the profile keeps a reference to
        // this item.
        _voiceProfile.PropertyChanged += _voiceProfile_PropertyChanged;
        Name = _voiceProfile.Name;
        Id = _voiceProfile.Id;
    }

    private void _voiceProfile_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        Name = _voiceProfile.Name;
    }

    public void Detach()
    {
        // Items built with the parameterless constructor have no profile and nothing to
        // unsubscribe.
        if (_voiceProfile == null!)
            return;

        _voiceProfile.PropertyChanged -= _voiceProfile_PropertyChanged;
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

        // Equality rests on Id alone, so two items with the same Id match even if their names
        // differ; two items with a null Id are also equal.
        return Id == other.Id;
    }

    /// <summary>
    /// Must stay in step with Equals, which also compares only Id.
    /// </summary>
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
