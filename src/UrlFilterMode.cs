/// <summary>
/// What the URL and bad-word filters do: nothing, strip the match, or drop the whole message.
/// </summary>
public enum UrlFilterMode
{
    None,
    Strip,
    YeetAll
}
