using Google.Cloud.TextToSpeech.V1;

public class GoogleVoice
{
    /// <summary>
    /// The Google Cloud voice this wrapper holds.
    /// </summary>
    public Voice Voice;

    public GoogleVoice(Voice voice)
    {
        Voice = voice;
    }
}
