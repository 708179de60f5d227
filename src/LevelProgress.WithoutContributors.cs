using Newtonsoft.Json;

public class LevelProgress : ProgressEventArgs
{
    public LevelProgress() { }

    public LevelProgress(int level, int levelTotal, int levelGoal, int totalGoal, int total)
    {
        Level = level;
        LevelGoal = levelGoal;
        LevelTotal = levelTotal;
        TotalGoal = totalGoal;
        Total = total;
        // Below level 5, Percent is LevelTotal / LevelGoal, so 30 of a goal of 60 gives 0.5. From
        // level 5 on, Total is divided by TotalGoal. A goal of 0 throws
        // DivideByZeroException.
        if (level < 5)
        {
            Percent = (decimal)LevelTotal / LevelGoal;
            return;
        }
        Percent = (decimal)Total / TotalGoal;
    }

    [JsonProperty("level")]
    public int Level { get; set; }

    [JsonProperty("levelGoal")]
    public int LevelGoal { get; set; }

    [JsonProperty("levelTotal")]
    public int LevelTotal { get; set; }

    [JsonProperty("totalGoal")]
    public int TotalGoal { get; set; }

    [JsonProperty("total")]
    public int Total { get; set; }

    [JsonProperty("percent")]
    public decimal Percent { get; }
}
