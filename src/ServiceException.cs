using System;
using Speaker.Enums;

/// <summary>
/// A voice engine that could not be signed in to or started; the message names the engine.
/// </summary>
public class ServiceException : Exception
{
    public ServiceException(VoiceType voiceType, string message) : base(message)
    {
    }
}
