using System.Collections.Generic;

/// <summary>
/// A Twitch session: the OAuth tokens, the seconds the access token has left and the scopes granted.
/// TokenStore keeps it as AuthToken.
/// </summary>
public class TwitchSession
{
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public long ExpiresIn { get; set; }
    public List<string> Scopes { get; set; } = new List<string>();

    /// <summary>The application's client id and secret, kept with the tokens granted to it.</summary>
    private string clientId;
    private string clientSecret;

    public void SetClientId(string clientId) => this.clientId = clientId;

    public void SetClientSecret(string clientSecret) => this.clientSecret = clientSecret;
}
