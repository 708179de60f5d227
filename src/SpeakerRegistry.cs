/*
 * Holds text-to-speech voice providers keyed by voice type and a thread-safe queue of speech
 * requests, and the constructor starts a dedicated worker thread running ProcessQueue as soon as
 * the registry exists. Speaking and pause status are kept in two manual-reset events, and callers
 * learn of progress through the request and state events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using Google.Cloud.TextToSpeech.V1;
using IBM.Watson.TextToSpeech.v1;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using NAudio.Wave;
using Speaker.Enums;
using Serilog;

public partial class SpeakerRegistry
{
    private readonly Random _random;
    private readonly List<VoiceDescriptor> _voices;
    // Read by the queue loop while each engine's set-up adds its provider, or turning it off removes it.
    private readonly IDictionary<VoiceType, IVoiceProvider> _providers = new ConcurrentDictionary<VoiceType, IVoiceProvider>();
    private readonly ConcurrentQueue<SpeechRequest> _queue;
    private readonly Thread _workerThread;
    private readonly CancellationTokenSource _cancellationSource;
    private SpeechRequest _currentRequest;
    private State currentState;
    private readonly ManualResetEventSlim _speakingEvent;
    private readonly ManualResetEventSlim pauseGate;

    #region Events
    public event EventHandler<SpeechRequest> SpeakingStarted;
    public event EventHandler<SpeechRequest> SpeakingFinished;
    public event EventHandler<SpeechRequest> RequestFailed;
    public event EventHandler<SpeechRequest> RequestQueued;
    public event EventHandler<SpeechRequest> RequestSkipped;
    public event EventHandler<State> StateChanged;
    #endregion

    #region Properties
    public bool IsSpeaking => IsEventSet(_speakingEvent);
    public bool IsPaused => IsEventSet(pauseGate);

    /// <summary>
    /// ToList copies the keys at call time, so the returned list does not change when a provider is
    /// later added or removed.
    /// </summary>
    public List<VoiceType> AvailableVoices => _providers.Keys.ToList();
    #endregion

    public SpeakerRegistry()
    {
        _random = new Random(DateTime.Now.Millisecond);
        _voices = new List<VoiceDescriptor>();
        _queue = new ConcurrentQueue<SpeechRequest>();
        // Both events start unset.
        _speakingEvent = new ManualResetEventSlim(false);
        pauseGate = new ManualResetEventSlim(false);
        _cancellationSource = new CancellationTokenSource();
        // The thread is created and started last so that the queue, events and cancellation source
        // it uses are already assigned.
        _workerThread = new Thread(ProcessQueue);
        _workerThread.Start();
    }
}
