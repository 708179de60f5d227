// Stands in for NAudio's WASAPI player (NAudio.Wasapi, Windows only): plays on a stand-in device at real-time pace and writes what it played to one WAV file per playback in AUDIO_OUT_DIR.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NAudio.CoreAudioApi;

namespace NAudio.Wave
{
	public class WasapiOut : IWavePlayer
	{
		private static int _count;
		private readonly MMDevice _device;
		private readonly ManualResetEventSlim _running = new ManualResetEventSlim(false);
		private IWaveProvider _source;
		private volatile PlaybackState _state = PlaybackState.Stopped;
		private Thread _thread;

		public event EventHandler<StoppedEventArgs> PlaybackStopped;

		/// <summary>The default device: the first active render endpoint.</summary>
		public WasapiOut() : this(MMDeviceEnumerator.Devices[0], AudioClientShareMode.Shared, true, 200)
		{
		}

		public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
		{
			_device = device;
		}

		public PlaybackState PlaybackState => _state;
		public WaveFormat OutputWaveFormat => _source?.WaveFormat;
		public float Volume { get; set; } = 1f;

		public void Init(IWaveProvider waveProvider)
		{
			_source = waveProvider;
		}

		public void Play()
		{
			if (_state == PlaybackState.Stopped)
			{
				_state = PlaybackState.Playing;
				_running.Set();
				_thread = new Thread(PlayThread) { IsBackground = true };
				_thread.Start();
			}
			else
			{
				_state = PlaybackState.Playing;
				_running.Set();
			}
		}

		public void Pause()
		{
			if (_state != PlaybackState.Playing) return;
			_state = PlaybackState.Paused;
			_running.Reset();
		}

		public void Stop()
		{
			if (_state == PlaybackState.Stopped) return;
			_state = PlaybackState.Stopped;
			_running.Set();
		}

		public void Dispose()
		{
			Stop();
		}

		private void PlayThread()
		{
			Exception error = null;
			WaveFileWriter writer = null;
			try
			{
				string folder = Environment.GetEnvironmentVariable("AUDIO_OUT_DIR");
				if (!string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
					string guid = _device.ID.Split('.')[4].Trim('{', '}');
					string name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _count):D4}-{guid}.wav";
					writer = new WaveFileWriter(Path.Combine(folder, name), _source.WaveFormat);
				}
				var format = _source.WaveFormat;
				var buffer = new byte[Math.Max(format.BlockAlign, format.AverageBytesPerSecond / 50 / format.BlockAlign * format.BlockAlign)];
				var clock = Stopwatch.StartNew();
				long played = 0;
				while (_state != PlaybackState.Stopped)
				{
					if (!_running.IsSet)
					{
						clock.Stop();
						_running.Wait();
						clock.Start();
						continue;
					}
					int read = _source.Read(buffer, 0, buffer.Length);
					if (read <= 0) break;
					writer?.Write(buffer, 0, read);
					played += read;
					// Sleep until the device would have played what it has been given so far.
					long due = played * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
					if (due > 0) Thread.Sleep((int)due);
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				writer?.Dispose();
				_state = PlaybackState.Stopped;
			}
			PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
		}
	}
}
