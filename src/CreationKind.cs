/// <summary>
/// Kinds of creation event; Unknown is 0, so unset values default to it.
/// </summary>
public enum CreationKind
	:System.Int32
{
	Unknown,
	Create,
}
