using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Speaker.Enums;

public partial class SpeakerRegistry
{
	private void SetState(State state)
	{
		// Assign before notifying so a handler that reads the current state sees the new value,
		// not the old one.
		currentState = state;
		// The handler is copied to a local so an unsubscribe on another thread between the null
		// check and the call cannot make it null.
		EventHandler<State> handler = StateChanged;
		if (handler != null)
		{
			handler(this, currentState);
		}
	}

	private void OnSpeakingStarted(object sender, VoiceType voiceType)
	{
		WriteConsoleLine(ConcatStrings(voiceType.ToString(), "Speak"));
		SpeakingStarted?.Invoke(this, _currentRequest);
		SetState(State.Speaking);
		SetEvent(_speakingEvent);
	}

	private void OnSpeakingFinished(object sender, VoiceType voiceType)
	{
		WriteConsoleLine(ConcatStrings(voiceType.ToString(), "Silence"));
		SpeakingFinished?.Invoke(this, _currentRequest);
		// After speech ends, the state returns to Paused rather than Ready when a pause is still
		// requested, so ending an utterance never clears a pause.
		SetState(IsPaused ? State.Paused : State.Ready);
		ResetEvent(_speakingEvent);
	}

	~SpeakerRegistry()
	{
	}

	private bool AnyVoiceActive => _providers.Values.Any(PredicateCache.Instance.IsProviderSpeaking);

	public List<string> GetVoiceNames()
	{
		// These return new lists, so callers can change the result without touching the registry's
		// own collection.
		return _voices.Select((VoiceDescriptor x) => x.DisplayName).ToList();
	}

	public List<VoiceDescriptor> GetVoices()
	{
		return _voices.ToList();
	}

	public bool ContainsVoice(string name)
	{
		return _voices.FirstOrDefault((VoiceDescriptor p) => p.DisplayName == name) != null;
	}

	public void ClearIgnoredVoices()
	{
		_voices.ForEach(delegate (VoiceDescriptor l)
		{
			l.IsIgnored = false;
		});
	}

	public bool IgnoreVoice(string name)
	{
		VoiceDescriptor voice = _voices.FirstOrDefault((VoiceDescriptor l) => l.DisplayName == name);
		if (voice == null)
		{
			return false;
		}
		voice.IsIgnored = true;
		return true;
	}

	public bool IgnoreVoicesNamedIn(string culture)
	{
		// A null or empty culture returns false and leaves every voice's Ignored flag unchanged.
		if (IsNullOrEmptyText(culture))
		{
			return false;
		}
		// The match is a substring test in reverse: a voice is ignored when its Name occurs inside
		// the culture string. For example, the name "en" matches the culture "en-US". The method
		// returns true even when nothing matched.
		foreach (VoiceDescriptor item in _voices.Where((VoiceDescriptor l) => culture.Contains(l.DisplayName)))
		{
			item.IsIgnored = true;
		}
		return true;
	}

	public void LoadIgnoredVoices(List<string> names, List<string> extraNames = null)
	{
		// Loading replaces the selection: no voice is ignored at first, so any name missing from
		// either list ends up not ignored.
		ClearIgnoredVoices();
		foreach (string name in names)
		{
			// Unknown names are skipped without error. Only the first voice with a given name is
			// ignored here, while extraNames below ignores every voice sharing that name.
			IgnoreVoice(name);
		}
		if (extraNames == null)
		{
			return;
		}
		foreach (string name in extraNames)
		{
			foreach (VoiceDescriptor voice in _voices.Where((VoiceDescriptor l) => l.DisplayName == name))
			{
				voice.IsIgnored = true;
			}
		}
	}

	public List<VoiceDescriptor> GetIgnoredVoices()
	{
		return _voices.Where((VoiceDescriptor x) => x.IsIgnored).ToList();
	}

	public void QueueRequest(SpeechRequest request)
	{
		// The text is trimmed before the emptiness check, so whitespace-only requests are dropped
		// without raising RequestQueued or being queued.
		request.Text = TrimText(request.Text);
		if (IsNullOrEmptyText(request.Text))
		{
			return;
		}
		// Listeners are notified before the request is enqueued.
		RequestQueued?.Invoke(this, request);
		_queue.Enqueue(request);
	}

	public VoiceSettings CreateRandomMarker(double rate = 1.0, double pitch = 1.0)
	{
		VoiceDescriptor voice = FindVoice(string.Empty, true);
		// rate and pitch are passed by ref and may be changed according to the chosen voice's
		// provider before the profile is built; volume is fixed at 1.0.
		RandomizeProsody(true, voice.Provider, ref rate, ref pitch);
		return new VoiceSettings { Name = voice.DisplayName, Rate = rate, Volume = 1f, Pitch = pitch };
	}

	private static bool IsEventSet(ManualResetEventSlim gate) => gate.IsSet;

	private static void SetEvent(ManualResetEventSlim gate) => gate.Set();

	private static void ResetEvent(ManualResetEventSlim gate) => gate.Reset();

	private static void WriteConsoleLine(string text) => Console.WriteLine(text);

	private static string ConcatStrings(string first, string second) => first + second;

	private static bool IsNullOrEmptyText(string text) => string.IsNullOrEmpty(text);

	private static string TrimText(string text) => text.Trim();

	private sealed class PredicateCache
	{
		public static readonly PredicateCache Instance = new PredicateCache();

		internal bool IsProviderSpeaking(IVoiceProvider provider) => provider.IsSpeaking;
	}
}
