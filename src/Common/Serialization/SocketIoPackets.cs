using Newtonsoft.Json.Linq;

namespace Common.Serialization
{
    /// <summary>
    /// Engine.IO packet types: the first digit of every frame.
    /// </summary>
    public enum EnginePacketType
    {
        Open = 0,
        Ping = 2,
        Message = 4
    }

    /// <summary>
    /// Socket.IO packet types: the digit after the Engine.IO message type ("40", "41", "42").
    /// </summary>
    public enum PacketType
    {
        Connected = 0,
        Disconnected = 1,
        Event = 2
    }
}

namespace Common.Serialization.Json
{
    public static class JTokenExtensions
    {
        /// <summary>
        /// True for a missing or null token, an empty string, and an array or object with nothing in it.
        /// </summary>
        public static bool IsNullOrEmpty(JToken token)
        {
            return token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined
                || ((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues)
                || (token.Type == JTokenType.String && token.ToString().Length == 0);
        }
    }
}
