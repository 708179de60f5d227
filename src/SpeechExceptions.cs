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
    /// The fixed suffix is always appended, so a voice name of "Anna" gives the message "Anna
    /// Access Denied on Saving Local."
    /// </summary>
    public VoiceNotFoundException(string voiceName) : base(voiceName + " Access Denied on Saving Local.")
    {
    }
}
