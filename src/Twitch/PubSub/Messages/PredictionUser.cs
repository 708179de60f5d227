/*
 * Maps the user object used in a prediction's created_by, locked_by and ended_by fields: a type
 * string, a user id and a display name, each bound to its JSON key.
 */
using Newtonsoft.Json;

namespace Twitch.PubSub.Messages
{
    public class PredictionUser
    {
        private string _type;

        private string _userId;

        private string _displayName;

        [JsonProperty("type")]
        public string Type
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
