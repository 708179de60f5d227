/*
 * Wraps a cloud text-to-speech HTTP API through one shared HttpClient. Login posts the credentials
 * and stores the returned token as the client's default Authorization header, so any call made
 * before a successful Login goes out without it. GetVoices turns the JSON voice list into
 * WelderiaVoice objects, and Synthesize posts text and buffers the audio reply into a
 * MemoryStream. Failures are logged with Serilog and rethrown as ResponseFailureException or
 * HttpStatusException, except in Authenticate, which only logs them.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Serilog;

public class WelderiaCloudClient : IDisposable
{
    private const string BaseUrl = "https://www.welderia-cloud.com/api/";
    private readonly HttpClient _client;
    private string _token;
    /// <summary>
    /// Keys are voice names, not locale codes: GetVoices looks up each voice's "lang" value here,
    /// so "louise22k" becomes "fr", while any value not listed, such as "en-US", is kept as given.
    /// </summary>
    private readonly Dictionary<string, string> LanguageCodeToTwoLetterCode = new Dictionary<string, string>
    {
        {"alyssa22k", "en"},
        {"carol22k", "en"},
        {"ella22k", "en"},
        {"heather22k", "en"},
        {"hugh22k", "en"},
        {"joey22k", "en"},
        {"linda22k", "en"},
        {"rocko22k", "en"},
        {"samantha22k", "en"},
        {"sarah", "en"},
        {"sharon22k", "en"},
        {"tito22k", "en"},
        {"vicki", "en"},
        {"will", "en"},
        {"antoine", "fr"},
        {"caroline", "fr"},
        {"jacques", "fr"},
        {"louise22k", "fr"},
        {"bridger22k", "en"},
    };

    public WelderiaCloudClient()
    {
        _client = new HttpClient();
        // Setting WELDERIA_URL replaces the default base address. When a relative path like
        // "private_api/login" is resolved against it, standard Uri rules keep its last segment
        // only if the address ends with "/".
        _client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("WELDERIA_URL") ?? BaseUrl);
        _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // The Host header stays "welderia-cloud.com" even when WELDERIA_URL points elsewhere.
        _client.DefaultRequestHeaders.Host = "welderia-cloud.com";
    }

    ~WelderiaCloudClient()
    {
        Dispose();
    }

    public void Dispose()
    {
        _client?.Dispose();
    }

    /// <summary>
    /// Returns false only for a null response or a body without "token". A 401 (carrying the
    /// server's "error" text), any other failing status and any other exception are all caught
    /// below, logged and rethrown as ResponseFailureException with just the message.
    /// </summary>
    public async Task<bool> Login(string userName, string password)
    {
        var login = new JObject();
        login["login"] = userName;
        login["password"] = password;

        try
        {
            var result = await HttpRequests.PostAsync(_client, "private_api/login", login, null, "application/json; charset=utf-8");

            if (result == null)
            {
                return false;
            }

            if (!result.IsSuccessStatusCode)
            {
                if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var error = await result.ReadAsJObjectAsync();
                    throw new ResponseFailureException(error.Value<string>("error"));
                }
                else
                {
                    throw new HttpStatusException(result.StatusCode, await result.Content.ReadAsStringAsync());
                }
            }

            var json = await result.ReadAsJObjectAsync();

            if (!json.ContainsKey("token"))
            {
                return false;
            }

            _token = json.Value<string>("token").Trim();
            // Set on the shared client, so every later request sends "Authorization: Token
            // <token>". A second successful Login replaces it.
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", _token);

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Login failed");
            throw new ResponseFailureException(ex.Message);
        }
    }

    /// <summary>
    /// Completes normally on success, on a null response and on failure alike. The exceptions
    /// thrown below are caught and only logged, so callers cannot tell from the result whether the
    /// token was accepted.
    /// </summary>
    public async Task Authenticate()
    {
        try
        {
            var result = await HttpRequests.GetAsync(_client, "private_api/authenticate", null, "application/json");

            if (result == null || result.IsSuccessStatusCode)
            {
                return;
            }

            if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                var json = await result.ReadAsJObjectAsync();
                throw new RequestFailureException(json.Value<string>("error"));
            }

            throw new HttpStatusException(result.StatusCode, await result.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Authentication failed");
        }
    }

    /// <summary>
    /// A null response or a body without "voices" yields an empty list. A failing status or a
    /// parsing error is logged and rethrown as an HttpStatusException built from the message.
    /// </summary>
    public async Task<List<WelderiaVoice>> GetVoices()
    {
        try
        {
            var result = await HttpRequests.GetAsync(_client, "resources/voices", null, "application/json");

            if (result == null)
            {
                return new List<WelderiaVoice>();
            }

            if (!result.IsSuccessStatusCode)
            {
                throw new HttpStatusException(result.StatusCode, await result.Content.ReadAsStringAsync());
            }

            var json = await result.ReadAsJObjectAsync();

            if (!json.ContainsKey("voices"))
            {
                return new List<WelderiaVoice>();
            }

            var voices = new List<WelderiaVoice>();

            foreach (var v in json.Value<JArray>("voices"))
            {
                var voice = new WelderiaVoice();
                voice.Id = v.Value<string>("ident");
                voice.Name = Sanitize(voice.Id);
                voice.Language = SanitizeVoiceName(v.Value<string>("voice"));
                voice.Gender = v.Value<int>("gender");
                voice.Engine = v.Value<string>("sp_label");
                var locale = v.Value<string>("lang");
                // TryGetValue throws when "lang" is absent; that ends up as an HttpStatusException from
                // the catch below.
                if (LanguageCodeToTwoLetterCode.TryGetValue(locale, out var twoLetterCode))
                {
                    voice.Locale = twoLetterCode;
                }
                else
                {
                    voice.Locale = locale;
                }
                voices.Add(voice);
            }

            return voices;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get the voices");
            throw new HttpStatusException(ex.Message);
        }
    }

    /// <summary>
    /// rate and volume are sent as given. A failing status returns null rather than throwing, while
    /// exceptions are logged and rethrown as HttpStatusException.
    /// </summary>
    public async Task<MemoryStream> Synthesize(WelderiaVoice voice, string text, int rate, int volume)
    {
        var request = new JObject();
        // cl_vers, req_eq_num, cl_login, req_bitrate and req_asw.cust_param are the same on every
        // call; only the voice, volume, rate and text vary.
        request["cl_vers"] = "1-30";
        request["req_voice"] = voice.Id;
        request["req_eq_num"] = 22050;
        request["cl_login"] = "USERAPI";
        request["req_bitrate"] = 32768;
        request["req_vol"] = volume;
        request["req_rate"] = rate;
        request["req_asw.cust_param"] = "bridger";
        request["req_text"] = text;

        try
        {
            var result = await HttpRequests.PostAsync(_client, "private_api/infovox/createsoundplugin/extern_Neutral", request, null, "application/json; charset=utf-8");
            if (!result.IsSuccessStatusCode)
            {
                return null;
            }

            var ms = new MemoryStream();
            using (var stream = await result.Content.ReadAsStreamAsync())
            {
                byte[] buffer = new byte[16384];
                int read = 0;
                // Copies the body in chunks of at most 16384 bytes until ReadAsync returns 0. A
                // 40,000-byte body, for example, could arrive as 16384, 16384 and 7232.
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
            }
            // The writes leave Position at the end, so the caller must seek to 0 or use ToArray
            // before reading the audio. The caller also owns and disposes the stream.
            return ms;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to synthesize the text");
            throw new HttpStatusException(ex.Message);
        }
    }

    /// <summary>
    /// Strips CR and LF and turns each tab into a space, e.g. "a\tb\r\n" becomes "a b".
    /// </summary>
    private string Sanitize(string input)
    {
        return input.Replace("\r", "").Replace("\n", "").Replace("\t", " ");
    }

    /// <summary>
    /// Seven known names get a capitalized " 22k" form; any other value, including null, is
    /// returned unchanged, so "sarah" stays "sarah".
    /// </summary>
    private string SanitizeVoiceName(string id)
    {
        if (id == "antoine")
            return "Antoine 22k";
        else if (id == "bridger22k")
            return "Bridger 22k";
        else if (id == "caroline")
            return "Caroline 22k";
        else if (id == "vicki")
            return "Vicki 22k";
        else if (id == "will")
            return "Will 22k";
        else if (id == "jacques")
            return "Jacques 22k";
        else if (id == "louise22k")
            return "Louise 22k";
        return id;
    }
}
