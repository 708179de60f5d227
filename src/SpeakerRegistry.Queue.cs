using System.Collections.Generic;
using System.Linq;
using Speaker.Enums;

public partial class SpeakerRegistry
{
    public void Speak(string text, string voiceName, double rate = 1, float volume = 1, double pitch = 1,
        System.Guid? deviceId = null, object metadata = null)
    {
        var isRandom = string.Equals(voiceName, Module.o<string>(532506103), System.StringComparison.OrdinalIgnoreCase);
        var voice = FindVoice(voiceName, isRandom);
        text = text.Replace(Module.s<string>(-1162057388), Module.q<string>(1857507016));
        text = text.Replace(Module.s<string>(614710680), Module.o<string>(-1215669222));
        RandomizeProsody(isRandom, voice.Provider, ref rate, ref pitch);
        QueueRequest(new SpeechRequest(text, isRandom, voice, rate, volume, pitch, deviceId, metadata));
    }

    public List<SpeechRequest> GetPendingRequests()
    {
        return _queue.ToList();
    }

    public State GetState()
    {
        return currentState;
    }

    public void ClearQueue()
    {
        // Dequeuing one item at a time empties the queue without swapping the instance that other
        // code holds.
        while (_queue.TryDequeue(out _))
        {
        }
    }

    public void Pause()
    {
        pauseGate.Set();
        if (!IsSpeaking) SetState(State.Paused);
    }

    public void Resume()
    {
        if (!pauseGate.IsSet) return;
        pauseGate.Reset();
        SetState(State.Waiting);
    }

    public void StopSpeaking()
    {
        foreach (var entry in _providers)
        {
            if (entry.Value.IsSpeaking) entry.Value.Disconnect();
        }
    }

    public bool StopCurrentIf(System.Func<SpeechRequest, bool> predicate)
    {
        if (predicate(_currentRequest))
        {
            StopSpeaking();
            return true;
        }

        return false;
    }

    public PlaybackFlags SkipRequests(System.Func<SpeechRequest, bool> predicate)
    {
        var request = default(SpeechRequest);
        var flags = new PlaybackFlags();
        // Pausing only when not already paused, and resuming only in that case, leaves a pause set
        // by the caller in place after filtering.
        var wasPaused = pauseGate.IsSet;
        if (!wasPaused) Pause();
        using (var enumerator = _queue.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                request = enumerator.Current;
                if (predicate(request))
                {
                    // Matching requests stay in the queue and are only flagged, since the queue is
                    // walked with an enumerator rather than dequeued.
                    request.IsSkipped = true;
                    flags.AnySkipped = true;
                    ++flags.SkippedCount;
                }
            }
        }

        // The request being spoken is not in the queue, so it is tested on its own and stopped by
        // disconnecting the engine sessions.
        if (predicate(_currentRequest))
        {
            StopSpeaking();
            flags.CurrentStopped = true;
        }

        if (!wasPaused) Resume();
        return flags;
    }

    private VoiceDescriptor FindVoice(string name, bool isRandom)
    {
        var voice = default(VoiceDescriptor);
        if (isRandom)
        {
            voice = PickRandomVoice();
        }
        else
        {
            // Voice names match without regard to case; an unknown name throws instead of falling
            // back to a random voice.
            voice = _voices.FirstOrDefault(v =>
                string.Equals(v.DisplayName, name, System.StringComparison.OrdinalIgnoreCase))
                ?? throw new VoiceNotFoundException(name);
        }

        return voice;
    }

    private VoiceDescriptor PickRandomVoice()
    {
        return CollectionExtensions.PickRandom(_voices.Where(v => !v.IsIgnored));
    }

    private void RandomizeProsody(bool isRandom, VoiceType provider, ref double rate, ref double pitch)
    {
        if (isRandom)
        {
            // For a random voice, a rate left at its default of 1 becomes a random whole number
            // from -2 to 2; any other requested rate is replaced by 1.
            if (rate == 1) rate = _random.Next(-2, 3);
            else rate = 1;
            // For a random voice, a pitch left at its default of 1 becomes a random whole number
            // from -10 to 10; any other requested pitch is replaced by 0.
            if (pitch != 1) pitch = 0;
            else pitch = _random.Next(-10, 11);
        }
    }

    private async void ProcessQueue()
    {
        await ProcessQueueAsync(_cancellationSource);
    }
}
