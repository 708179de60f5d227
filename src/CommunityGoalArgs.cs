using Newtonsoft.Json;

using System;

/// <summary>
/// Event data for a community goal; the public setters and JSON names let it be filled either by
/// deserialization or from a payload.
/// </summary>
public class CommunityGoalArgs : EventArgs
{
	private DateTime _dateTime;
	private string _channelId;
	private string _id;
	private string _title;
	private string _description;
	private bool _inStock;
	private int _amount;
	private int _contributed;
	/// <summary>
	/// Duration is a plain int with no unit or range check; zero stays zero.
	/// </summary>
	private int _duration;

	/// <summary>
	/// Time of the Goal event
	/// </summary>
	[JsonProperty("dateTime")]
	public DateTime Timestamp
	{
		get => _dateTime;
		set => _dateTime = value;
	}

	/// <summary>
	/// ID of the channel whose Goal was updated
	/// </summary>
	[JsonProperty("channelId")]
	public string ChannelId
	{
		get => _channelId;
		set => _channelId = value;
	}

	/// <summary>
	/// ID of the Goal
	/// </summary>
	[JsonProperty("id")]
	public string Id
	{
		get => _id;
		set => _id = value;
	}

	/// <summary>
	/// Title of the Goal
	/// </summary>
	[JsonProperty("title")]
	public string Title
	{
		get => _title;
		set => _title = value;
	}

	/// <summary>
	/// Description of the Goal
	/// </summary>
	[JsonProperty("description")]
	public string Description
	{
		get => _description;
		set => _description = value;
	}

	/// <summary>
	/// Whether the Goal is in stock
	/// </summary>
	[JsonProperty("inStock")]
	public bool InStock
	{
		get => _inStock;
		set => _inStock = value;
	}

	/// <summary>
	/// Target amount of the Goal
	/// </summary>
	[JsonProperty("amount")]
	public int TargetAmount
	{
		get => _amount;
		set => _amount = value;
	}

	/// <summary>
	/// Amount contributed to this Goal so far
	/// </summary>
	[JsonProperty("contributed")]
	public int ContributedAmount
	{
		get => _contributed;
		set => _contributed = value;
	}

	/// <summary>
	/// Duration of the Goal
	/// </summary>
	[JsonProperty("duration")]
	public int Duration
	{
		get => _duration;
		set => _duration = value;
	}

	/// <summary>
	/// ctor
	/// </summary>
	public CommunityGoalArgs()
	{
	}

	/// <summary>
	/// Copies every field from the one nested goal object of the payload, so a payload without that
	/// object, or without its goal, throws here before any property is set.
	/// </summary>
	public CommunityGoalArgs(GoalPayload payload)
	{
		// The timestamp comes from the outer message object, not from the goal itself.
		Timestamp = payload.Data.Timestamp;
		ChannelId = payload.Data.CommunityGoal.ChannelId;
		Id = payload.Data.CommunityGoal.Id;
		Title = payload.Data.CommunityGoal.Title;
		Description = payload.Data.CommunityGoal.Description;
		InStock = payload.Data.CommunityGoal.InStock;
		// The JSON name is "amount" but the property is TargetAmount; renaming either side changes
		// the serialized shape.
		TargetAmount = payload.Data.CommunityGoal.TargetAmount;
		ContributedAmount = payload.Data.CommunityGoal.ContributedAmount;
		Duration = payload.Data.CommunityGoal.Duration;
	}
}
