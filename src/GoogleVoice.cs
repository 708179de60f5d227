/*
 * Holds one Google Cloud Text-to-Speech voice, passed in through the constructor.
 */
using Google.Cloud.TextToSpeech.V1;

public class GoogleVoice
{
    public Google.Cloud.TextToSpeech.V1.Voice Voice;

    public GoogleVoice(Google.Cloud.TextToSpeech.V1.Voice voice)
    {
        Voice = voice;
    }
}
