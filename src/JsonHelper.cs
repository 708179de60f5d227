using Newtonsoft.Json.Linq;

public static class JsonHelper
{
    public static bool IsNullOrEmpty(JToken token)
        => token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined || (token.Type == JTokenType.String && token.ToString() == "");
}
