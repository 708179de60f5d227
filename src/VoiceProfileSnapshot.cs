/*
 * Captures a profile's name and a device Guid and keeps the name in step with the profile until
 * Detach is called. Equality and hash code depend only on AudioDevice, so snapshots with different
 * names still compare equal.
 */
using System;

public class VoiceProfileSnapshot : IEquatable<VoiceProfileSnapshot>
{
	private readonly VoiceProfile _profile;

	private string _name;

	private Guid? _audioDevice;

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
		}
	}

	public Guid? AudioDevice
	{
		get
		{
			return _audioDevice;
		}
		set
		{
			_audioDevice = value;
		}
	}

	/// <summary>
	/// No profile is attached here, so Detach does nothing for such a snapshot.
	/// </summary>
	public VoiceProfileSnapshot()
	{
	}

	public VoiceProfileSnapshot(VoiceProfile profile)
	{
		_profile = profile;
		Name = _profile.Name;
		AudioDevice = _profile.Id;
		_profile.PropertyChanged += ItemPropertyChanged;
	}

	/// <summary>
	/// Whichever property changed, only Name is reloaded.
	/// </summary>
	private void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		Name = _profile.Name;
	}

	/// <summary>
	/// Removes the subscription so the profile stops calling into this snapshot.
	/// </summary>
	public void Detach()
	{
		if (_profile != null)
		{
			_profile.PropertyChanged -= ItemPropertyChanged;
		}
	}

	public override string ToString()
	{
		return Name;
	}

	public override bool Equals(object? obj)
	{
		if (obj is not VoiceProfileSnapshot other)
		{
			return false;
		}
		return Equals(other);
	}

	public bool Equals(VoiceProfileSnapshot? other)
	{
		if (other is null)
		{
			return false;
		}
		if ((object)this == other)
		{
			return true;
		}
		// A derived type never equals a base snapshot, even with a matching AudioDevice.
		if (GetType() != other.GetType())
		{
			return false;
		}
		if (AudioDevice != other.AudioDevice)
		{
			return false;
		}
		return true;
	}

	public override int GetHashCode()
	{
		// A null AudioDevice hashes to zero, consistent with two nulls comparing equal.
		return AudioDevice.GetHashCode();
	}

	public static bool operator ==(VoiceProfileSnapshot? left, VoiceProfileSnapshot? right)
	{
		if (left is null)
		{
			return right is null;
		}
		return left.Equals(right);
	}

	public static bool operator !=(VoiceProfileSnapshot? left, VoiceProfileSnapshot? right)
	{
		return !(left == right);
	}
}
