/*
 * Keeps two in-memory lists of audio endpoints, one for output (render) and one for input
 * (capture), and updates them as Windows Core Audio reports changes. The constructor fills both
 * lists and then registers the instance as the enumerator's notification client. After that, the
 * OnDevice* callbacks add, remove or update entries and raise matching events. Each entry is keyed
 * by a GUID parsed from the fifth dot-separated segment of the endpoint ID. Each list also starts
 * with a synthetic "Default" entry whose identifier is Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

/// <summary>
/// Core Audio calls the IMMNotificationClient methods below once the constructor has registered
/// this instance. Callers read the lists and subscribe to the events.
/// </summary>
public class AudioDeviceNotifier : IMMNotificationClient
{
	private readonly MMDeviceEnumerator _enumerator;

	public event EventHandler? DevicesChanged;

	public event EventHandler? CaptureDevicesChanged;

	public event EventHandler<AudioDevice?>? RenderDeviceAdded;

	public event EventHandler<AudioDevice?>? CaptureDeviceAdded;

	public event EventHandler<AudioDevice?>? RenderDeviceRemoved;

	public event EventHandler<AudioDevice?>? CaptureDeviceRemoved;

	public event EventHandler<AudioDevice?>? RenderDeviceStateChanged;

	public event EventHandler<AudioDevice?>? CaptureDeviceStateChanged;

	/// <summary>
	/// After a load, index 0 holds the "Default" entry and the endpoints follow in enumeration
	/// order. The Devices property and GetRenderDevices return this same live list, not a copy.
	/// </summary>
	private readonly ICollection<AudioDevice> _renderDevices = new List<AudioDevice>();

	public ICollection<AudioDevice> Devices => this._renderDevices;

	/// <summary>The profiles pick their output device from the same render list.</summary>
	public ICollection<AudioDevice> GetRenderDevices() => this._renderDevices;

	/// <summary>
	/// Alias for DevicesChanged, so subscribing through either name attaches the same handler.
	/// </summary>
	public event EventHandler? RenderDevicesChanged { add => DevicesChanged += value; remove => DevicesChanged -= value; }

	private readonly ICollection<AudioDevice> _captureDevices = new List<AudioDevice>();

	public ICollection<AudioDevice> CaptureDevices => this._captureDevices;

	public AudioDeviceNotifier()
	{
		this._enumerator = new MMDeviceEnumerator();
		// The lists are loaded before registration, so the first callback always finds them
		// populated.
		this.RefreshDevices();
		this._enumerator.RegisterEndpointNotificationCallback(this);
	}

	public void RefreshDevices()
	{
		this.LoadRenderDevices();
		this.LoadCaptureDevices();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadRenderDevices()
	{
		// Clearing before reloading stops repeated refreshes from piling up duplicates, and the
		// "Default" entry is put back first each time.
		this._renderDevices.Clear();
		this._renderDevices.Add(new AudioDevice
		{
			Name = "Default",
			Identifier = Guid.Empty,
			IsActive = true
		});
		using IEnumerator<MMDevice> enumerator = this._enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All).GetEnumerator();
		// DeviceState.All also lists disabled, unplugged and missing endpoints. IsActive marks
		// only the ones whose state is Active.
		while (enumerator.MoveNext())
		{
			MMDevice device = enumerator.Current;
			// An ID with fewer than five segments, or a fifth segment that isn't a GUID, throws
			// here. That endpoint is skipped silently and the loop goes on.
			try
			{
				Guid id = Guid.Parse(device.ID.Split('.')[4]);
				_renderDevices.Add(new AudioDevice
				{
					Name = device.FriendlyName,
					Identifier = id,
					IsActive = device.State == DeviceState.Active
				});
			}
			catch (Exception)
			{
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadCaptureDevices()
	{
		this._captureDevices.Clear();
		this._captureDevices.Add(new AudioDevice
		{
			Name = "Default",
			Identifier = Guid.Empty,
			IsActive = true
		});
		using IEnumerator<MMDevice> enumerator = this._enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All).GetEnumerator();
		// Same walk as the render load, over capture endpoints.
		while (enumerator.MoveNext())
		{
			MMDevice device = enumerator.Current;
			try
			{
				Guid id = Guid.Parse(device.ID.Split('.')[4]);
				_captureDevices.Add(new AudioDevice
				{
					Name = device.FriendlyName,
					Identifier = id,
					IsActive = device.State == DeviceState.Active
				});
			}
			catch (Exception)
			{
			}
		}
	}

	public void OnDeviceAdded(string deviceId)
	{
		Guid id = default(Guid);
		AudioDevice audioDevice = default(AudioDevice);
		// Unlike the load methods, nothing here catches a failed lookup or GUID parse, so such an
		// exception leaves this callback.
		MMDevice device = _enumerator.GetDevice(deviceId);
		id = Guid.Parse(device.ID.Split('.')[4]);
		audioDevice = new AudioDevice
		{
			Name = device.FriendlyName,
			Identifier = id,
			IsActive = device.State == DeviceState.Active
		};
		if (device.DataFlow == DataFlow.Render)
		{
			// The list isn't searched first, so a GUID that is already tracked gets a second
			// entry.
			this._renderDevices.Add(audioDevice);
			this.RenderDeviceAdded?.Invoke(this, audioDevice);
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			this._captureDevices.Add(audioDevice);
			this.CaptureDeviceAdded?.Invoke(this, audioDevice);
		}
		// Render changes raise DevicesChanged while capture changes raise CaptureDevicesChanged;
		// the same pairing is kept in the removal and state-change handlers.
		if (device.DataFlow == DataFlow.Render)
		{
			this.DevicesChanged?.Invoke(this, EventArgs.Empty);
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			this.CaptureDevicesChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public void OnDeviceRemoved(string deviceId)
	{
		AudioDevice audioDevice = default(AudioDevice);
		MMDevice device = _enumerator.GetDevice(deviceId);
		// The removed endpoint is looked up again to recover its GUID, which is then matched
		// against the lists.
		DeviceRemovalFilter filter = new DeviceRemovalFilter
		{
			TargetId = Guid.Parse(device.ID.Split('.')[4])
		};
		// The render list is searched first, then the capture list. An untracked GUID gives null,
		// and no list changes and no event is raised.
		audioDevice = _renderDevices.FirstOrDefault(filter.MatchesRemovedId) ?? _captureDevices.FirstOrDefault(filter.MatchesRemovedId);
		if (audioDevice != null)
		{
			if (device.DataFlow == DataFlow.Render)
			{
				_renderDevices.Remove(audioDevice);
				this.RenderDeviceRemoved?.Invoke(this, audioDevice);
				this.DevicesChanged?.Invoke(this, EventArgs.Empty);
			}
			else if (device.DataFlow == DataFlow.Capture)
			{
				_captureDevices.Remove(audioDevice);
				this.CaptureDeviceRemoved?.Invoke(this, audioDevice);
				this.CaptureDevicesChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// An unknown device is treated as newly added, raising the Added event instead of
	/// StateChanged; otherwise only IsActive is updated, so the entry keeps its original Name.
	/// </summary>
	public void OnDeviceStateChanged(string deviceId, DeviceState newState)
	{
		MMDevice device = _enumerator.GetDevice(deviceId);
		DeviceUpdateFilter filter = new DeviceUpdateFilter
		{
			DeviceId = Guid.Parse(device.ID.Split('.')[4])
		};
		// A device whose data flow is neither Render nor Capture falls through both branches, so
		// nothing changes.
		if (device.DataFlow == DataFlow.Render)
		{
			AudioDevice audioDevice = this._renderDevices.FirstOrDefault(filter.MatchesDeviceId);
			if (audioDevice != null)
			{
				// IsActive follows newState here, while a newly built entry reads device.State.
				audioDevice.IsActive = newState == DeviceState.Active;
				this.RenderDeviceStateChanged?.Invoke(this, audioDevice);
			}
			else
			{
				audioDevice = new AudioDevice
				{
					Name = device.FriendlyName,
					Identifier = filter.DeviceId,
					IsActive = device.State == DeviceState.Active
				};
				this._renderDevices.Add(audioDevice);
				this.RenderDeviceAdded?.Invoke(this, audioDevice);
			}
			this.DevicesChanged?.Invoke(this, EventArgs.Empty);
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			// MatchesCaptureDeviceId makes the same GUID comparison as MatchesDeviceId.
			AudioDevice audioDevice = this._captureDevices.FirstOrDefault(filter.MatchesCaptureDeviceId);
			if (audioDevice != null)
			{
				audioDevice.IsActive = newState == DeviceState.Active;
				this.CaptureDeviceStateChanged?.Invoke(this, audioDevice);
			}
			else
			{
				audioDevice = new AudioDevice
				{
					Name = device.FriendlyName,
					Identifier = filter.DeviceId,
					IsActive = device.State == DeviceState.Active
				};
				this._captureDevices.Add(audioDevice);
				this.CaptureDeviceAdded?.Invoke(this, audioDevice);
			}
			this.CaptureDevicesChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Default-device changes are ignored, so the "Default" entry keeps Guid.Empty and is never
	/// pointed at a specific endpoint.
	/// </summary>
	public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
	{
	}

	public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
	{
	}

	/// <summary>
	/// Captures the GUID for the FirstOrDefault predicate used in OnDeviceRemoved.
	/// </summary>
	private sealed class DeviceRemovalFilter
	{
		public Guid TargetId;

		internal bool MatchesRemovedId(AudioDevice audioDevice)
		{
			return audioDevice.Identifier == TargetId;
		}
	}

	private sealed class DeviceUpdateFilter
	{
		public Guid DeviceId;

		internal bool MatchesDeviceId(AudioDevice audioDevice)
		{
			return audioDevice.Identifier == DeviceId;
		}

		internal bool MatchesCaptureDeviceId(AudioDevice audioDevice)
		{
			return audioDevice.Identifier == DeviceId;
		}
	}
}
