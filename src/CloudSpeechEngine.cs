/*
 * Wraps a cloud speech client as a SpeechPlayer: the constructor keeps the credentials and builds
 * the client, and the login and voice calls pass through to it. Synthesize blocks on SpeakAsync,
 * which fetches audio for the text and stores the bytes and format on the request. It then plays
 * them at the request's volume on its device.
 */
#region

using Speaker.Enums;
using System.Threading.Tasks;
using NAudio.Wave;
using System.Collections.Generic;
using System.Linq;
using System.IO;

#endregion

internal class CloudSpeechEngine : SpeechPlayer
{
    private readonly string _account;
    private readonly string _password;
    private readonly WelderiaCloudClient _client;

    public CloudSpeechEngine(string account, string password)
    {
        voiceType = VoiceType.WelderiaCloud;
        _account = account;
        _password = password;

        _client = CreateClient();
    }
    public async Task<bool> LoginAsync()
    {
        return await _client.Login(_account, _password);
    }
    public async Task AuthenticateAsync()
    {
        await _client.Authenticate();
    }
    public override async Task<List<VoiceDescriptor>> GetVoicesAsync()
    {
        List<WelderiaVoice> cloudVoices = await _client.GetVoices().ConfigureAwait(false);

        List<VoiceDescriptor> voices = new List<VoiceDescriptor>();
        // Each cloud voice is wrapped, then the list is ordered by DisplayName.
        voices.AddRange(cloudVoices.Select(v => new VoiceDescriptor(v)).OrderBy(v => v.DisplayName));

        return voices;
    }
    public override void Synthesize(SpeechRequest request)
    {
        // Task.Wait blocks the caller until playback is queued, and any failure surfaces wrapped
        // in an AggregateException.
        WaitForTask(SpeakAsync(request));
    }
    internal async Task SpeakAsync(SpeechRequest request)
    {
        WelderiaVoice voice = request.SourceVoice as WelderiaVoice;

        // Pitch 1 maps to 100 and each unit adds 10, held to 30–300; for example −10 gives −10,
        // which is raised to 30.
        double pitch = (request.Pitch - 1) * 10 + 100;
        if (pitch != 0)
        {
            if (pitch < 30)
            {
                pitch = 30;
            }
            else if (pitch > 300)
            {
                pitch = 300;
            }
        }

        // SpeakingRate 0 maps to 100 and each unit adds 5, held to 50–150; 4 gives 120, while 12
        // gives 160 and is lowered to 150.
        double rate = request.SpeakingRate * 5 + 100;
        if (rate != 0)
        {
            if (rate < 50)
            {
                rate = 50;
            }
            else if (rate > 150)
            {
                rate = 150;
            }
        }

        request.CharacterCount = request.Text.Length;

        // The client takes rate and volume, not pitch; the volume is applied at playback, so the
        // service's stays at its normal 100.
        MemoryStream mp3Stream = await _client.Synthesize(voice, request.Text, (int)rate, 100);

        // Only the bytes written are kept: GetBuffer returns the whole backing array, which can be
        // longer than the written data.
        byte[] buffer = mp3Stream.ToArray();
        WaveFormat waveFormat = new WaveFormat(22050, 16, 1);

        request.AudioData = buffer;
        request.OutputFormat = waveFormat;

        BufferedWaveProvider waveProvider = new BufferedWaveProvider(waveFormat);
        // Sized to the clip so that AddSamples can hold all of it.
        waveProvider.BufferLength = buffer.Length;
        // With ReadFully off, reads return only buffered bytes, so playback ends when the clip is
        // used up instead of yielding silence.
        waveProvider.ReadFully = false;
        waveProvider.AddSamples(buffer, 0, (int)mp3Stream.Length);

        PlayAudio(waveProvider, VoiceType.WelderiaCloud, request.DeviceId, request.Volume);

        mp3Stream.Dispose();
    }
    internal static WelderiaCloudClient CreateClient()
    {
        return new WelderiaCloudClient();
    }
    internal static void WaitForTask(Task task)
    {
        task.Wait();
    }
}
