/// <summary>
/// Whether a record was created or updated; zero-valued Unknown is the default.
/// </summary>
public enum RecordChange
	:System.Int32
{
	Unknown,
	Created,
	Updated,
}
