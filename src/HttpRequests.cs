using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Sends the voice clients' requests. Headers and media types are added without validation, as
/// given; a header whose name HTTP does not allow is left out.
/// </summary>
public static class HttpRequests
{
    public static Task<HttpResponseMessage> GetAsync(HttpClient client, string url, Dictionary<string, string> headers, string accept)
    {
        return SendAsync(client, new HttpRequestMessage(HttpMethod.Get, url), headers, accept);
    }

    public static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, JObject body, Dictionary<string, string> headers, string contentType)
    {
        return SendAsync(client, Post(url, body.ToString(Formatting.None), contentType), headers, null);
    }

    public static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, string body, string contentType, string accept)
    {
        return SendAsync(client, Post(url, body, contentType), null, accept);
    }

    private static HttpRequestMessage Post(string url, string body, string contentType)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body) };
        request.Content.Headers.Remove("Content-Type");
        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
        return request;
    }

    private static Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request, Dictionary<string, string> headers, string accept)
    {
        foreach (var header in headers ?? new Dictionary<string, string>())
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        if (!string.IsNullOrEmpty(accept))
            request.Headers.TryAddWithoutValidation("Accept", accept);
        return client.SendAsync(request);
    }
}
