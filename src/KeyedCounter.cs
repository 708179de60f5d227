using System;
using System.Collections.Generic;

/// <summary>
/// Equality and hashing use Value only; Counts takes no part in either.
/// </summary>
public class KeyedCounter : IEquatable<KeyedCounter?>
{
    private int value;

    public int Value
    {
        get => this.value;
        set => this.value = value;
    }

    public override bool Equals(object obj) => this.Equals(obj as KeyedCounter);

    public bool Equals(KeyedCounter? other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // A subclass instance never equals a base instance, even with the same Value.
        if (this.GetType() != other.GetType())
        {
            return false;
        }
        return this.Value == other.Value;
    }

    /// <summary>
    /// Value is settable, so changing it while the object is a hash key loses the entry.
    /// </summary>
    public override int GetHashCode() => this.Value.GetHashCode();

    public override string ToString() => this.Value.ToString();

    /// <summary>
    /// Two nulls compare equal; a null and a non-null never do.
    /// </summary>
    public static bool operator ==(KeyedCounter? left, KeyedCounter? right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }

    public static bool operator !=(KeyedCounter? left, KeyedCounter? right) => !(left == right);

    public Dictionary<string, int> Counts = new Dictionary<string, int>();
}
