/*
 * Holds alert settings that Newtonsoft.Json reads and writes: one on/off switch per kind of alert,
 * minimum amounts for raids, cheers and donations, an optional voice id, and a list of text
 * entries for each event type. GetRandomEventString picks one enabled entry of a type at random,
 * weighted by its weight. It caches a table of running weight totals for each type in
 * _cachedEventStrings. AddEventString, RemoveEventString and UpdateEventType clear that type's
 * table, and those are the only places the cache is cleared. Any other change to the entries needs
 * UpdateEventType before the next pick sees it. Every property setter passes its field by
 * reference to ChangeNotifier.SetField along with the PropertyChanged delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using TwitchSpeaker.Enums;
using EventString = TwitchSpeaker.Enums.EventString;

public class AlertSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The setter swaps the collection without raising PropertyChanged and without clearing
    /// _cachedEventStrings, so old tables stay in use until UpdateEventType is called for each
    /// type.
    /// </summary>
    [JsonProperty("eventStrings")]
    public ObservableCollection<EventEntry> EventStrings
    {
        get => _eventStrings;
        set => _eventStrings = value;
    }

    /// <summary>
    /// The type's table is cleared after the add, so the next pick for entry.Type builds a new
    /// table that includes the new entry.
    /// </summary>
    public void AddEventString(EventEntry entry)
    {
        EventStrings.Add(entry);
        UpdateEventType(entry.Type);
    }

    /// <summary>
    /// The cache is cleared whether or not Remove found the entry; Remove matches with EventEntry's
    /// equality.
    /// </summary>
    public void RemoveEventString(EventEntry entry)
    {
        EventStrings.Remove(entry);
        UpdateEventType(entry.Type);
    }

    /// <summary>
    /// Clears the cached table for a type so the next GetRandomEventString rebuilds it from the
    /// current entries. This is needed after an entry's weight, enabled flag or text is changed in
    /// place.
    /// </summary>
    public void UpdateEventType(EventString type)
    {
        UpdateEventTypeInternal(type);
    }

    private void UpdateEventTypeInternal(EventString type)
    {
        // A type with no cached table is left alone, so calling this repeatedly does no harm.
        if (_cachedEventStrings.ContainsKey(type))
        {
            _cachedEventStrings.Remove(type);
        }
    }
    
    /// <summary>
    /// Filters to enabled entries of the type on every call. With none it returns an empty string;
    /// with one it returns that string and never touches the cache.
    /// </summary>
    public string GetRandomEventString(EventString type)
    {
        List<EventEntry> matchingEventStrings = EventStrings
            .Where(x => x.Type == type && x.Enabled)
            .ToList();

        switch (matchingEventStrings.Count)
        {
            case 0:
                return string.Empty;
            case 1:
                return matchingEventStrings[0].String;
        }

        // The table is built once per type and reused until it is cleared. A weight of exactly 0
        // is replaced with a random value drawn at build time, so zero-weight entries keep that
        // random share until the cache is cleared.
        if (!_cachedEventStrings.ContainsKey(type))
        {
            var weightForCache = matchingEventStrings.Select(x =>
                new WeightedText(x.Weight == 0f ? (float)RandomHelper.NextDouble() : x.Weight, x.String)).ToArray();

            // scaler turns the weights into fractions of their sum. Example: weights 1 and 3 give
            // scaler 0.25.
            float raw = 0f, scaler = 1 / weightForCache.Sum(x => x.Weight);

            // Turns each weight, except the last, into a running total of the fractions. With
            // weights 1 and 3 the first bound becomes 0.25.
            for(int i = 0; i < weightForCache.Length - 1; i++)
            {
                raw += weightForCache[i].Weight * scaler;
                weightForCache[i].Weight = raw;
            }

            // The last bound is set to exactly 1 rather than summed, so float rounding cannot
            // leave it below a draw close to 1. Weights 1 and 3 give bounds 0.25 and 1.
            weightForCache[weightForCache.Length - 1].Weight = 1f;

            _cachedEventStrings.Add(type, weightForCache);
        }

        // The table is reused even when the current matching count differs from it. This happens
        // if entries changed without the cache being cleared; the pick then uses the old entries.
        WeightedText[] computedStrings = _cachedEventStrings[type];

        double greatest = RandomHelper.NextDouble();
        int index = 0;

        // Finds the first running total that is greater than or equal to the draw. With bounds
        // 0.25 and 1, a draw of 0.1 picks index 0 and a draw of 0.4 picks index 1.
        foreach(WeightedText data in computedStrings)
        {
            if (data.Weight >= greatest)
            {
                break;
            }
            index++;
        }
        return computedStrings[index].String;
    }
    
    
    /// <summary>
    /// One object first holds a raw weight and is then overwritten with its running-total bound,
    /// which is why Weight has a setter.
    /// </summary>
    private class WeightedText
    {
        public float Weight { get; set; }
        public string String { get; }

        public WeightedText(float weight, string str)
        {
            Weight = weight;
            String = str;
        }
    }


    /// <summary>
    /// This and the other switches below start as true from their field initializers.
    /// </summary>
    [JsonProperty("speak")]
    public bool Speak
    {
        get => _speak;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _speak, value, PropertyChanged);
    }

    [JsonProperty("follows")]
    public bool Follows
    {
        get => _follows;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _follows, value, PropertyChanged);
    }

    [JsonProperty("subscriptions")]
    public bool Subscriptions
    {
        get => _subscriptions;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _subscriptions, value, PropertyChanged);
    }

    [JsonProperty("giftBomb")]
    public bool GiftBomb
    {
        get => _giftBomb;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _giftBomb, value, PropertyChanged);
    }

    [JsonProperty("raids")]
    public bool Raids
    {
        get => _raids;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _raids, value, PropertyChanged);
    }

    /// <summary>
    /// Starts at 0 from the field default; RaidMinRaiders, CheerMinAmount and DonationMinAmount are
    /// stored and reported here with no range check.
    /// </summary>
    [JsonProperty("raidMinRaiders")]
    public int RaidMinRaiders
    {
        get => _raidMinRaiders;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _raidMinRaiders, value, PropertyChanged);
    }

    [JsonProperty("cheers")]
    public bool Cheers
    {
        get => _cheers;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _cheers, value, PropertyChanged);
    }

    [JsonProperty("cheerMinAmount")]
    public int CheerMinAmount
    {
        get => _cheerMinAmount;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _cheerMinAmount, value, PropertyChanged);
    }

    [JsonProperty("donations")]
    public bool Donations
    {
        get => _donations;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _donations, value, PropertyChanged);
    }

    [JsonProperty("donationMinAmount")]
    public int DonationMinAmount
    {
        get => _donationMinAmount;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _donationMinAmount, value, PropertyChanged);
    }

    [JsonProperty("merchandise")]
    public bool Merchandise
    {
        get => _merchandise;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _merchandise, value, PropertyChanged);
    }

    [JsonProperty("channelPoints")]
    public bool ChannelPoints
    {
        get => _channelPoints;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _channelPoints, value, PropertyChanged);
    }

    [JsonProperty("hypeTrain")]
    public bool HypeTrain
    {
        get => _hypeTrain;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _hypeTrain, value, PropertyChanged);
    }

    [JsonProperty("communityGoal")]
    public bool CommunityGoal
    {
        get => _communityGoal;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _communityGoal, value, PropertyChanged);
    }

    /// <summary>
    /// null unless a voice id is set or read from JSON.
    /// </summary>
    [JsonProperty("voice")] public Guid? Voice
    {
        get => _voice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _voice, value, PropertyChanged);
    }

    /// <summary>
    /// Every default entry has weight 0 and is enabled. Types with several entries, such as Follow,
    /// Raid, Cheer and ChannelPoints, therefore get random shares when their table is first built.
    /// </summary>
    private ObservableCollection<EventEntry> _eventStrings = new()
    {
        new EventEntry(EventString.Follow, 0f, "<user> has just followed your channel!", true),
        new EventEntry(EventString.Follow, 0f, "<user> has followed your channel!", true),
        new EventEntry(EventString.Sub, 0f, "<user> just subscribed!", true),
        new EventEntry(EventString.SubWithMessage, 0f, "<user> has subscribed with a message!", true),
        new EventEntry(EventString.Resub, 0f, "<user> has resubscribed for <months> months!", true),
        new EventEntry(EventString.ResubWithMessage, 0f, "<user> has resubscribed for <months> months and said: <message>!", true),
        new EventEntry(EventString.GiftSub, 0f, "<sender> is so generous to gift <recipient> a subscription!", true),
        new EventEntry(EventString.GiftSubAnon, 0f, "An anonymous user is so generous to gift <recipient> a subscription!", true),
        new EventEntry(EventString.Raid, 0f, "<user> is raiding your channel with <raiders> raiders!", true),
        new EventEntry(EventString.Raid, 0f, "<user> has just raided your channel with <raiders> raiders!", true),
        new EventEntry(EventString.Cheer, 0f, "<user> has cheered <amount> bits!", true),
        new EventEntry(EventString.Cheer, 0f, "<user> has cheered <amount> bits and said: <message>!", true),
        new EventEntry(EventString.Cheer, 0f, "<user> has cheered <amount> bits and reward: <reward>!", true),
        new EventEntry(EventString.CheerAnon, 0f, "An anonymous user has cheered <amount> bits and said: <message>!", true),
        new EventEntry(EventString.Donation, 0f, "<user> has donated <amount>!", true),
        new EventEntry(EventString.ChannelPoints, 0f, "<user> has redeemed <reward> for <points> points!", true),
        new EventEntry(EventString.ChannelPoints, 0f, "<user> has redeemed <reward> for <points> points with message: <message>!", true),
        new EventEntry(EventString.GiftBomb, 0f, "<sender> is very generous to gift <total> subscriptions to the community!", true),
        new EventEntry(EventString.GiftBombWithTotal, 0f, "<sender> is so generous to gift <total> subscriptions to the community totalling <gift-total>!", true),
        new EventEntry(EventString.HypeTrainStarted, 0f, "A Hype Train has started with a goal of <goal> bits!", true),
        new EventEntry(EventString.HypeTrainLevelUp, 0f, "The previous Hype Train has levelled up to level <level>!", true),
        new EventEntry(EventString.HypeTrainEnded, 0f, "The previous Hype Train has ended at <level> and contributed <bits> bits!", true),
        new EventEntry(EventString.GoalContribution, 0f, "<user> has made a contribution <contribution> type towards <title>, currently at <progress> of <target> <type>!", true),
        new EventEntry(EventString.GoalFinished, 0f, "<title> is complete with a total of <progress>/<target> <type>!", true),
        new EventEntry(EventString.Merchandise, 0f, "<user> has purchased <item> for <cost> with size: <size>!", true),
        new EventEntry(EventString.StreamElementsTip, 0f, "<user> has tipped <amount>, with a message: <message>", true)
    };

    /// <summary>
    /// Maps an event type to its running-total table. It is not serialized, so each new instance
    /// starts with an empty cache.
    /// </summary>
    private readonly Dictionary<EventString, WeightedText[]> _cachedEventStrings = new();

    /// <summary>
    /// The three minimum amounts start at 0.
    /// </summary>
    private int _raidMinRaiders;
    private int _cheerMinAmount;
    private int _donationMinAmount;
    private Guid? _voice;

    private bool _speak = true;
    private bool _follows = true;
    private bool _subscriptions = true;
    private bool _giftBomb = true;
    private bool _raids = true;
    private bool _cheers = true;
    private bool _donations = true;
    private bool _merchandise = true;
    private bool _channelPoints = true;
    private bool _hypeTrain = true;
    private bool _communityGoal = true;

    /// <summary>
    /// The constructor is empty; all starting values come from the field initializers above.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public AlertSettings()
    {
    }
}
