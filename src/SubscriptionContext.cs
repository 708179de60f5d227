/// <summary>
/// Subscription kinds; Context strings are parsed into these names, ignoring case.
/// </summary>
public enum SubscriptionContext
	:System.Int32
{
	Sub,
	Resub,
	Subgift,
	Anonsubgift,
}
