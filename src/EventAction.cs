/// <summary>
/// Lifecycle actions an event can report; Unknown (0) is the default value.
/// </summary>
public enum EventAction
	:System.Int32
{
	Unknown,
	Create,
	Update,
	Terminate,
	Complete,
	Archive,
}
