/*
 * Represents one prediction message from PubSub: a raw "type" string and a "data" payload that
 * wraps the PredictionEvent. EventAction and Status turn raw strings into RecordChange and
 * PredictionStatus values by comparing them against constant strings fetched from Module. When
 * nothing matches, they return Unknown. Both are marked JsonIgnore, so they are worked out on read
 * and never serialized.
 */
using Newtonsoft.Json;

namespace Twitch.PubSub.Messages
{
    public class PredictionMessage : MessageBase
    {
        [JsonIgnore]
        public RecordChange EventAction
        {
            get
            {
                string text = MessageType;
                // One constant maps to Created and a second to Updated; any other type text gives
                // Unknown.
                if (!IsEqual(text, Module.o<string>(419213465)))
                {
                    if (IsEqual(text, Module.p<string>(982677806)))
                    {
                        return RecordChange.Updated;
                    }
                    return RecordChange.Unknown;
                }
                return RecordChange.Created;
            }
        }

        [JsonIgnore]
        public PredictionStatus Status
        {
            get
            {
                // The null-conditional chain lets a message with no data or event reach the
                // comparisons instead of throwing.
                string text = Data?.Event?.Status;
                if (!IsEqual(text, Module.p<string>(-2044628659)))
                {
                    if (IsEqual(text, Module.o<string>(-645852294)))
                    {
                        return PredictionStatus.Canceled;
                    }
                    if (IsEqual(text, Module.p<string>(1039416051)))
                    {
                        return PredictionStatus.CancelPending;
                    }
                    if (IsEqual(text, Module.p<string>(490693003)))
                    {
                        return PredictionStatus.Locked;
                    }
                    if (IsEqual(text, Module.s<string>(-791604226)))
                    {
                        return PredictionStatus.Resolved;
                    }
                    if (IsEqual(text, Module.r<string>(1825256789)))
                    {
                        return PredictionStatus.ResolvePending;
                    }
                    return PredictionStatus.Unknown;
                }
                return PredictionStatus.Active;
            }
        }

        private string _type;

        [JsonProperty("type")]
        public string MessageType
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		[JsonIgnore]
		public PredictionEvent Prediction => Data.Event;

        private MessageData _data;

        [JsonProperty("data")]
        public MessageData Data
		{
			get
			{
				return _data;
			}
			set
			{
				_data = value;
			}
		}

        /// <summary>
        /// Uses string ==, which is an ordinal, case-sensitive comparison; two nulls count as
        /// equal.
        /// </summary>
        internal static bool IsEqual(string left, string right)
        {
            return left == right;
        }
	}
}
