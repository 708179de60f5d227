using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Speaker.Enums;

public partial class SpeakerRegistry
{
	/// <summary>
	/// Each of these public methods hand-builds its async state machine: state -1 means not yet
	/// started, and Start runs it synchronously up to the first await before the task is returned.
	/// </summary>
	[AsyncStateMachine(typeof(CereVoiceInitializer))]
	public Task<bool> InitializeCereVoiceAsync(string apiKey, string secondKey)
	{
		CereVoiceInitializer stateMachine = default(CereVoiceInitializer);
		stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.Owner = this;
		stateMachine.ApiKey = apiKey;
		stateMachine.ApiKey2 = secondKey;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(MideMexVoiceSetupStateMachine))]
	public Task<bool> SpeakWithLimitAsync(string text, string language, int index)
	{
		MideMexVoiceSetupStateMachine stateMachine = default(MideMexVoiceSetupStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.Parent = this;
		stateMachine.Text = text;
		stateMachine.Language = language;
		stateMachine.Index = index;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(TtsMonsterVoiceSetupStateMachine))]
	public Task<bool> SpeakTextAsync(string apiKey, string voiceName)
	{
		TtsMonsterVoiceSetupStateMachine stateMachine = default(TtsMonsterVoiceSetupStateMachine);
		stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.Parent = this;
		stateMachine.ApiKey = apiKey;
		stateMachine.VoiceName = voiceName;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	[AsyncStateMachine(typeof(DeactivateVoiceStateMachine))]
	public Task SetVoiceAsync(VoiceType voiceType)
	{
		DeactivateVoiceStateMachine stateMachine = default(DeactivateVoiceStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.parent = this;
		stateMachine.voiceType = voiceType;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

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
		SpeakingStarted?.Invoke(this, currentEventArgs);
		SetState(State.Speaking);
		SetPauseGate(pauseGate);
	}

	private void OnSpeakingFinished(object sender, VoiceType voiceType)
	{
		WriteConsoleLine(ConcatStrings(voiceType.ToString(), "Silence"));
		SpeakingFinished?.Invoke(this, currentEventArgs);
		// After speech ends, the state returns to Paused rather than Ready when a pause is still
		// requested, so ending an utterance never clears a pause.
		SetState(IsPaused ? State.Paused : State.Ready);
		ResetPauseGate(pauseGate);
	}

	~SpeakerRegistry()
	{
	}

	private bool AnyVoiceActive => profilesByType.Values.Any(PredicateCache.Instance.IsProfileEnabled);

	[AsyncStateMachine(typeof(ProcessQueueStateMachine))]
	private Task WaitForCancellationAsync(CancellationTokenSource cancellation)
	{
		ProcessQueueStateMachine stateMachine = default(ProcessQueueStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.cancellation = cancellation;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	[AsyncStateMachine(typeof(PersistEntriesStateMachine))]
	public Task PersistEntriesAsync()
	{
		PersistEntriesStateMachine stateMachine = default(PersistEntriesStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	[AsyncStateMachine(typeof(FlushEntriesStateMachine))]
	public Task ReleaseAsync()
	{
		FlushEntriesStateMachine stateMachine = default(FlushEntriesStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder.Create();
		stateMachine.parent = this;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	public List<string> GetUtteranceTexts()
	{
		// These return new lists, so callers can change the result without touching the registry's
		// own collection.
		return utterances.Select((VoiceDescriptor x) => x.Name).ToList();
	}

	public List<VoiceDescriptor> GetUtterances()
	{
		return utterances.ToList();
	}

	public bool ContainsUtterance(string name)
	{
		return utterances.FirstOrDefault((VoiceDescriptor p) => p.Name == name) != null;
	}

	public void ResetUtterances()
	{
		utterances.ForEach(delegate (VoiceDescriptor l)
		{
			l.Enabled = false;
		});
	}

	public bool EnableUtterance(string name)
	{
		VoiceDescriptor voice = utterances.FirstOrDefault((VoiceDescriptor l) => l.Name == name);
		if (voice == null)
		{
			return false;
		}
		voice.Enabled = true;
		return true;
	}

	public bool RemoveMatchingUtterances(string culture)
	{
		// A null or empty culture returns false and leaves every voice's Enabled flag unchanged.
		if (IsNullOrEmptyText(culture))
		{
			return false;
		}
		// The match is a substring test in reverse: a voice is enabled when its Name occurs inside
		// the culture string. For example, the name "en" matches the culture "en-US". The method
		// returns true even when nothing matched.
		foreach (VoiceDescriptor item in utterances.Where((VoiceDescriptor l) => culture.Contains(l.Name)))
		{
			item.Enabled = true;
		}
		return true;
	}

	public void LoadUtterances(List<string> names, List<string> extraNames = null)
	{
		// Loading replaces the selection: all voices are disabled first, so any name missing from
		// either list ends up disabled.
		ResetUtterances();
		foreach (string name in names)
		{
			// Unknown names are skipped without error. Only the first voice with a given name is
			// enabled here, while extraNames below enables every voice sharing that name.
			EnableUtterance(name);
		}
		if (extraNames == null)
		{
			return;
		}
		foreach (string id in extraNames)
		{
			foreach (VoiceDescriptor voice in utterances.Where((VoiceDescriptor l) => l.Name == id))
			{
				voice.Enabled = true;
			}
		}
	}

	public List<VoiceDescriptor> GetEnabledUtterances()
	{
		return utterances.Where((VoiceDescriptor x) => x.Enabled).ToList();
	}

	public void QueueRequest(SpeechRequest request)
	{
		// The text is trimmed before the emptiness check, so whitespace-only requests are dropped
		// without raising EventDispatched or being queued.
		request.Text = TrimText(request.Text);
		if (IsNullOrEmptyText(request.Text))
		{
			return;
		}
		// Listeners are notified before the request is enqueued.
		EventDispatched?.Invoke(this, request);
		pendingEvents.Enqueue(request);
	}

	public VoiceProfile CreateRequest(double rate = 1.0, double pitch = 1.0)
	{
		VoiceDescriptor voice = FindVoice(string.Empty, true);
		// rate and pitch are passed by ref and may be changed according to the chosen voice's
		// provider before the profile is built; volume is fixed at 1.0.
		RandomizeProsody(true, voice.Provider, ref rate, ref pitch);
		return new VoiceProfile(voice, rate, 1.0, pitch);
	}
}
