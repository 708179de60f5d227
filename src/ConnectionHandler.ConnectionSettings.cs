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

    public class ElapsedArgs
    {
        private bool isEnabled;
        private int retryCount;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// Stored as given, negatives included; a new instance starts at zero with IsEnabled false.
        /// </summary>
        public int RetryCount
        {
            get { return retryCount; }
            set { retryCount = value; }
        }
    }
}
