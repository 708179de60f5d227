/// <summary>
/// Actions a request can carry; Unknown is 0 and the default.
/// </summary>
public enum RequestAction
	:System.Int32
{
	Unknown,
	Update,
	Cancel,
	Go,
}
