public partial class ConnectionHandler
{
    internal class ConnectionSettings
    {
        /// <summary>
        /// Both texts stay null until set, and nothing here validates them.
        /// </summary>
        private string firstText;
        private string secondText;

        public string Endpoint
        {
            get { return firstText; }
            set { firstText = value; }
        }

        public string Token
        {
            get { return secondText; }
            set { secondText = value; }
        }
    }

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
