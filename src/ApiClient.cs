using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// The Twitch API (Helix) calls the program makes, with the application's client id and the
/// signed-in account's token. The address is TWITCH_API_URL when set. A refused call throws
/// HttpStatusException with the status Twitch answered.
/// </summary>
public class ApiClient
{
    private static readonly HttpClient http = new HttpClient();
    private readonly string clientId;
    private string accessToken;

    public ApiClient(string clientId)
    {
        this.clientId = clientId;
    }

    public void SetAccessToken(string token)
    {
        accessToken = token;
    }

    /// <summary>The signed-in account.</summary>
    public async Task<TwitchAccount> GetAccountAsync()
    {
        return (await GetAsync("users", "").ConfigureAwait(false)).Select(u => new TwitchAccount(u)).FirstOrDefault();
    }

    /// <summary>Users by login, at most 100 at a time.</summary>
    public async Task<List<TwitchUser>> FindUsersAsync(IEnumerable<string> logins)
    {
        return (await GetAsync("users", string.Join("&", logins.Select(login => "login=" + WebUtility.UrlEncode(login)))).ConfigureAwait(false)).Select(u => new TwitchUser(u)).ToList();
    }

    /// <summary>Who is in the broadcaster's chat.</summary>
    public async Task<List<TwitchUser>> GetChattersAsync(TwitchUser broadcaster)
    {
        return (await GetAsync("chat/chatters", "broadcaster_id=" + broadcaster.UserId + "&moderator_id=" + broadcaster.UserId + "&first=1000").ConfigureAwait(false)).Select(u => new TwitchUser(u)).ToList();
    }

    public async Task<IEnumerable<TwitchUser>> GetModeratorsAsync(string login)
    {
        return (await GetAsync("moderation/moderators", "broadcaster_id=" + await IdOfAsync(login).ConfigureAwait(false) + "&first=100").ConfigureAwait(false)).Select(u => new TwitchUser(u));
    }

    public async Task<IEnumerable<TwitchUser>> GetVipsAsync(string login)
    {
        return (await GetAsync("channels/vips", "broadcaster_id=" + await IdOfAsync(login).ConfigureAwait(false) + "&first=100").ConfigureAwait(false)).Select(u => new TwitchUser(u));
    }

    /// <summary>Banned and timed-out users by user id.</summary>
    public async Task<Dictionary<string, BanEntry>> GetBannedAsync(string login)
    {
        return (await GetAsync("moderation/banned", "broadcaster_id=" + await IdOfAsync(login).ConfigureAwait(false) + "&first=100").ConfigureAwait(false)).ToDictionary(u => (string)u["user_id"],
            // A timeout ends at expires_at; a ban's is empty and never ends.
            u => new BanEntry { Timestamp = u["expires_at"].Type == JTokenType.Date ? ((DateTime)u["expires_at"]).ToLocalTime() : DateTime.MaxValue });
    }

    /// <summary>The channel's custom rewards; with rewardId only that one.</summary>
    public async Task<List<CustomReward>> GetRewardsAsync(string login, bool onlyManageable, string rewardId = null)
    {
        string query = "broadcaster_id=" + await IdOfAsync(login).ConfigureAwait(false) + "&only_manageable_rewards=" + (onlyManageable ? "true" : "false")
            + (rewardId == null ? "" : "&id=" + WebUtility.UrlEncode(rewardId));
        return (await GetAsync("channel_points/custom_rewards", query).ConfigureAwait(false)).Select(r => new CustomReward(r)).ToList();
    }

    private async Task<string> IdOfAsync(string login)
    {
        return (await FindUsersAsync(new[] { login }).ConfigureAwait(false)).FirstOrDefault()?.UserId;
    }

    /// <summary>Subscribes to a channel event (its type, version, condition and transport).</summary>
    public Task SubscribeAsync(JObject subscription)
    {
        return SendAsync(new HttpRequestMessage(HttpMethod.Post, Address("eventsub/subscriptions")) { Content = new StringContent(subscription.ToString(), Encoding.UTF8, "application/json") });
    }

    private static string Address(string route) => (Environment.GetEnvironmentVariable("TWITCH_API_URL") ?? "https://api.twitch.tv/helix/") + route;

    /// <summary>
    /// The data of every page of a GET, following the pagination cursor.
    /// </summary>
    private async Task<List<JToken>> GetAsync(string route, string query)
    {
        var data = new List<JToken>();
        string cursor = null;
        do
        {
            var json = await SendAsync(new HttpRequestMessage(HttpMethod.Get, Address(route) + "?" + query + (cursor == null ? "" : "&after=" + WebUtility.UrlEncode(cursor)))).ConfigureAwait(false);
            data.AddRange(json["data"]);
            cursor = (string)json["pagination"]?["cursor"];
        }
        while (cursor != null);
        return data;
    }

    private async Task<JToken> SendAsync(HttpRequestMessage request)
    {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        request.Headers.Add("Client-Id", clientId);
        using (var response = await http.SendAsync(request).ConfigureAwait(false))
        {
            var json = await response.ReadJsonAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpStatusException(response.StatusCode, (string)json["message"]);
            return json;
        }
    }
}
