using System;
using Speaker.Enums;

public class InvalidVoiceException : Exception
{
    #region Members

    public VoiceType RequestedVoice { get; set; }

    /// <summary>
    /// With a voice type of X, the message reads "Speaker X Exception".
    /// </summary>
    public InvalidVoiceException(VoiceType voiceType) : base(String.Format("Speaker {0} Exception", voiceType))
    {
        RequestedVoice = voiceType;
    }

    #endregion
}

public class SpeechException : Exception
{
    #region Members

    public SpeechException(string message) : base(message)
    {
    }

    #endregion
}

public class VoiceNotFoundException : Exception
{
    /// <summary>
    /// The fixed suffix is always appended, so a message of "Save failed." ends with "Save failed.
    /// Access Denied on Saving Local."
    /// </summary>
    public VoiceNotFoundException(string message) : base(message + " Access Denied on Saving Local.")
    {
    }
}
