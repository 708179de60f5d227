using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// What the sign-in needs to know of the application: its client id and secret,
/// the OAuth address (BaseAddress) and the address the browser is sent back to (RedirectUri).
/// </summary>
public class OAuthOptions
{
    public string ApplicationName { get; set; }
    public string ApplicationVersion { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string BaseAddress { get; set; }
    public string Scope { get; set; }
    public string RedirectUri { get; set; }
    public string ResponseType { get; set; }
    public string UserAgent { get; set; }
}

/// <summary>
/// Twitch sign-in (OAuth authorization code flow): the browser step, with a local listener on the
/// redirect address, the code exchanged for tokens, and tokens checked and refreshed. The OAuth
/// address is TWITCH_AUTH_URL when set, the redirect address TWITCH_REDIRECT_URL.
/// </summary>
public class TwitchOAuthClient
{
    private static readonly HttpClient http = new HttpClient();
    private readonly OAuthOptions options;

    public TwitchOAuthClient(OAuthOptions options)
    {
        this.options = options;
    }

    private string Address(string route) => (Environment.GetEnvironmentVariable("TWITCH_AUTH_URL") ?? options.BaseAddress) + route;

    /// <summary>
    /// Opens the authorize page in the browser and waits for its redirect, then exchanges the code
    /// for a session. Throws TimeoutException when no redirect comes in time (five minutes when
    /// timeout is null) and SignInRefusedException when the sign-in is refused.
    /// </summary>
    public async Task<TwitchSession> FetchSessionAsync(List<string> scopes, bool forceVerify, TimeSpan? timeout)
    {
        string redirect = Environment.GetEnvironmentVariable("TWITCH_REDIRECT_URL") ?? options.RedirectUri;
        string state = Guid.NewGuid().ToString("N");
        var listener = new HttpListener();
        listener.Prefixes.Add(redirect);
        listener.Start();
        try
        {
            OpenBrowser(Address("authorize?") + new Dictionary<string, string>
            {
                ["client_id"] = options.ClientId,
                ["redirect_uri"] = redirect,
                ["response_type"] = options.ResponseType,
                ["scope"] = string.Join(" ", scopes),
                ["state"] = state,
                ["force_verify"] = forceVerify ? "true" : "false"
            }.ToQueryString());
            var pending = listener.GetContextAsync();
            if (await Task.WhenAny(pending, Task.Delay(timeout ?? TimeSpan.FromMinutes(5d))).ConfigureAwait(false) != pending)
                throw new TimeoutException("The sign-in page did not answer in time.");
            var context = pending.Result;
            string code = context.Request.QueryString["code"];
            string error = context.Request.QueryString["error_description"];
            byte[] page = Encoding.UTF8.GetBytes(code != null ? "Signed in: you may close this window." : "Sign-in refused: " + error);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();
            if (code == null || context.Request.QueryString["state"] != state)
                throw new SignInRefusedException(error ?? "The sign-in was not granted.");
            return await RequestTokenAsync(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = redirect }).ConfigureAwait(false);
        }
        finally
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Whether the session holds a token granted every scope asked for; error says what is missing.
    /// </summary>
    public bool ValidateSession(TwitchSession session, ref string error, List<string> scopes)
    {
        var missing = scopes.Except(session.Scopes).ToList();
        error = string.IsNullOrEmpty(session.AccessToken) ? "No access token was granted."
            : missing.Count > 0 ? "Access was not granted for: " + string.Join(" ", missing) : null;
        return error == null;
    }

    /// <summary>
    /// Asks Twitch whether the session's token still holds, and sets the seconds it has left and its
    /// scopes. False when the token is refused.
    /// </summary>
    public async Task<bool> CheckSessionAsync(TwitchSession session)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Address("validate"));
        request.Headers.Authorization = new AuthenticationHeaderValue("OAuth", session.AccessToken);
        using (var response = await http.SendAsync(request).ConfigureAwait(false))
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                return false;
            var json = await response.ReadJsonAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new SignInRefusedException((string)json["message"]);
            session.ExpiresIn = (long)json["expires_in"];
            session.Scopes = json["scopes"].ToObject<List<string>>();
            return true;
        }
    }

    /// <summary>
    /// A new session from the refresh token; throws SignInRefusedException when Twitch refuses it.
    /// </summary>
    public Task<TwitchSession> RefreshSessionAsync(TwitchSession session)
    {
        return RequestTokenAsync(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = session.RefreshToken });
    }

    private async Task<TwitchSession> RequestTokenAsync(Dictionary<string, string> form)
    {
        form["client_id"] = options.ClientId;
        form["client_secret"] = options.ClientSecret;
        using (var response = await http.PostAsync(Address("token"), new FormUrlEncodedContent(form)).ConfigureAwait(false))
        {
            var json = await response.ReadJsonAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new SignInRefusedException((string)json["message"]);
            return new TwitchSession
            {
                AccessToken = (string)json["access_token"],
                RefreshToken = (string)json["refresh_token"],
                ExpiresIn = (long)json["expires_in"],
                Scopes = json["scope"]?.ToObject<List<string>>() ?? new List<string>()
            };
        }
    }

    private static void OpenBrowser(string url)
    {
        try
        {
            Process.Start(url);
        }
        catch (Win32Exception)
        {
            // Mono on Linux opens no address by itself: the desktop's opener does, where there is one.
            try
            {
                Process.Start("xdg-open", "\"" + url + "\"");
            }
            catch (Win32Exception)
            {
                Serilog.Log.Warning("Open this address in a browser to sign in to Twitch: " + url);
            }
        }
    }
}

/// <summary>
/// Thrown when Twitch refuses a sign-in or a token.
/// </summary>
public class SignInRefusedException : Exception
{
    public SignInRefusedException(string message) : base(message)
    {
    }
}
