/// <summary>
/// Prediction states, including pending steps before resolving or cancelling; Unknown is 0.
/// </summary>
public enum PredictionStatus
	:System.Int32
{
	Unknown,
	Active,
	Locked,
	ResolvePending,
	Resolved,
	CancelPending,
	Canceled,
}
