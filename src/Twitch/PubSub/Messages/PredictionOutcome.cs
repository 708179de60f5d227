/*
 * Maps one outcome of a prediction from JSON: its Guid Id, which PredictionEvent.WinningOutcome
 * compares against WinningOutcomeId, plus its color and title, point and user totals, and a list
 * of top predictors. Each property is a plain get/set wrapper bound to a snake_case key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Twitch.PubSub.Messages
{
    public class PredictionOutcome
    {
        private Guid _id;

        private string _color;

        private string _title;

        private int _totalPoints;

        private int _totalUsers;

        /// <summary>
        /// Each PredictorEntry carries an OutcomeId that can be matched against this outcome's Id.
        /// </summary>
        private List<PredictorEntry> _topPredictors;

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

		[JsonProperty("color")]
        public string Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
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

		[JsonProperty("total_points")]
        public int TotalPoints
		{
			get
			{
				return _totalPoints;
			}
			set
			{
				_totalPoints = value;
			}
		}

		[JsonProperty("total_users")]
        public int TotalUsers
		{
			get
			{
				return _totalUsers;
			}
			set
			{
				_totalUsers = value;
			}
		}

		[JsonProperty("top_predictors")]
        public List<PredictorEntry> TopPredictors
		{
			get
			{
				return _topPredictors;
			}
			set
			{
				_topPredictors = value;
			}
		}
	}
}
