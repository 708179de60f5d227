/*
 * Maps a prediction event object from JSON onto properties by snake_case key, including who
 * created, locked and ended it, its title and status, and its list of outcomes. The end, lock and
 * winning-outcome times and ids are nullable, so they stay null when the JSON omits them or sends
 * null. WinningOutcome is not read from JSON: it is marked JsonIgnore and is worked out on each
 * read by finding the outcome whose Id equals WinningOutcomeId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Twitch.PubSub.Messages
{
    public class PredictionEvent
    {
        private Guid _id;

        private string _channelId;

        private DateTime _createdAt;

        private PredictionUser _createdBy;

        private DateTime? _endedAt;

        private PredictionUser _endedBy;

        private DateTime? _lockedAt;

        private PredictionUser _lockedBy;

        private List<PredictionOutcome> _outcomes;

        /// <summary>
        /// Filled from prediction_window_seconds; if the key is missing, Newtonsoft.Json leaves it
        /// at 0.
        /// </summary>
        private int _predictionWindowSeconds;

        /// <summary>
        /// Raw status text; PredictionMessage.Status turns it into a PredictionStatus value.
        /// </summary>
        private string _status;

        private string _title;

        private Guid? _winningOutcomeId;

        [JsonProperty("id")]
        public Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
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

		[JsonProperty("created_at")]
        public DateTime CreatedAt
		{
			get
			{
				return _createdAt;
			}
			set
			{
				_createdAt = value;
			}
		}

		[JsonProperty("created_by")]
        public PredictionUser CreatedBy
		{
			get
			{
				return _createdBy;
			}
			set
			{
				_createdBy = value;
			}
		}

		[JsonProperty("ended_at")]
        public DateTime? EndedAt
		{
			get
			{
				return _endedAt;
			}
			set
			{
				_endedAt = value;
			}
		}

		[JsonProperty("ended_by")]
        public PredictionUser EndedBy
		{
			get
			{
				return _endedBy;
			}
			set
			{
				_endedBy = value;
			}
		}

		[JsonProperty("locked_at")]
        public DateTime? LockedAt
		{
			get
			{
				return _lockedAt;
			}
			set
			{
				_lockedAt = value;
			}
		}

		[JsonProperty("locked_by")]
        public PredictionUser LockedBy
		{
			get
			{
				return _lockedBy;
			}
			set
			{
				_lockedBy = value;
			}
		}

		[JsonProperty("outcomes")]
        public List<PredictionOutcome> Outcomes
		{
			get
			{
				return _outcomes;
			}
			set
			{
				_outcomes = value;
			}
		}

		[JsonProperty("prediction_window_seconds")]
        public int PredictionWindowSeconds
		{
			get
			{
				return _predictionWindowSeconds;
			}
			set
			{
				_predictionWindowSeconds = value;
			}
		}

		[JsonProperty("status")]
        public string Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}

		[JsonProperty("title")]
        public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}

		[JsonProperty("winning_outcome_id")]
        public Guid? WinningOutcomeId
		{
			get
			{
				return _winningOutcomeId;
			}
			set
			{
				_winningOutcomeId = value;
			}
		}

		/// <summary>
		/// Returns null when Outcomes is null or no outcome matches; if several outcomes share the
		/// winning id, FirstOrDefault returns the first in list order.
		/// </summary>
		[JsonIgnore]
        public PredictionOutcome WinningOutcome
        {
            get
            {
                List<PredictionOutcome> list = Outcomes;
                if (list == null)
                {
                    return null;
                }
                return list.FirstOrDefault(IsWinningOutcome);
            }
        }

        /// <summary>
        /// Match test used by WinningOutcome: with no WinningOutcomeId every outcome fails, so an
        /// unresolved event has no winning outcome.
        /// </summary>
        private bool IsWinningOutcome(PredictionOutcome outcome)
        {
            Guid? winningId = WinningOutcomeId;
            if (winningId.HasValue)
            {
                // GetValueOrDefault only unwraps the id here, since HasValue was checked just
                // above.
                return outcome.Id == winningId.GetValueOrDefault();
            }
            return false;
        }
    }
}
