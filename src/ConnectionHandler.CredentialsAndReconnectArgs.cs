public partial class ConnectionHandler
{
    /// <summary>
    /// Holds a client id and secret as plain mutable strings; the setters store values unchecked,
    /// so both stay null until set.
    /// </summary>
    internal class ClientCredentials
    {
        private string clientId;
        private string clientSecret;

        public string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        public string ClientSecret
        {
            get { return clientSecret; }
            set { clientSecret = value; }
        }
    }

    /// <summary>
    /// Carries a retry flag and a delay in seconds that are set independently, so WillRetry false
    /// with a nonzero RetrySeconds is possible.
    /// </summary>
    public class ReconnectArgs
    {
        private bool willRetry;
        private int retrySeconds;

        public bool WillRetry
        {
            get { return willRetry; }
            set { willRetry = value; }
        }

        /// <summary>
        /// Stored as given, negatives included; a new instance starts at zero with WillRetry false.
        /// </summary>
        public int RetrySeconds
        {
            get { return retrySeconds; }
            set { retrySeconds = value; }
        }
    }
}
