// Stands in for the StreamElements sign-in (the interactive login behind LocalWSUrl), which can't be reached here: it grants at once.
using System;
using System.Threading.Tasks;

namespace StreamElements
{
    public class StreamElementsAuth
    {
        private readonly StreamElementsOptions _options;

        public StreamElementsAuth(StreamElementsOptions options)
        {
            _options = options;
        }

        public Task<StreamElementsToken> AuthenticateAsync(object state, bool interactive, object cancellation)
        {
            return Task.FromResult(Grant(_options.JWTToken, _options.ChannelID));
        }

        public Task<StreamElementsToken> RefreshTokenAsync(StreamElementsToken token)
        {
            if (string.IsNullOrEmpty(token?.RefreshToken))
                throw new StreamElementsRefreshException("No refresh token");
            return Task.FromResult(Grant(token.JWTToken, token.ChannelID));
        }

        private static StreamElementsToken Grant(string jwt, string channel)
        {
            return new StreamElementsToken
            {
                JWTToken = jwt,
                ChannelID = channel,
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                ExpiresIn = 3600,
                ExpiresAt = DateTimeOffset.Now.AddSeconds(3600)
            };
        }
    }
}
