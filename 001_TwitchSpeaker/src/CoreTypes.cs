using System;
using System.Collections.Generic;

/// <summary>
/// What an alert was spoken for, handed to the speech engine with its text and kept with the
/// played item; each alert fills the members it has.
/// </summary>
public class LogContext : EventDetails
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Type { get; set; }
    public string EventType { get; set; }
    public string Category { get; set; }
    public object Source { get; set; }
    public object Alert { get; set; }
    public object Event { get; set; }
    public object EventArgs { get; set; }
    public object Redemption { get; set; }
    public object Payload { get; set; }
    public object Target { get; set; }
    public SpeechMarker Voice { get; set; }
    public SpeechMarker Speaker { get; set; }
    public SpeechMarker Engine { get; set; }
    public string Username { get; set; }
    public string Text { get; set; }
    public string Message { get; set; }
}

/// <summary>A text the companion tool asked to be spoken, with its voice and the user it names.</summary>
public class SpeechRequest2 : EventDetails
{
    public SpeechMarker Voice { get; set; }
    public string User { get; set; }
    public string Text { get; set; }
    public SpeechRequest Source { get; set; }
}

/// <summary>An error or notice for the main window; a fatal one is also shown in a dialog.</summary>
public class ChatMessageArgs : EventArgs
{
    public string Caption { get; }
    public string Message { get; }
    public bool IsFatal { get; }

    public ChatMessageArgs(string caption, string message, bool isFatal)
    {
        Caption = caption;
        Message = message;
        IsFatal = isFatal;
    }
}

public partial class ConnectionHandler
{
    /// <summary>Finds the ignored-voices profile a companion message names.</summary>
    private sealed class CommandState
    {
        public string Name;

        public bool Matches(VoiceProfile2 profile) => string.Equals(profile.Name, Name, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>Finds the custom voice command a chat message starts with.</summary>
    private sealed class CommandMatcher
    {
        public string Name;

        public bool Matches(VoiceCommand command) => string.Equals(command.Command, Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Finds the stored reward a fetched channel reward stands for.</summary>
    private sealed class IdMatcher
    {
        public ChannelResponse Target;

        public bool Matches(Character reward) => reward.Id == Target.Id;
    }

    public event EventHandler<Character> RewardAdded;
    public event EventHandler<Character> RewardRemoved;
    public event EventHandler<Character> UserInputChanged;
}
