/*
 * Wraps a speech registry for the bot. At start-up it registers each voice service enabled in the
 * settings, keeps a public list of voice options in step with the registry, and re-raises the
 * registry's playback events to its own listeners. Text sent through SpeakText first passes the
 * enabled regex replacements and has its volume defaulted from the bot settings before it reaches
 * the registry. When the registry starts or fails a request whose metadata is a VoiceAssignment,
 * the handlers attach the request to it and update the viewer cache or voice history. VoiceOptions
 * stays empty until a service registers or a refresh runs, so InitializeEngines should be called
 * first.
 */
using Serilog;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public class SpeechEngine : SocketClientBase
{
    /// <summary>
    /// The settings object is held by reference and read at each use, so changes such as the global
    /// volume or the replacement list take effect on the next call.
    /// </summary>
    private readonly BotSettings _settings;
    private readonly ViewerCache _viewerCache;
    private readonly VoiceHistoryStore _voiceHistoryStore;
    /// <summary>
    /// Created in the constructor and owned by this engine; every control method and most
    /// properties below delegate to it.
    /// </summary>
    private readonly SpeakerRegistry _backend;

    public event EventHandler Initialized;
    public event EventHandler VoiceOptionsChanged;
    public event EventHandler<State> StateChanged;
    public event EventHandler<SpeechRequest> SpeechStopped;
    public event EventHandler<SpeechRequest> SpeechFailed;
    public event EventHandler<SpeechRequest> SpeechPlayed;
    public event EventHandler<SpeechRequest> SpeechStarted;
    public event EventHandler<string> ErrorOccurred;

    /// <summary>
    /// Read from the registry on each access, so it is never stale but costs a call each time.
    /// </summary>
    public string CurrentStateName => _backend.GetState().ToString();
    public bool IsPaused => _backend.IsPaused;
    public int VoiceOptionCount => VoiceOptions.Count;
    /// <summary>The name of the output device chosen for speech, "Default" when none is chosen.</summary>
    public string DeviceName => new NAudio.CoreAudioApi.MMDeviceEnumerator().EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active)
        .FirstOrDefault(d => _settings.textToSpeech.DeviceGuid != null && d.ID.Contains(_settings.textToSpeech.DeviceGuid.ToString()))?.FriendlyName ?? "Default";
    public bool IsAvailable => _backend.IsSpeaking;
    /// <summary>
    /// Fetches the registry's pending list on every read and counts it.
    /// </summary>
    public int QueuedSpeechCount => _backend.GetPendingRequests().Count;
    public List<VoiceType> SupportedVoiceTypes => _backend.AvailableVoices;
    /// <summary>
    /// The reference never changes: RefreshVoiceOptions clears and refills this same list, so any
    /// holder of it sees the new contents.
    /// </summary>
    public readonly List<VoiceDescriptor> VoiceOptions = new List<VoiceDescriptor>();

    public SpeechEngine(BotSettings settings, ViewerCache viewerCache, VoiceHistoryStore voiceHistoryStore)
    {
        _settings = settings;
        _viewerCache = viewerCache;
        _voiceHistoryStore = voiceHistoryStore;
        _backend = new SpeakerRegistry();

        // Each registry event is forwarded through a handler below that re-raises it with this
        // engine as the sender.
        _backend.SpeakingStarted += OnBackendSpeechStarted;
        _backend.SpeakingFinished += OnBackendSpeechFinished;
        _backend.RequestFailed += OnBackendRequestFailed;
        _backend.RequestQueued += OnBackendSpeechStopped;
        _backend.StateChanged += OnBackendStateChanged;
    }

    /// <summary>
    /// Services are set up one after another in this fixed order, each awaited before the next
    /// starts.
    /// </summary>
    public async void InitializeEngines()
    {
        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.SAPI5))
        {
            await InitializeWindowsVoicesAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.AmazonPolly))
        {
            await InitializeAwsAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.Google))
        {
            // Only the Google step is wrapped here; on a ServiceException it reports just the
            // message and goes on to the next service.
            try
            {
                await InitializeGoogleAsync();
            }
            catch (ServiceException e)
            {
                ErrorOccurred?.Invoke(this, e.Message);
            }
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.Watson))
        {
            await InitializeWatsonAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.MicrosoftAzure))
        {
            await InitializeAzureAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.WelderiaCloud))
        {
            await InitializeWelderiaAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.CereVoiceCloud))
        {
            await InitializeAllaVelAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.MideMex))
        {
            await InitializeMideMexAsync();
        }

        if (_settings.textToSpeech.EnabledVoiceTypes.Contains(VoiceType.TtsMonster))
        {
            await InitializeTtsMonsterAsync();
        }

        // This last refresh runs even when no service is enabled, so the ignored-voice profile is
        // applied and VoiceOptionsChanged fires at least once before Initialized.
        RefreshVoiceOptions();
        Initialized?.Invoke(this, EventArgs.Empty);
    }

    private void RefreshVoiceOptions()
    {
        // Picks the first profile whose Id equals the selected one; when none matches, the
        // registry's ignored lists are cleared.
        var profile = _settings.ignoredVoicesProfiles.FirstOrDefault(IsSelectedIgnoredProfile);
        if (profile != null)
        {
            _backend.LoadIgnoredVoices(profile.Voices.ToList(), profile.Users.ToList());
        }
        else
        {
            _backend.ClearIgnoredVoices();
        }

        // The ignored lists are loaded before the voices are read; the list is then rebuilt and
        // VoiceOptionsChanged is raised last, so listeners see the finished list.
        VoiceOptions.Clear();
        VoiceOptions.AddRange(_backend.GetVoices());

        VoiceOptionsChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task<bool> InitializeAwsAsync()
    {
        // An unconfigured service returns false at once, without contacting the registry and
        // without raising ErrorOccurred.
        if (!_settings.textToSpeech.IsAwsConfigured)
        {
            return false;
        }

        try
        {
            // A false result becomes a ServiceException whose text names the enum value, for
            // example "Could not connect to AmazonPolly.".
            if (!await _backend.RegisterAmazonPollyAsync(_settings.textToSpeech.AwsAccessKeyId, _settings.textToSpeech.AwsSecretAccessKey))
            {
                throw new ServiceException(VoiceType.AmazonPolly, string.Format("Could not connect to {0}.", VoiceType.AmazonPolly));
            }

            // The voice list is rebuilt only after a successful registration.
            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            // ToString sends the exception type and stack trace along with the message.
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeAzureAsync()
    {
        if (!_settings.textToSpeech.IsAzureConfigured)
        {
            return false;
        }

        try
        {
            // Azure needs both the subscription key and the service region from the settings.
            if (!await _backend.SetupAzureVoiceAsync(_settings.textToSpeech.AzureSubscriptionKey, _settings.textToSpeech.AzureServiceRegion))
            {
                throw new ServiceException(VoiceType.MicrosoftAzure, string.Format("Could not connect to {0}.", VoiceType.MicrosoftAzure));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeWelderiaAsync()
    {
        if (!_settings.textToSpeech.IsWelderiaConfigured)
        {
            return false;
        }

        try
        {
            // The Welderia step is the only one whose failure text says the voices could not be
            // loaded rather than that the connection failed.
            if (!await _backend.RegisterWelderiaCloudAsync(_settings.textToSpeech.WelderiaUsername, _settings.textToSpeech.WelderiaPassword))
            {
                throw new ServiceException(VoiceType.WelderiaCloud, string.Format("Could not load {0} voices.", VoiceType.WelderiaCloud));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeAllaVelAsync()
    {
        if (!_settings.textToSpeech.IsAllaVelConfigured)
        {
            return false;
        }

        try
        {
            // The AllaVel credentials from the settings are handed to the registry's CereVoice
            // set-up.
            if (!await _backend.InitializeCereVoiceAsync(_settings.textToSpeech.AllaVelUsername, _settings.textToSpeech.AllaVelPassword))
            {
                throw new ServiceException(VoiceType.CereVoiceCloud, string.Format("Could not connect to {0}.", VoiceType.CereVoiceCloud));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeMideMexAsync()
    {
        if (!_settings.textToSpeech.IsMideMexConfigured)
        {
            return false;
        }

        try
        {
            // Besides the client and secret, the minimum quality setting is passed to the
            // registry.
            if (!await _backend.SetupMideMexVoiceAsync(
                    _settings.textToSpeech.MideMexClient, _settings.textToSpeech.MideMexSecret, _settings.textToSpeech.MideMexMinimumQuality))
            {
                throw new ServiceException(VoiceType.MideMex, string.Format("Could not sign in to {0}.", VoiceType.MideMex));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeTtsMonsterAsync()
    {
        if (!_settings.textToSpeech.IsTtsMonsterConfigured)
        {
            return false;
        }

        try
        {
            // The TTS Monster step signs in with the user id and API key from the settings.
            if (!await _backend.SetupTtsMonsterVoiceAsync(_settings.textToSpeech.TtsMonsterUserId, _settings.textToSpeech.TtsMonsterApiKey))
            {
                throw new ServiceException(VoiceType.TtsMonster, string.Format("Could not sign in to {0}.", VoiceType.TtsMonster));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeGoogleAsync()
    {
        if (!_settings.textToSpeech.IsGoogleConfigured)
        {
            return false;
        }

        try
        {
            // The Google JSON configuration is the only value passed to the registry.
            if (!await _backend.InitializeGoogleAsync(_settings.textToSpeech.GoogleJsonConfig))
            {
                throw new ServiceException(VoiceType.Google, string.Format("Could not load {0} voices.", VoiceType.Google));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeWatsonAsync()
    {
        if (!_settings.textToSpeech.IsWatsonConfigured)
        {
            return false;
        }

        try
        {
            // Watson is started from the service file named in the settings.
            if (!await _backend.ActivateWatsonVoiceAsync(_settings.textToSpeech.WatsonServiceFile))
            {
                throw new ServiceException(VoiceType.Watson, string.Format("Could not start {0}.", VoiceType.Watson));
            }

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task<bool> InitializeWindowsVoicesAsync()
    {
        // Windows voices have no configured check and the registry call returns no result here, so
        // this reports success unless the call throws.
        try
        {
            await _backend.RegisterVoiceAsync(VoiceType.SAPI5);

            RefreshVoiceOptions();
            return true;
        }
        catch (SpeechException e)
        {
            ErrorOccurred?.Invoke(this, e.ToString());
        }

        return false;
    }

    public async Task DeactivateEngineAsync(VoiceType voice)
    {
        // VoiceOptions is rebuilt afterwards from what the registry then reports.
        await _backend.DeactivateVoiceAsync(voice);
        RefreshVoiceOptions();
    }

    /// <summary>
    /// Being async void, this returns to the caller at the first await, and the caller cannot wait
    /// for the shutdown to finish.
    /// </summary>
    public async void ShutdownBackendAsync()
    {
        await _backend.ShutdownAsync();
    }

    public void Start()
    {
        // Has the same effect as Resume.
        _backend.Resume();
    }

    public void Pause()
    {
        _backend.Pause();
    }

    public void Resume()
    {
        _backend.Resume();
    }

    public void Stop()
    {
        _backend.StopSpeaking();
    }

    public void ClearQueue()
    {
        _backend.ClearQueue();
    }

    private void OnBackendStateChanged(object sender, State state)
    {
        StateChanged?.Invoke(this, state);
    }

    private void OnBackendSpeechStopped(object sender, SpeechRequest e)
    {
        SpeechStopped?.Invoke(this, e);
    }

    /// <summary>
    /// The registry raises no event on a pause: this takes its RequestFailed, a speech that could
    /// not be synthesized (ErrorMessage holds the error), and passes it on as SpeechFailed.
    /// </summary>
    private void OnBackendRequestFailed(object sender, SpeechRequest e)
    {
        // Metadata that is not a VoiceAssignment is passed on untouched.
        var request = e.Metadata as VoiceAssignment;
        if (request != null)
        {
            // Linking the request lets SpeechFailed listeners reach it through the assignment, and
            // the viewer cache is synced for that user before the event is raised.
            request.Args = e;
            _viewerCache.SyncPoint(request.User);
            e.Metadata = request;
        }

        SpeechFailed?.Invoke(this, e);
    }

    /// <summary>
    /// A speech played to its end is passed on as SpeechPlayed, which the voice dialogs and the
    /// main window's voice tree take as played.
    /// </summary>
    private void OnBackendSpeechFinished(object sender, SpeechRequest e)
    {
        SpeechPlayed?.Invoke(this, e);
    }

    private void OnBackendSpeechStarted(object sender, SpeechRequest e)
    {
        // Only requests carrying a VoiceAssignment get the history and cache updates; any other
        // metadata is passed on unchanged.
        var request = e.Metadata as VoiceAssignment;
        if (request != null)
        {
            request.Args = e;

            // The viewer's voice settings are saved to history and cached as the last used device
            // only when the backend picked the voice at random (the request's IsRandomVoice flag holds that).
            if (e.IsRandomVoice)
            {
                var settings = new VoiceSettings
                {
                    Name = e.VoiceName,
                    Pitch = e.Pitch,
                    Volume = e.Volume,
                    Rate = e.SpeakingRate
                };

                // Both stores are updated before SpeechStarted is raised, so listeners already see
                // the saved settings and device.
                _voiceHistoryStore.SaveVoiceSettings(request.User, settings);
                _viewerCache.SetLastVoiceDevice(request.User, settings, e.DeviceId);
            }

            e.Metadata = request;
        }

        SpeechStarted?.Invoke(this, e);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpeakText(string text, VoiceSettings settings, Guid? voiceId, object context = null)
    {
        // A null settings object drops the text silently: no event is raised and nothing is
        // queued.
        if (settings == null)
        {
            return;
        }

        // Enabled replacements run in list order, each on the output of the one before; with "a"
        // to "b" then "b" to "c", the text "a" ends as "c".
        foreach (var entry in _settings.replacements.Where(x => x.Enabled))
        {
            try
            {
                text = Regex.Replace(text, entry.Replace, entry.With);
            }
            catch (ArgumentException e)
            {
                // An invalid pattern throws ArgumentException; it is logged and that entry is
                // skipped, leaving the text as it was.
                Log.Error($"Could not load '{entry.Replace}' -> {e.Message}");
            }
        }

        // A volume of exactly 1 stands for the default, so the global volume is used: 1 with a
        // global 0.5 gives 0.5, while 0.8 stays 0.8.
        var volume = settings.Volume == 1f ? _settings.Volume : settings.Volume;

        _backend.Speak(text, settings.Name, settings.Rate, volume, settings.Pitch, voiceId, context);
    }

    public void EnqueueSpeech(SpeechRequest speech)
    {
        // Queued as given, without the replacements or volume default that SpeakText applies.
        _backend.QueueRequest(speech);
    }

    public void ApplyIgnoredVoices(IgnoreProfile profile)
    {
        // Same profile handling as RefreshVoiceOptions, but VoiceOptions is not rebuilt and
        // VoiceOptionsChanged is not raised.
        if (profile != null)
        {
            _backend.LoadIgnoredVoices(profile.Voices.ToList(), profile.Users.ToList());
        }
        else
        {
            _backend.ClearIgnoredVoices();
        }
    }

    public bool ContainsVoice(string voiceName, string language)
    {
        // The predicate matches on both voice name and language, ignoring case; a request without
        // a VoiceAssignment never matches, and the registry's result is returned as is.
        return _backend.StopCurrentIf(e =>
        {
            var request = e?.Metadata as VoiceAssignment;
            return request != null
                   && string.Equals(request.Context.Name, voiceName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(request.Context.Language, language, StringComparison.OrdinalIgnoreCase);
        });
    }

    public PlaybackFlags FindVoice(string voiceName, string language = null)
    {
        // ShortName is compared case-sensitively, while a null or empty language matches any
        // language and any other language is compared ignoring case.
        return _backend.SkipRequests(e =>
        {
            var request = e?.Metadata as VoiceAssignment;
            return request != null
                   && request.Context.ShortName == voiceName
                   && (string.IsNullOrEmpty(language)
                       || string.Equals(request.Context.Language, language, StringComparison.OrdinalIgnoreCase));
        });
    }

    private bool IsSelectedIgnoredProfile(IgnoreProfile profile)
    {
        // Ids are compared with ==, so if several profiles share the selected Id, the caller's
        // FirstOrDefault uses the first one.
        return profile.Id == _settings.IgnoredVoicesProfile;
    }
}
