// Stands in for NAudio's Windows Core Audio device list (NAudio.CoreAudioApi, Windows only): a fixed set of stand-in endpoints with ids shaped like Windows ones.
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
	public enum DataFlow { Render, Capture, All }

	[Flags]
	public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, Unplugged = 8, All = 15 }

	public enum Role { Console, Multimedia, Communications }

	public enum AudioClientShareMode { Shared, Exclusive }

	public struct PropertyKey
	{
	}

	public class MMDevice
	{
		public string ID { get; }
		public string FriendlyName { get; }
		public DeviceState State { get; }
		public DataFlow DataFlow { get; }

		internal MMDevice(DataFlow flow, string guid, string name)
		{
			// Windows endpoint ids read "{0.0.<flow>.00000000}.{guid}"; the code takes the guid from the fifth '.' piece.
			ID = "{0.0." + (flow == DataFlow.Render ? 0 : 1) + ".00000000}.{" + guid + "}";
			FriendlyName = name;
			State = DeviceState.Active;
			DataFlow = flow;
		}
	}

	public class MMDeviceEnumerator
	{
		internal static readonly MMDevice[] Devices =
		{
			new MMDevice(DataFlow.Render, "6f1e2a40-0001-4c5e-9d0a-5a11d0000001", "Speakers (Stand-in Audio)"),
			new MMDevice(DataFlow.Render, "6f1e2a40-0002-4c5e-9d0a-5a11d0000002", "Headphones (Stand-in Audio)"),
			new MMDevice(DataFlow.Capture, "6f1e2a40-0003-4c5e-9d0a-5a11d0000003", "Microphone (Stand-in Audio)"),
		};

		private IMMNotificationClient _client;

		public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
		{
			return Devices.Where(d => (dataFlow == DataFlow.All || d.DataFlow == dataFlow) && (d.State & stateMask) != 0).ToList();
		}

		public MMDevice GetDevice(string id)
		{
			return Devices.First(d => d.ID == id);
		}

		/// <summary>The stand-in list never changes, so the client is only kept.</summary>
		public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
		{
			_client = client;
			return 0;
		}
	}
}

namespace NAudio.CoreAudioApi.Interfaces
{
	public interface IMMNotificationClient
	{
		void OnDeviceStateChanged(string deviceId, DeviceState newState);
		void OnDeviceAdded(string pwstrDeviceId);
		void OnDeviceRemoved(string deviceId);
		void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
		void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
	}
}
