/*
 * Holds one channel point reward's settings, serialized with Newtonsoft.Json, plus a list of
 * weighted messages that PickLine draws from at random. PickLine builds a cumulative-weight table
 * of the enabled messages on first use and keeps it in _optionsCache until AddMessage,
 * RemoveMessage or Invalidate clears it. Equality and hashing use Id and runtime type only.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

public class ChannelPointReward : INotifyPropertyChanged, IEquatable<ChannelPointReward>
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private string? _id;

    [JsonProperty("id")]
    public string? Id
    {
        get => _id;
        // Assigns the field directly instead of through Set, unlike Name and Cost.
        set => _id = value;
    }

    private string _name;

    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        set => this.Set(ref _name, value, PropertyChanged);
    }

    private int _cost;

    [JsonProperty("cost")]
    public int Cost
    {
        get => _cost;
        set => this.Set(ref _cost, value, PropertyChanged);
    }

    private bool _userInput;

    [JsonProperty("userInput")]
    public bool UserInput
    {
        get => _userInput;
        set => _userInput = value;
    }

    public override string ToString()
        => $"{Name} ({Cost})";

    private bool _ignored;

    [JsonProperty("ignored")]
    public bool Ignored
    {
        get => _ignored;
        set => this.Set(ref _ignored, value, PropertyChanged);
    }

    private bool _sayInput;

    [JsonProperty("sayInput")]
    public bool SayInput
    {
        get => _sayInput;
        set => this.Set(ref _sayInput, value, PropertyChanged);
    }

    [JsonIgnore]
    public bool HasMessages => Messages.Count > 0;

    private ObservableCollection<WeightedMessage> _messages = new ObservableCollection<WeightedMessage>();

    [JsonProperty("messages")]
    public ObservableCollection<WeightedMessage> Messages
    {
        get => _messages;
        // Replacing the collection does not clear _optionsCache, so a table built from the old
        // list stays in use until Invalidate runs.
        set => _messages = value;
    }

    public void AddMessage(WeightedMessage message)
    {
        Messages.Add(message);

        ResetOptionsCache();
    }

    public void RemoveMessage(WeightedMessage message)
    {
        Messages.Remove(message);

        ResetOptionsCache();
    }

    /// <summary>
    /// Changes to a message's Enabled, Weight or String don't pass through this class, so only
    /// this, AddMessage or RemoveMessage drops the stale table.
    /// </summary>
    public void Invalidate()
    {
        ResetOptionsCache();
    }

    private void ResetOptionsCache()
    {
        _optionsCache = null;
    }

    /// <summary>
    /// With no enabled messages it returns an empty string, and with one it returns that message
    /// directly, in both cases without touching the cache.
    /// </summary>
    public string PickLine()
    {
        var possibleOptions = Messages.Where(x => x.Enabled).ToList();

        if (possibleOptions.Count == 0) return string.Empty;
        if (possibleOptions.Count == 1) return possibleOptions[0].String;

        WeightedEntry[] choices;
        if (_optionsCache != null)
        {
            choices = _optionsCache;
        }
        else
        {
            // A zero weight is replaced by a random value from RandomHelper, which stays fixed for
            // as long as the cache lives.
            choices = possibleOptions.Select(message => new WeightedEntry(message.Weight == 0f ? (float)RandomHelper.NextDouble() : message.Weight, message.String)).ToArray();

            var totalWeight = choices.Sum(x => x.Weight);
            var weightPer = 1f / totalWeight;

            // Turns the weights into running totals scaled to 0..1. For example, weights 1 and 3
            // give a total of 4, weightPer 0.25, and entries 0.25 and 1.
            totalWeight = 0f;
            for (int i = 0; i < choices.Length - 1; i++)
            {
                totalWeight += choices[i].Weight * weightPer;
                choices[i].Weight = totalWeight;
            }

            // Forced to 1 so that float rounding in the running sum can't leave the last total
            // below 1.
            choices[choices.Length - 1].Weight = 1f;

            _optionsCache = choices;
        }

        var randomPick = RandomHelper.NextDouble();

        int index = 0;
        // Finds the first running total at or above the draw. With totals 0.25 and 1, a draw of
        // 0.6 skips index 0 and picks index 1.
        while (choices[index].Weight < randomPick)
        {
            index++;
        }

        return choices[index].Text;
    }

    /// <summary>
    /// Entry order follows the enabled messages at the time the table was built.
    /// </summary>
    private WeightedEntry[]? _optionsCache;

    private class WeightedEntry
    {
        public float Weight { get; set; }
        public string Text { get; }

        public WeightedEntry(float weight, string text)
        {
            Weight = weight;
            Text = text;
        }
    }

    public override bool Equals(object? obj)
        => Equals(obj as ChannelPointReward);

    /// <summary>
    /// Requires the same runtime type, so a subclass never equals a base ChannelPointReward with the same
    /// Id.
    /// </summary>
    public bool Equals(ChannelPointReward? other)
        => other != null && GetType() == other.GetType() && Id == other.Id;

    /// <summary>
    /// Uses Id only, matching Equals. Every reward with a null Id hashes to 0 and equals any other
    /// null-Id reward of the same type.
    /// </summary>
    public override int GetHashCode()
        => (Id != null ? Id.GetHashCode() : 0);

    /// <summary>
    /// Tests a for null first so that a null left operand never calls Equals on null.
    /// </summary>
    public static bool operator ==(ChannelPointReward? a, ChannelPointReward? b)
    {
        if (a is null)
            return b is null;

        return a.Equals(b);
    }

    public static bool operator !=(ChannelPointReward a, ChannelPointReward b)
        => !(a == b);

    private Guid? _voice;

    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _voice;
        set => this.Set(ref _voice, value, PropertyChanged);
    }
}
