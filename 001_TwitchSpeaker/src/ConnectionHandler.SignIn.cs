using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// The sign-in session and the Twitch API calls of the connection: each API call handed to the
/// API client.
/// </summary>
public partial class ConnectionHandler
{
    private static Task<CacheItemArgs> GetStatusAsync(ApiClient api) => api.GetAccountAsync();

    private static Task<List<ConfigSource>> QueryItemsAsync(ApiClient api, ConfigSource broadcaster) => api.GetChattersAsync(broadcaster);

    private static Task<List<ConfigSource>> FindItemsAsync(ApiClient api, string login) => api.FindUsersAsync(login);

    private static Task<IEnumerable<ConfigSource>> ListItemsAsync(ApiClient api, string login) => api.GetModeratorsAsync(login);

    private static Task<IEnumerable<ConfigSource>> FindItemsLazyAsync(ApiClient api, string login) => api.GetVipsAsync(login);

    private static Task<Dictionary<string, CachedValue>> GetItemMapAsync(ApiClient api, string login) => api.GetBannedAsync(login);

    private static Task<List<ChannelResponse>> FetchItemsAsync(ApiClient api, string login, bool onlyManageable) => api.GetRewardsAsync(login, onlyManageable);
}
