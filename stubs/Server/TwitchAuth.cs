// Stands in for Twitch sign-in (OAuth at id.twitch.tv/oauth2, client TwitchOAuthClient), at TWITCH_AUTH_URL = http://127.0.0.1:{port}/oauth2/.
// Grants at once; POST /control/twitch-auth {"expires_in": 300} sets the lifetime of tokens issued afterwards.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

public static class TwitchAuth
{
    private record Grant(string[] Scopes, DateTime Expires);

    private static readonly ConcurrentDictionary<string, string[]> Codes = new();
    private static readonly ConcurrentDictionary<string, string[]> RefreshTokens = Saved.Load<ConcurrentDictionary<string, string[]>>("twitch-refresh-tokens");
    private static readonly ConcurrentDictionary<string, Grant> AccessTokens = Saved.Load<ConcurrentDictionary<string, Grant>>("twitch-access-tokens");
    private static int lifetime = 14400;

    /// <summary>Whether the token was issued here and has not expired.</summary>
    public static bool Valid(string token) => token != null && AccessTokens.TryGetValue(token, out var grant) && grant.Expires > DateTime.UtcNow;

    public static void Map(WebApplication app)
    {
        // The browser step: no login page, the redirect back to the program carries a code at once.
        app.MapGet("/oauth2/authorize", (HttpRequest request) =>
        {
            var code = Guid.NewGuid().ToString("N");
            var scope = request.Query["scope"].ToString();
            Codes[code] = scope.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return Results.Redirect(request.Query["redirect_uri"] + "?code=" + code + "&scope=" + Uri.EscapeDataString(scope)
                + "&state=" + Uri.EscapeDataString(request.Query["state"].ToString()));
        });
        app.MapPost("/oauth2/token", (HttpRequest request) =>
        {
            var form = request.Form;
            string[] scopes;
            if (form["grant_type"] == "authorization_code" ? !Codes.TryRemove(form["code"].ToString(), out scopes)
                : !RefreshTokens.TryRemove(form["refresh_token"].ToString(), out scopes))
                return Results.Json(new JsonObject { ["status"] = 400, ["message"] = form["grant_type"] == "authorization_code" ? "Invalid authorization code" : "Invalid refresh token" }, statusCode: 400);
            while (Control.Reader("twitch-auth").TryRead(out var posted))
                lifetime = (int?)JsonNode.Parse(posted)?["expires_in"] ?? lifetime;
            string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            AccessTokens[access] = new Grant(scopes, DateTime.UtcNow.AddSeconds(lifetime));
            RefreshTokens[refresh] = scopes;
            Saved.Store("twitch-access-tokens", AccessTokens);
            Saved.Store("twitch-refresh-tokens", RefreshTokens);
            return Results.Json(new JsonObject
            {
                ["access_token"] = access, ["refresh_token"] = refresh, ["expires_in"] = lifetime,
                ["scope"] = new JsonArray(scopes.Select(s => (JsonNode)s).ToArray()), ["token_type"] = "bearer",
            });
        });
        app.MapGet("/oauth2/validate", (HttpRequest request) =>
        {
            var token = request.Headers.Authorization.ToString().Replace("OAuth ", "");
            if (!Valid(token))
                return Results.Json(new JsonObject { ["status"] = 401, ["message"] = "invalid access token" }, statusCode: 401);
            var grant = AccessTokens[token];
            var account = TwitchApi.Account();
            return Results.Json(new JsonObject
            {
                ["login"] = (string)account?["login"], ["user_id"] = (string)account?["id"],
                ["scopes"] = new JsonArray(grant.Scopes.Select(s => (JsonNode)s).ToArray()),
                ["expires_in"] = (int)(grant.Expires - DateTime.UtcNow).TotalSeconds,
            });
        });
    }
}
