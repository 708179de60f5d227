/*
 * Carries one subscription event to handlers as EventArgs, and maps each property to a camelCase
 * JSON name through Newtonsoft attributes so the object can be written to or read from JSON.
 * Instances come either from the empty constructor, used by the serializer or by callers that set
 * properties themselves, or from the SubscriptionData constructor. That constructor copies the
 * incoming fields and turns the string context and plan code into enums.
 */
using System;

using Newtonsoft.Json;

using System.Collections.Generic;

public class SubscriptionEventArgs
	: EventArgs
{
	private System.String _userId;

	private System.String _userName;

	private System.String _displayName;

	private System.String _channelId;

	private System.String _channelName;

	private SubscriptionContext _context;

	private SubscriptionTier _tier;

	private System.Int32 _cumulativeMonths;

	private System.Int32 _streakMonths;

	private System.String _recipientId;

	private System.String _recipientUserName;

	private System.String _recipientDisplayName;

	private System.String _message;

	private System.Collections.Generic.List<Emote> _emotes;

	[JsonProperty("userId")]
	public System.String UserId
	{
		get {
			return _userId;
		}
		set {
			_userId = value;
		}
	}

	[JsonProperty("userName")]
	public System.String UserName
	{
		get {
			return _userName;
		}
		set {
			_userName = value;
		}
	}

	[JsonProperty("displayName")]
	public System.String DisplayName
	{
		get {
			return _displayName;
		}
		set {
			_displayName = value;
		}
	}

	[JsonProperty("channelId")]
	public System.String ChannelId
	{
		get {
			return _channelId;
		}
		set {
			_channelId = value;
		}
	}

	[JsonProperty("channelName")]
	public System.String ChannelName
	{
		get {
			return _channelName;
		}
		set {
			_channelName = value;
		}
	}

	[JsonProperty("context")]
	public SubscriptionContext Context
	{
		get {
			return _context;
		}
		set {
			_context = value;
		}
	}

	[JsonProperty("tier")]
	public SubscriptionTier Tier
	{
		get {
			return _tier;
		}
		set {
			_tier = value;
		}
	}

	[JsonProperty("cumulativeMonths")]
	public System.Int32 CumulativeMonths
	{
		get {
			return _cumulativeMonths;
		}
		set {
			_cumulativeMonths = value;
		}
	}

	[JsonProperty("streakMonths")]
	public System.Int32 StreakMonths
	{
		get {
			return _streakMonths;
		}
		set {
			_streakMonths = value;
		}
	}

	[JsonProperty("recipientId")]
	public System.String RecipientId
	{
		get {
			return _recipientId;
		}
		set {
			_recipientId = value;
		}
	}

	[JsonProperty("recipientUserName")]
	public System.String RecipientUserName
	{
		get {
			return _recipientUserName;
		}
		set {
			_recipientUserName = value;
		}
	}

	[JsonProperty("recipientDisplayName")]
	public System.String RecipientDisplayName
	{
		get {
			return _recipientDisplayName;
		}
		set {
			_recipientDisplayName = value;
		}
	}

	[JsonProperty("message")]
	public System.String Message
	{
		get {
			return _message;
		}
		set {
			_message = value;
		}
	}

	[JsonProperty("emotes")]
	public System.Collections.Generic.List<Emote> Emotes
	{
		get {
			return _emotes;
		}
		set {
			_emotes = value;
		}
	}

	/// <summary>
	/// Leaves the strings and the emote list null, the month counts at 0 and Context at Sub, which
	/// is that enum's zero value.
	/// </summary>
	public SubscriptionEventArgs()
	{
	}

    /// <summary>
    /// Copies the identity, channel, recipient and month fields unchanged and converts only the
    /// context and the plan. The attribute stops the JIT from inlining this constructor.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public SubscriptionEventArgs(SubscriptionData b)
	{
		this.UserId = b.UserId;
		this.UserName = b.UserName;
		this.DisplayName = b.DisplayName;
		this.ChannelId = b.ChannelId;
		this.ChannelName = b.ChannelName;
		// Enum.Parse matches names without regard to case, so "resub" maps to Resub, and it also
		// accepts numeric strings such as "2". A null or unknown name makes it throw, and
		// construction fails.
		this.Context = (SubscriptionContext)Enum.Parse(typeof(SubscriptionContext), b.Context, true);
		// Plan codes match as exact, case-sensitive strings, so "2000" gives Tier2. Any other
		// value, including null or "prime", matches no case and leaves Tier at its default.
		switch (b.SubPlan) {
			case "1000":
			{
				this.Tier = SubscriptionTier.Tier1;
				break;
			}
			case "2000":
			{
				this.Tier = SubscriptionTier.Tier2;
				break;
			}
			case "3000":
			{
				this.Tier = SubscriptionTier.Tier3;
				break;
			}
			case "Prime":
			{
				this.Tier = SubscriptionTier.Prime;
				break;
			}
		}
		this.CumulativeMonths = b.CumulativeMonths;
		this.StreakMonths = b.StreakMonths;
		this.RecipientId = b.RecipientId;
		this.RecipientUserName = b.RecipientUserName;
		this.RecipientDisplayName = b.RecipientDisplayName;
		// The message text and emotes come from the nested SubMessage, not from top-level fields
		// of the source.
		this.Message = b.SubMessage.Message;
		this.Emotes = b.SubMessage.Emotes;
	}
}
