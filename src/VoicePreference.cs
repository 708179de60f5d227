/*
 * Stores a chosen Polly voice and a Polly speech engine, which the constructor converts from a
 * string name.
 */
using Amazon.Polly;
using Amazon.Polly.Model;

public class VoicePreference
{
    public Voice SelectedVoice;
    public Engine SelectedEngine;

    public VoicePreference(Voice voice, string engine)
    {
        SelectedVoice = voice;
        SelectedEngine = ResolveEngine(engine);
    }

    internal static Engine ResolveEngine(string engine) => Engine.FindValue(engine);
}
