using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

/// <summary>
/// Keeps render and capture device lists, each headed by a "Default" entry, and keeps them in step
/// with endpoint notifications from the Core Audio enumerator.
/// </summary>
public class DeviceNotifier : IMMNotificationClient
{
	private readonly MMDeviceEnumerator _enumerator;

	public event EventHandler? AnyDeviceChanged;

	public event EventHandler? EnumerationChanged;

	public event EventHandler<LabelBuilder?>? RenderDeviceAdded;

	public event EventHandler<LabelBuilder?>? CaptureDeviceAdded;

	public event EventHandler<LabelBuilder?>? RenderDeviceRemoved;

	public event EventHandler<LabelBuilder?>? CaptureDeviceRemoved;

	public event EventHandler<LabelBuilder?>? RenderDeviceStateChanged;

	public event EventHandler<LabelBuilder?>? CaptureDeviceStateChanged;

	private readonly ICollection<LabelBuilder> _renderDevices = new List<LabelBuilder>();

	public ICollection<LabelBuilder> RenderDevices => this._renderDevices;

	private readonly ICollection<LabelBuilder> _captureDevices = new List<LabelBuilder>();

	public ICollection<LabelBuilder> CaptureDevices => this._captureDevices;

	public DeviceNotifier()
	{
		IMMNotificationClient iMMNotificationClient = this;
		this._enumerator = new MMDeviceEnumerator();
		this.RefreshDevices();
		// Registration comes after the initial load so callbacks only ever modify lists that are
		// already filled.
		this._enumerator.RegisterEndpointNotificationCallback(iMMNotificationClient);
	}

	public void RefreshDevices()
	{
		this.LoadRenderDevices();
		this.LoadCaptureDevices();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadRenderDevices()
	{
		// Clearing first and re-adding the "Default" entry keeps it at index 0 on every reload;
		// its Guid.Empty identifier keeps it from matching any parsed device Guid.
		this._renderDevices.Clear();
		this._renderDevices.Add(new LabelBuilder
		{
			Prefix = "Default",
			Identifier = Guid.Empty,
			IsSuffixed = true
		});
		using IEnumerator<MMDevice> enumerator = this._enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All).GetEnumerator();
		while (enumerator.MoveNext())
		{
			MMDevice device = enumerator.Current;
			try
			{
				// The endpoint ID is split on '.' and its fifth segment is parsed as the Guid; an
				// ID with fewer segments or a non-Guid segment throws, and the catch below drops
				// that device from the list.
				Guid item = Guid.Parse(device.ID.Split('.')[4]);
				LabelBuilder item2 = new LabelBuilder
				{
					Prefix = device.FriendlyName,
					Identifier = item,
					IsSuffixed = device.State == DeviceState.Active
				};
				_renderDevices.Add(item2);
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
		this._captureDevices.Add(new LabelBuilder
		{
			Prefix = "Default",
			Identifier = Guid.Empty,
			IsSuffixed = true
		});
		using IEnumerator<MMDevice> enumerator = this._enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All).GetEnumerator();
		while (enumerator.MoveNext())
		{
			MMDevice device = enumerator.Current;
			try
			{
				Guid item = Guid.Parse(device.ID.Split('.')[4]);
				LabelBuilder item2 = new LabelBuilder
				{
					Prefix = device.FriendlyName,
					Identifier = item,
					IsSuffixed = device.State == DeviceState.Active
				};
				_captureDevices.Add(item2);
			}
			catch (Exception)
			{
			}
		}
	}

	public void OnDeviceAdded(string deviceId)
	{
		Guid item = default(Guid);
		LabelBuilder labelBuilder = default(LabelBuilder);
		MMDevice device = _enumerator.GetDevice(deviceId);
		// Unlike the load methods this parse is not guarded, so a malformed ID throws out of the
		// callback and nothing is added or raised.
		item = Guid.Parse(device.ID.Split('.')[4]);
		labelBuilder = new LabelBuilder
		{
			Prefix = device.FriendlyName,
			Identifier = item,
			IsSuffixed = device.State == DeviceState.Active
		};
		if (device.DataFlow == DataFlow.Render)
		{
			this._renderDevices.Add(labelBuilder);
			this.RenderDeviceAdded?.Invoke(this, labelBuilder);
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			this._captureDevices.Add(labelBuilder);
			this.CaptureDeviceAdded?.Invoke(this, labelBuilder);
		}
		// Render changes raise AnyDeviceChanged while capture changes raise EnumerationChanged;
		// the same pairing is kept in the removal and state-change handlers.
		if (device.DataFlow == DataFlow.Render)
		{
			this.AnyDeviceChanged?.Invoke(this, EventArgs.Empty);
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			this.EnumerationChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public void OnDeviceRemoved(string deviceId)
	{
		LabelBuilder labelBuilder = default(LabelBuilder);
		MMDevice device = _enumerator.GetDevice(deviceId);
		DeviceRemovalFilter filter = new DeviceRemovalFilter
		{
			TargetId = Guid.Parse(device.ID.Split('.')[4])
		};
		// The Guid is looked up in both lists, but removal happens only from the list matching the
		// device's own data flow; if the match came from the other list, Remove finds nothing
		// there and the events are still raised.
		labelBuilder = _renderDevices.FirstOrDefault(filter.MatchesRemovedId) ?? _captureDevices.FirstOrDefault(filter.MatchesRemovedId);
		if (labelBuilder != null)
		{
			if (device.DataFlow == DataFlow.Render)
			{
				_renderDevices.Remove(labelBuilder);
				this.RenderDeviceRemoved?.Invoke(this, labelBuilder);
				this.AnyDeviceChanged?.Invoke(this, EventArgs.Empty);
			}
			else if (device.DataFlow == DataFlow.Capture)
			{
				_captureDevices.Remove(labelBuilder);
				this.CaptureDeviceRemoved?.Invoke(this, labelBuilder);
				this.EnumerationChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// An unknown device is treated as newly added, raising the Added event instead of
	/// StateChanged; otherwise only IsSuffixed is updated, so the entry keeps its original Prefix.
	/// </summary>
	public void OnDeviceStateChanged(string deviceId, DeviceState newState)
	{
		MMDevice device = _enumerator.GetDevice(deviceId);
		DeviceUpdateFilter filter = new DeviceUpdateFilter
		{
			DeviceId = Guid.Parse(device.ID.Split('.')[4])
		};
		if (device.DataFlow == DataFlow.Render)
		{
			LabelBuilder labelBuilder = this._renderDevices.FirstOrDefault(filter.MatchesDeviceId);
			if (labelBuilder != null)
			{
				// IsSuffixed follows newState here, while a newly built entry reads device.State.
				labelBuilder.IsSuffixed = newState == DeviceState.Active;
				this.RenderDeviceStateChanged?.Invoke(this, labelBuilder);
			}
			else
			{
				labelBuilder = new LabelBuilder
				{
					Prefix = device.FriendlyName,
					Identifier = filter.DeviceId,
					IsSuffixed = device.State == DeviceState.Active
				};
				this._renderDevices.Add(labelBuilder);
				this.RenderDeviceAdded?.Invoke(this, labelBuilder);
			}
			this.AnyDeviceChanged?.Invoke(this, EventArgs.Empty);
		}
		else if (device.DataFlow == DataFlow.Capture)
		{
			LabelBuilder labelBuilder2 = this._captureDevices.FirstOrDefault(filter.MatchesUnsetOrId);
			if (labelBuilder2 != null)
			{
				labelBuilder2.IsSuffixed = newState == DeviceState.Active;
				this.CaptureDeviceStateChanged?.Invoke(this, labelBuilder2);
			}
			else
			{
				labelBuilder2 = new LabelBuilder
				{
					Prefix = device.FriendlyName,
					Identifier = filter.DeviceId,
					IsSuffixed = device.State == DeviceState.Active
				};
				this._captureDevices.Add(labelBuilder2);
				this.CaptureDeviceAdded?.Invoke(this, labelBuilder2);
			}
			this.EnumerationChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
	{
	}

	public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
	{
	}

	/// <summary>
	/// Holds the Guid being searched for, so the FirstOrDefault lookup can use an instance method
	/// as its predicate.
	/// </summary>
	private sealed class DeviceRemovalFilter
	{
		public Guid TargetId;

		internal bool MatchesRemovedId(LabelBuilder labelBuilder)
		{
			return labelBuilder.Identifier == TargetId;
		}
	}

	private sealed class DeviceUpdateFilter
	{
		public Guid DeviceId;

		internal bool MatchesDeviceId(LabelBuilder labelBuilder)
		{
			return labelBuilder.Identifier == DeviceId;
		}

		/// <summary>
		/// Same comparison as MatchesDeviceId.
		/// </summary>
		internal bool MatchesUnsetOrId(LabelBuilder labelBuilder)
		{
			return labelBuilder.Identifier == DeviceId;
		}
	}
}
