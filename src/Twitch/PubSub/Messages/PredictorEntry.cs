/*
 * Maps one entry of an outcome's top_predictors list. Each entry holds the event and outcome Guids
 * it belongs to, the channel, the user's id and display name, the points placed, and when the
 * prediction was made and last updated. Newtonsoft.Json fills the fields from snake_case keys; a
 * missing key leaves its default, such as zero points or DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace Twitch.PubSub.Messages
{
    public class PredictorEntry
    {
        private Guid _eventId;

        private Guid _outcomeId;

        private string _channelId;

        /// <summary>
        /// A JSON number outside the int range makes Newtonsoft.Json throw during deserialization.
        /// </summary>
        private int _points;

        private DateTime _predictedAt;

        private DateTime _updatedAt;

        private string _userId;

        private string _displayName;

        [JsonProperty("event_id")]
        public Guid EventId
		{
			get
			{
				return _eventId;
			}
			set
			{
				_eventId = value;
			}
		}

		[JsonProperty("outcome_id")]
        public Guid OutcomeId
		{
			get
			{
				return _outcomeId;
			}
			set
			{
				_outcomeId = value;
			}
		}

		[JsonProperty("channel_id")]
        public string ChannelId
		{
			get
			{
				return _channelId;
			}
			set
			{
				_channelId = value;
			}
		}

		[JsonProperty("points")]
        public int Points
		{
			get
			{
				return _points;
			}
			set
			{
				_points = value;
			}
		}

		[JsonProperty("predicted_at")]
        public DateTime PredictedAt
		{
			get
			{
				return _predictedAt;
			}
			set
			{
				_predictedAt = value;
			}
		}

		[JsonProperty("updated_at")]
        public DateTime UpdatedAt
		{
			get
			{
				return _updatedAt;
			}
			set
			{
				_updatedAt = value;
			}
		}

		[JsonProperty("user_id")]
        public string UserId
		{
			get
			{
				return _userId;
			}
			set
			{
				_userId = value;
			}
		}

		[JsonProperty("user_display_name")]
        public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				_displayName = value;
			}
		}
	}
}
