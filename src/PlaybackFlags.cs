/// <summary>
/// Plain state holder; each value starts false or zero.
/// </summary>
public class PlaybackFlags
{
    public bool CurrentStopped { get; set; }

    public bool AnySkipped { get; set; }

    public int SkippedCount { get; set; }
}
