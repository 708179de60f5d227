using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Speaker.Enums;

/// <summary>
///  Base for voice providers that play synthesized audio through WASAPI.
/// </summary>
internal class SpeechPlayer : IVoiceProvider
{
    /// <summary>
    /// Set while playback runs and reset when it ends. IsSpeaking reads this signal.
    /// </summary>
    internal readonly ManualResetEventSlim speakingSignal;
    protected VoiceType voiceType;
    protected WasapiOut wasapiOutput;

    public event EventHandler<VoiceType> SpeechStarted;

    public event EventHandler<VoiceType> SpeechFinished;

    /// <summary>
    ///  Synthesize speech for a request.
    /// </summary>
    /// <param name="request">Request to synthesize.</param>
    public virtual void Synthesize(SpeechRequest request)
    {
        throw new NotSupportedException();
    }

    public bool IsSpeaking => speakingSignal.IsSet;

    /// <summary>
    /// Released once by OnPlaybackStopped so that the blocked PlayAudio call can return.
    /// </summary>
    protected readonly AutoResetEvent playbackStoppedEvent = new AutoResetEvent(false);
    public SpeechPlayer()
    {
        speakingSignal = new ManualResetEventSlim(false);
    }
    protected virtual void OnSpeechStarted(VoiceType voice)
    {
        SpeechStarted?.Invoke(this, voice);
        // Set after SpeechStarted handlers run, so those handlers still see IsSpeaking as false.
        speakingSignal.Set();
    }
    protected virtual void OnSpeechFinished(VoiceType voice)
    {
        // Reset before SpeechFinished handlers run, so they already see IsSpeaking as false.
        speakingSignal.Reset();
        SpeechFinished?.Invoke(this, voice);
    }
    /// <summary>
    ///  Called when the wave out has finished.
    /// </summary>
    /// <param name="sender">Wave out.</param>
    /// <param name="e">Event arguments.</param>
    private void OnPlaybackStopped(object sender, StoppedEventArgs e)
    {
        // Unsubscribe and dispose so that each PlayAudio call builds a new output. The field stays
        // null until the next play.
        wasapiOutput.PlaybackStopped -= OnPlaybackStopped;

        wasapiOutput.Dispose();

        wasapiOutput = null;

        OnSpeechFinished(voiceType);
        // Released last, so PlayAudio returns only after the SpeechFinished handlers have run.
        playbackStoppedEvent.Set();
    }
    /// <summary>
    /// Blocks the calling thread until playback stops. A volume of 1 keeps the original level.
    /// </summary>
    protected void PlayAudio(BufferedWaveProvider provider, VoiceType voice,
        Guid? deviceId, float volume = 1)
    {
        if(deviceId == null)
        {
            // If the device isn't set, use the user's primary sound device.

            wasapiOutput = new WasapiOut();
        }
        else
        {
            var device = GetAudioDevice(deviceId);

            if (device != null)
            {
                // Shared mode with event sync and 200 ms latency.
                wasapiOutput = new WasapiOut(device, AudioClientShareMode.Shared, true, 200);
            }
            else
            {
                // An unknown or inactive id falls back to the default device.
                wasapiOutput = new WasapiOut();
            }
        }

        wasapiOutput.PlaybackStopped += OnPlaybackStopped;

        var volumeProvider = new VolumeSampleProvider(provider.ToSampleProvider()) { Volume = volume };

        wasapiOutput.Init(volumeProvider);
        // Cleared before Play so a leftover signal cannot release the wait early.
        playbackStoppedEvent.Reset();
        wasapiOutput.Play();
        OnSpeechStarted(voice);
        playbackStoppedEvent.WaitOne();
    }

    /// <summary>
    /// Get audio output device by guid
    /// </summary>
    /// <param name="deviceId">Guid of audio output device.</param>
    /// <returns></returns>
    private MMDevice GetAudioDevice(Guid? deviceId)
    {
        // Guid.Empty counts as no device chosen.
        if(deviceId == null || deviceId == Guid.Empty)
        {
            return null;
        }

        var enumerator = new MMDeviceEnumerator();

        using (var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).GetEnumerator())
        {
            while (devices.MoveNext())
            {
                var device = devices.Current;

                // Matches the GUID as a substring of the endpoint ID. The first match wins.
                if(device.ID.Contains(deviceId.ToString()))
                {
                    return device;
                }
            }
        }
        return null;
    }

    /// <summary>
    ///  Get a list of voices.
    /// </summary>
    /// <returns>List of voices.</returns>
    public virtual async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        throw new NotSupportedException();
    }

    public virtual void Disconnect()
    {
        if(speakingSignal.IsSet)
        {
            // Stop raises PlaybackStopped, which resets the signal.
            wasapiOutput.Stop();

            if(speakingSignal.IsSet)
            {
                speakingSignal.Wait();
            }
        }
    }
}
