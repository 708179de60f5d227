/// <summary>
/// Donation categories, with Unknown as the zero value that unset fields hold.
/// </summary>
public enum DonationType
	:System.Int32
{
	Unknown,
	Donation,
}
