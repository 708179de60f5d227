/*
 * Parses an HTTP response body as JSON into a JToken, streaming the content through a
 * JsonTextReader instead of first reading it into a string.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public static class JsonResponseExtensions
{
    private static readonly JsonSerializer _jsonSerializer = CreateSerializer();

    internal static JsonSerializer CreateSerializer()
    {
        return new JsonSerializer();
    }

    #region Http response extensions

    public static async Task<JToken> ReadJsonAsync(this HttpResponseMessage response)
    {
        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var reader = new System.IO.StreamReader(stream))
        using (var jsonTextReader = new JsonTextReader(reader))
        {
            // Reads one complete JSON value of any kind, whether object, array or primitive; the
            // using blocks dispose the reader and stream afterwards.
            return await JToken.ReadFromAsync(jsonTextReader).ConfigureAwait(false);
        }
    }

    #endregion
}
