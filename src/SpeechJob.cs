/// <summary>
/// What a WebSocket speak request carries along with its speech.
/// </summary>
public class SpeechJob
{
    public VoiceSettings Voice { get; set; }

    public string RequestId { get; set; }

    public string Text { get; set; }
}
