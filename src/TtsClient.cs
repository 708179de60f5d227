/*
 * Sends text-to-speech requests to a remote service and returns the audio as an in-memory stream,
 * and fetches the list of voice names. SynthesizeAsync posts a JSON body holding both keys and the
 * text, checks the HTTP status and then a statusCode field in the reply, downloads the returned
 * url with a GET and copies the audio into a MemoryStream. GetVoicesAsync posts the keys and reads
 * result.voices as an array of strings. Both methods use an environment variable as the address
 * when it is set and a constant otherwise, and rethrow any exception as HttpStatusException.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Serilog;

public class TtsClient
{
    /// <summary>
    /// Both keys go into every request body, under firebaseKey and privateToken.
    /// </summary>
    private readonly string _firebaseKey;
    private readonly string _privateKey;
    private const string AppDomain = "https://wutface.tts.monster/";
    private const string Endpoint = "https://us-central1-tts-monster.cloudfunctions.net/generateTTS";
    /// <summary>
    /// One client serves the generation POST, the audio download and the voice listing, and the
    /// two-minute timeout applies to each request.
    /// </summary>
    private readonly HttpClient _httpClient;

    public TtsClient(string firebaseKey, string privateKey)
    {
        _firebaseKey = firebaseKey;
        _privateKey = privateKey;

        _httpClient = new HttpClient();
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
    }

    /// <summary>
    /// Disposes the client at collection time if the caller never called ReleaseResources.
    /// </summary>
    ~TtsClient()
    {
        ReleaseResources();
    }

    public void ReleaseResources()
    {
        _httpClient?.Dispose();
    }

    public async Task<MemoryStream> SynthesizeAsync(TtsMonsterVoice voice, string text)
    {
        try
        {
            var data = new JObject();
            data["firebaseKey"] = _firebaseKey;
            data["privateToken"] = _privateKey;
            data["enabled"] = true;
            // The voice is picked by prefixing its name to the text, so voice "Alpha" with text
            // "hi" is sent as "Alpha: hi"; the language is always en-US.
            data["text"] = voice.Name + ": " + text;
            var voiceData = new JObject();
            voiceData["languageCode"] = "en-US";
            data["voice"] = voiceData;
            var body = new JObject();
            body["data"] = data;

            // The stopwatch times only the generation POST, not the audio download that follows.
            var sw = Stopwatch.StartNew();
            HttpResponseMessage response = await HttpRequests.PostAsync(_httpClient, Environment.GetEnvironmentVariable("TTSMONSTER_GENERATE_URL") ?? Endpoint, body, null, "application/json");

            sw.Stop();
            Log.Debug(string.Format("Downloaded file in {0}ms", sw.Elapsed.TotalMilliseconds));
            Console.Out.WriteLine(string.Format("Downloaded file in {0}ms", sw.Elapsed.TotalMilliseconds));

            if (response == null)
            {
                Log.Error("Request Failed");
                return null;
            }

            // A non-success status returns null without logging, unlike the null response above.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var json = (JObject) await JsonResponseExtensions.ReadJsonAsync(response);
            // HTTP success is not enough: the JSON carries its own statusCode, and anything but
            // 200 gives null.
            var statusCode = json.Value<int>("statusCode");
            if (statusCode != 200)
            {
                Log.Error(string.Format("TTS Monster returned code {0}", statusCode));
                return null;
            }

            if (!json.TryGetValue("result", out var result))
            {
                return null;
            }

            // The result's url points at the finished audio, fetched by a second request that
            // accepts audio/mpeg.
            var mp3Link = result.Value<string>("url");
            var audioResponse = await HttpRequests.GetAsync(_httpClient, mp3Link, null, "audio/mpeg");
            if (!audioResponse.IsSuccessStatusCode)
            {
                return null;
            }

            // The copy runs in 16 KB chunks until ReadAsync returns 0, leaving the position at the
            // end, so callers must seek to 0 before reading.
            var memoryStream = new MemoryStream();
            using (var mp3 = await audioResponse.Content.ReadAsStreamAsync())
            {
                var buffer = new byte[16384];
                while (true)
                {
                    var read = await mp3.ReadAsync(buffer, 0, buffer.Length);
                    if (read <= 0)
                        break;
                    memoryStream.Write(buffer, 0, read);
                }
            }

            return memoryStream;
        }
        catch (Exception e)
        {
            // The original exception reaches only the log; callers get its message alone.
            Log.Error(e,"wtf");
            throw new HttpStatusException(e.Message);
        }
    }

    public async Task<List<TtsMonsterVoice>> GetVoicesAsync()
    {
        var body = new JObject();
        body["firebaseKey"] = _firebaseKey;
        body["privateToken"] = _privateKey;

        try
        {
            HttpResponseMessage response = await HttpRequests.PostAsync(_httpClient, Environment.GetEnvironmentVariable("TTSMONSTER_URL") ?? AppDomain, body, null, "application/json").ConfigureAwait(false);

            if (response == null)
            {
                // A null response gives an empty list instead of an exception.
                return new List<TtsMonsterVoice>();
            }

            if (!response.IsSuccessStatusCode)
            {
                // This exception is caught below and rewrapped with only its message, so the
                // status code is dropped.
                throw new HttpStatusException(response.StatusCode, await response.Content.ReadAsStringAsync());
            }

            var jsonObject = (JObject) await JsonResponseExtensions.ReadJsonAsync(response);
            JToken result;
            if (!jsonObject.TryGetValue("result", out result))
                return new List<TtsMonsterVoice>();

            JToken voices;
            // A missing result or voices property gives an empty list.
            if (!((JObject)result).TryGetValue("voices", out voices))
                return new List<TtsMonsterVoice>();

            JArray voicesArray = (JArray)voices;

            var voiceList = new List<TtsMonsterVoice>();
            using (var enumerator = voicesArray.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var cur = enumerator.Current;
                    var voice = new TtsMonsterVoice();
                    // Each array element is read as a plain string and becomes the voice Name; no
                    // other property is set.
                    voice.Name = cur.Value<string>();
                    voiceList.Add(voice);
                }
            }

            return voiceList;
        }
        catch (Exception e)
        {
            Log.Error(e,"SHIT");
            throw new HttpStatusException(e.Message);
        }
    }
}
