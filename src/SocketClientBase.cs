/// <summary>
/// Common base of EventSocketClient and SpeechEngine; neither uses an inherited member.
/// </summary>
public abstract class SocketClientBase
{
}
