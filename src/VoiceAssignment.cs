/// <summary>
/// What a chat message's speech carries along (SpeechEngine reads it back from the speech events, the main
/// window lists it): the viewer, the chat message and the speech request it was spoken as.
/// </summary>
public class VoiceAssignment : EventDetails
{
    public Viewer User { get; set; }

    /// <summary>The chat message; its type comes with the chat client.</summary>
    public dynamic Context { get; set; }

    public VoiceSettings Voice { get; set; }

    public string Message { get; set; }

    public SpeechRequest Args { get; set; }

    /// <summary>As the spoken-history list shows it: who said what.</summary>
    public override string ToString() => User?.Display + ": " + Message;
}
