/*
 * Adds an extension method that parses an HTTP response body into a JObject by streaming it
 * through a JSON reader.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

public static class Extensions
{
    private static readonly JsonSerializer _serializer = new JsonSerializer();

    public static async Task<JObject> ReadAsJObjectAsync(this HttpResponseMessage msg)
    {
        using (var stream = await msg.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var sr = new StreamReader(stream))
        using (var reader = new JsonTextReader(sr))
        {
            // The cast throws InvalidCastException when the body's top-level token is not an
            // object, such as an array.
            return (JObject)await JToken.ReadFromAsync(reader).ConfigureAwait(false);
        }
    }
}
