/*
 * Parses an HTTP response body into a Json.NET token tree by reading the content stream through a
 * StreamReader and a JsonTextReader.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JsonResponseExtensions {
  private static readonly JsonSerializer Serializer = new JsonSerializer();

  public static async Task<JToken> ReadAsJTokenAsync(this HttpResponseMessage response)
  {
    // The nested using blocks dispose the JSON reader, text reader and content stream after
    // parsing, and ConfigureAwait(false) keeps continuations off the caller's synchronization
    // context.
    using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
    using (var streamReader = new StreamReader(contentStream))
    using (var jsonReader = new JsonTextReader(streamReader))
    {
      return await

        JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
    }
  }
}
