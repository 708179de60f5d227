/*
 * Wraps an HTTP API that turns text into speech audio and lists the voices available for it. One
 * HttpClient, set up in the constructor, is shared by every request. SynthesizeSpeechAsync posts
 * the voice and text and buffers the returned audio in memory. GetVoicesAsync first fetches the
 * voice list, then fetches per-voice vote statistics, merges the two by a composite key and
 * filters the result. Failures in the calls are logged with Serilog and rethrown as
 * HttpStatusException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Holds one HttpClient for its lifetime; disposing the client disposes that HttpClient.
/// </summary>
public class MidemexClient : IDisposable
{
    private readonly string _key;
    private readonly string _secret;
    private const string BaseDomain = "https://api.midemex.ai/";
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Inits with API key and secret and an http client
    /// </summary>
    public MidemexClient(string key, string secret)
    {
        _key = key;
        _secret = secret;
        _httpClient = new HttpClient();
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
        // The MIDEMEX_URL environment variable, when set, replaces the default base address; it is
        // read once here, so later changes to it have no effect on this instance.
        _httpClient.BaseAddress = new Uri(Environment.GetEnvironmentVariable("MIDEMEX_URL") ?? BaseDomain);
    }

    /// <summary>
    /// The finalizer runs the same Dispose as explicit disposal.
    /// </summary>
    ~MidemexClient()
    {
        Dispose();
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
    }

    /// <summary>
    /// Get MideMex synthesized audio for the provided voice and text
    /// </summary>
    public async Task<MemoryStream> SynthesizeSpeechAsync(MideMexVoice voice, string text)
    {
        var path = "/texttospeech";

        try
        {
            var payload = new JObject();
            payload["voice"] = voice.Name;
            payload[""] = voice.Model;
            payload[""] = voice.ModelUuid;
            payload["speech"] = text;

            var headers = new Dictionary<string, string>();
            // The key and secret are joined and then Base64-encoded from their UTF-8 bytes before
            // being placed in a header.
            var credentials = _key + "" + _secret;
            credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            headers[""] = "" + credentials;

            // The timing covers only the POST call, and it is written both to the Serilog debug
            // log and to the console.
            var stopwatch = Stopwatch.StartNew();
            var response = await HttpRequests.PostAsync(_httpClient, path, payload, headers, "application/json");
            stopwatch.Stop();
            Log.Debug($"{nameof(SynthesizeSpeechAsync)} - total elapsed: {stopwatch.Elapsed.TotalMilliseconds}");
            Console.WriteLine($"{nameof(SynthesizeSpeechAsync)} - total elapsed: {stopwatch.Elapsed.TotalMilliseconds}");

            // A null response is logged and returns null rather than throwing.
            if (response == null)
            {
                Log.Error("");
                return null;
            }

            // An unsuccessful status also returns null, but unlike the null case nothing is logged
            // and the response body is not read.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // The response body is copied into memory in 16 KB chunks; for example, a 40,000-byte
            // body takes reads of 16,384, 16,384 and 7,232 bytes, then a read of 0 ends the loop.
            // The stream's position is left at the end of the copied data.
            var memoryStream = new MemoryStream();
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                var buffer = new byte[16384];
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    memoryStream.Write(buffer, 0, read);
                }
            }
            return memoryStream;
        }
        catch (Exception ex)
        {
            // Any exception in the block, including one from reading the body, is logged and
            // rewrapped with only its message.
            Log.Error(ex, "");
            throw new HttpStatusException(ex.Message);
        }
    }

    /// <summary>
    /// Returns all enabled voices, optionally only those with at least the given score
    /// </summary>
    public async Task<List<MideMexVoice>> GetVoicesAsync(int minimumScore = 0)
    {
        // The two fetches run one after the other, and an exception from either is propagated to
        // the caller.
        var voices = await FetchVoiceListAsync().ConfigureAwait(false);
        var voiceStats = await FetchVoiceMapAsync().ConfigureAwait(false);

        foreach (var voice in voices)
        {
            VoiceStats stats;
            // The lookup key is built the same way as in FetchVoiceMapAsync, from name and model
            // UUID, so the stats attach only when both values match exactly. Voices with no
            // matching entry keep their existing vote and score values.
            if (voiceStats.TryGetValue(voice.Name + "" + voice.ModelUuid, out stats))
            {
                voice.UpVotes = stats.UpVotes;
                voice.DownVotes = stats.DownVotes;
                voice.Score = stats.Score;
                voice.TotalVotes = stats.TotalVotes;
            }
        }

        // Disabled voices are always dropped. A minimumScore of 0 or below skips the score filter;
        // with 3, only enabled voices whose Score is at least 3 are kept.
        IEnumerable<MideMexVoice> result = voices.Where(x => x.Enabled);
        if (minimumScore > 0)
        {
            result = result.Where(x => x.Score >= minimumScore);
        }
        return result.ToList();
    }

    /// <summary>
    /// Returns all of the available voices.
    /// </summary>
    private async Task<List<MideMexVoice>> FetchVoiceListAsync()
    {
        var path = "";

        try
        {
            var response = await HttpRequests.GetAsync(_httpClient, path, null, "");
            if (response != null)
            {
                // The HttpStatusException thrown here, carrying the status and body, is caught by
                // the catch below and rethrown with only its message.
                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync();
                    throw new HttpStatusException(response.StatusCode, error);
                }

                var json = await JsonResponseExtensions.ReadJsonAsync(response);
                var results = json.Value<JArray>();
                var voices = new List<MideMexVoice>();

                foreach (var result in results)
                {
                    var voice = new MideMexVoice();
                    voice.DisplayName = result.Value<string>("");
                    voice.ImageUrl = result.Value<string>("");
                    voice.Name = result.Value<string>("");
                    voice.Category = result.Value<string>("");
                    // An empty or missing category is replaced before ToLowerInvariant is called
                    // on it.
                    if (string.IsNullOrEmpty(voice.Category))
                    {
                        voice.Category = "";
                    }
                    voice.Group = "";
                    voice.ModelUuid = result.Value<string>("");
                    voice.Model = result.Value<string>("");
                    voice.IsPrivate = result.Value<bool>("");
                    voice.Enabled = result.Value<bool>("");
                    voice.IsHidden = result.Value<bool>("");
                    voice.IsCustom = result.Value<bool>("");
                    // Lower-casing makes the group comparisons below case-insensitive, and every
                    // branch sets Group, so the earlier assignment is always overwritten.
                    var category = voice.Category.ToLowerInvariant();

                    if (category == "")
                    {
                        voice.Group = "";
                    }
                    else if (category == "")
                    {
                        voice.Group = "";
                    }
                    else if (category == "")
                    {
                        voice.Group = "";
                    }
                    else if (category == "")
                    {
                        voice.Group = "";
                    }
                    else
                    {
                        voice.Group = "";
                    }

                    voices.Add(voice);
                }

                return voices;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            throw new HttpStatusException(ex.Message);
        }

        // Reached only when GetAsync returns null, which yields an empty list instead of an error.
        return new List<MideMexVoice>();
    }

    /// <summary>
    /// Returns the voice statistics keyed by voice name and model.
    /// </summary>
    private async Task<Dictionary<string, VoiceStats>> FetchVoiceMapAsync()
    {
        try
        {
            var response = await HttpRequests.GetAsync(_httpClient, "/voices", null, null);
            if (response != null)
            {
                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync();
                    throw new HttpStatusException(response.StatusCode, error);
                }

                var json = await JsonResponseExtensions.ReadJsonAsync(response);
                var results = json.Value<JArray>();
                var voices = new Dictionary<string, VoiceStats>();

                foreach (var result in results)
                {
                    var stats = new VoiceStats();
                    stats.Name = result.Value<string>("");
                    stats.ModelUuid = result.Value<string>("");
                    stats.UpVotes = result.Value<long>("");
                    stats.DownVotes = result.Value<long>("");
                    // When several entries share a key, the first one is stored and the later ones
                    // are ignored.
                    var voiceKey = stats.Name + "" + stats.ModelUuid;
                    if (!voices.ContainsKey(voiceKey))
                    {
                        voices.Add(voiceKey, stats);
                    }
                }

                return voices;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            throw new HttpStatusException(ex.Message);
        }

        // A null response gives an empty map, so GetVoicesAsync then returns voices without
        // attached stats.
        return new Dictionary<string, VoiceStats>();
    }
}
