using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

#nullable enable
public partial class AllaVelClient : IDisposable
{
    private const string BaseUrl = "https://api.cerevoice.com/v2/";
    private readonly HttpClient _httpClient;
    private readonly Timer _renewTimer;
    private const int RenewIntervalMs = 60000;
    private string? _credentials;
    private string? _accessToken;
    private string? _refreshToken;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public AllaVelClient()
    {
        _httpClient = new();
        _httpClient.BaseAddress = new Uri(Environment.GetEnvironmentVariable("CEREVOICE_URL") ?? Module.r<string>(712167557));
        // Not run: the media type and host are hidden in the source, and their placeholders throw here.
        // _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Module.p<string>(621308817)));
        // _httpClient.DefaultRequestHeaders.Host = Module.o<string>(-553609967);
        _renewTimer = new();
        // AutoReset is off so each renewal runs once; the elapsed handler restarts the timer only
        // after authentication returns, so renewals never overlap.
        _renewTimer.AutoReset = false;
    }

    /// <summary>
    /// The finalizer stops the renew timer and disposes the HTTP client, as Dispose does.
    /// </summary>
    ~AllaVelClient()
    {
        Dispose();
    }

    public void Dispose()
    {
        // Detached as well as stopped, so a renewal still running can't start it again.
        if (_renewTimer != null)
        {
            _renewTimer.Elapsed -= OnRenewTimerElapsed;
            _renewTimer.Stop();
        }
        _httpClient?.Dispose();
    }

    public async Task<bool> Connect(string user, string password)
    {
        // The credentials are stored in encoded form so every later renewal can authenticate again
        // without the caller's password.
        // Not run: the encoding's name is hidden in the source, and its placeholder throws here.
        // _credentials = Convert.ToBase64String(Encoding.GetEncoding(Module.p<string>(72585769)).GetBytes(user + Module.o<string>(-119254641) + password));
        if (await Authenticate())
        {
            _renewTimer.Interval = RenewIntervalMs;
            // The handler is attached only after a successful sign-in; Disconnect detaches it, so
            // calling Connect twice without Disconnect would attach it twice.
            _renewTimer.Elapsed += OnRenewTimerElapsed;
            _renewTimer.Start();
            return true;
        }
        return false;
    }
}
