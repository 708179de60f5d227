/// <summary>
/// Extra data a main-window log entry (EventRecord) may carry.
/// </summary>
public class EventDetails
{
}
