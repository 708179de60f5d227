/*
 * Holds a named voice profile with an identifier, an optional audio device and a list of voice
 * settings. It raises PropertyChanged when the name or device is set, and for list changes once
 * SubscribeToVoices has been called. GetRandomVoice picks one entry from the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class VoiceProfile : INotifyPropertyChanged
{
	private ObservableCollection<VoiceSettings> _voices = new ObservableCollection<VoiceSettings>();

	private Guid _id;

	private Guid? _audioDevice;

	private string _name;

	/// <summary>
	/// Id has no change notification, unlike Name and AudioDevice.
	/// </summary>
	public Guid Id
	{
		get
		{
			return _id;
		}
		set
		{
			_id = value;
		}
	}

	public Guid? AudioDevice
	{
		get
		{
			return _audioDevice;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetField(this, ref _audioDevice, value, PropertyChanged, "AudioDevice");
		}
	}

	public string Name
	{
		get
		{
			return _name;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			ChangeNotifier.SetField(this, ref _name, value, PropertyChanged, "Name");
		}
	}

	public ObservableCollection<VoiceSettings> Voices
	{
		get
		{
			return _voices;
		}
		// Replacing the collection does not move the CollectionChanged handler, so
		// SubscribeToVoices needs calling again for the new list.
		set
		{
			_voices = value;
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// Each call adds another handler, so calling it twice raises two notifications per change.
	/// </summary>
	public void SubscribeToVoices()
	{
		Voices.CollectionChanged += OnVoicesCollectionChanged;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVoicesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// Any add, remove, move or replace in the list is reported as a change of the Voices
		// property.
		ChangeNotifier.NotifyPropertyChanged(this, PropertyChanged, "Voices");
	}

	/// <summary>
	/// Returns VoiceSettings.Default when the profile has no voices, so callers always get a voice
	/// back; a single voice is returned directly.
	/// </summary>
	public VoiceSettings GetRandomVoice()
	{
		int count = Voices.Count;
		if (count == 0)
		{
			return VoiceSettings.Default;
		}
		if (count == 1)
		{
			return Voices[0];
		}
		// The bounds 0 and Count - 1 are the first and last valid index, so with three voices the
		// index is 0, 1 or 2.
		return Voices[RandomHelper.NextInclusive(0, Voices.Count - 1)];
	}
}
