/*
 * Holds the "data" object of a prediction message: a "timeStamp" value and the "event" object,
 * which Newtonsoft.Json reads into a PredictionEvent.
 */
using System;
using Newtonsoft.Json;

namespace Twitch.PubSub.Messages
{
    public class MessageData
    {
        private DateTime _timestamp;

        private PredictionEvent _event;

        [JsonProperty("timeStamp")]
        public DateTime Timestamp
		{
			get
			{
				return _timestamp;
			}
			set
			{
				_timestamp = value;
			}
		}

		[JsonProperty("event")]
        public PredictionEvent Event
		{
			get
			{
				return _event;
			}
			set
			{
				_event = value;
			}
		}
	}
}
