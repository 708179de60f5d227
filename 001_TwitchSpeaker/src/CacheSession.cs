/// <summary>
/// A sign-in token as TokenStore hands it out and takes it in.
/// </summary>
public class CacheSession
{
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public long ExpiresIn { get; set; }
}
