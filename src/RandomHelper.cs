/// <summary>
/// Random draws for template, reward-line and voice picks, on the per-thread generator.
/// </summary>
public static class RandomHelper
{
    public static double NextDouble() => ThreadRandomProvider.Instance.NextDouble();

    /// <summary>
    /// Both bounds are inclusive: VoiceProfile passes Count - 1 as the upper bound.
    /// </summary>
    public static int NextInclusive(int min, int max) => ThreadRandomProvider.Instance.Next(min, max + 1);
}
