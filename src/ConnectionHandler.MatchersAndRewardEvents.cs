using System;
using System.Collections.Generic;

/// <summary>
/// What an alert was spoken for, handed to the speech engine with its text and kept with the
/// played item; each alert fills the members it has.
/// </summary>
public class AlertContext : EventDetails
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
    public VoiceSettings Voice { get; set; }
    public VoiceSettings Speaker { get; set; }
    public VoiceSettings Engine { get; set; }
    public string Username { get; set; }
    public string Text { get; set; }
    public string Message { get; set; }
}

/// <summary>A text the companion tool asked to be spoken, with its voice and the user it names.</summary>
public class CompanionSpeechRequest : EventDetails
{
    public VoiceSettings Voice { get; set; }
    public string User { get; set; }
    public string Text { get; set; }
    public SpeechRequest Source { get; set; }

    /// <summary>As the spoken-history list shows it: who said what.</summary>
    public override string ToString() => User + ": " + Text;
}

/// <summary>An error or notice for the main window; a fatal one is also shown in a dialog.</summary>
public class NoticeArgs : EventArgs
{
    public string Caption { get; }
    public string Message { get; }
    public bool IsFatal { get; }

    public NoticeArgs(string caption, string message, bool isFatal)
    {
        Caption = caption;
        Message = message;
        IsFatal = isFatal;
    }
}

public partial class ConnectionHandler
{
    /// <summary>Finds the ignored-voices profile a companion message names.</summary>
    private sealed class ProfileNameMatcher
    {
        public string Name;

        public bool Matches(IgnoreProfile profile) => string.Equals(profile.Name, Name, StringComparison.CurrentCultureIgnoreCase);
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
        public CustomReward Target;

        public bool Matches(ChannelPointReward reward) => reward.Id == Target.Id;
    }

    public event EventHandler<ChannelPointReward> RewardAdded;
    public event EventHandler<ChannelPointReward> RewardRemoved;
    public event EventHandler<ChannelPointReward> UserInputChanged;
}

/// <summary>
/// A viewer's contribution to a creator goal (SpeakGoalContribution, which nothing raises).
/// </summary>
public class GoalContributionEvent
{
    public string Login { get; set; }
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string Description { get; set; }
    public int Amount { get; set; }
    public int CurrentAmount { get; set; }
    public int TargetAmount { get; set; }
    public int Progress { get; set; }
    public int ProgressTotal { get; set; }

    public string GetLogin() => Login;
    public string GetUserId() => UserId;
    public string GetUserName() => UserName;
    public string GetDescription() => Description;
    public int GetAmount() => Amount;
    public int GetCurrentAmount() => CurrentAmount;
    public int GetTargetAmount() => TargetAmount;
    public int GetProgress() => Progress;
    public int GetProgressTotal() => ProgressTotal;
}

/// <summary>Template values of a goal contribution: each property is a %name% of the alert text.</summary>
public class GoalContributionPayload<TUser, TAmount, TGoal, TCurrent, TTarget, TPercent>
{
    public TUser User { get; }
    public TAmount Amount { get; }
    public TGoal Goal { get; }
    public TCurrent Current { get; }
    public TTarget Target { get; }
    public TPercent Percent { get; }

    public GoalContributionPayload(TUser user, TAmount amount, TGoal goal, TCurrent current, TTarget target, TPercent percent)
    {
        User = user;
        Amount = amount;
        Goal = goal;
        Current = current;
        Target = target;
        Percent = percent;
    }
}

/// <summary>How many voices one voice type has (the chat command "voices").</summary>
public class VoiceCount<TKey, TValue>
{
    public TKey Key { get; }
    public TValue Value { get; }

    public VoiceCount(TKey key, TValue value)
    {
        Key = key;
        Value = value;
    }
}
