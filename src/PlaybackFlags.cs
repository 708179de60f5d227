/// <summary>
/// Plain state holder; each value starts false or zero.
/// </summary>
public class PlaybackFlags
{
    public bool IsPlaying { get; set; }

    public bool IsPaused { get; set; }

    public int LoopCount { get; set; }
}
