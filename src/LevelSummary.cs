/*
 * Carries the counts and completion ratio reported for a level, with a contributor count rather
 * than contributor details; Percent is fixed by the full constructor and stays 0 otherwise.
 */
using Newtonsoft.Json;

public class LevelSummary : ProgressEventArgs
{
	[JsonProperty( "prevLevel" )] public int PreviousLevel { get; set; }
	[JsonProperty( "level" )] public int Level { get; set; }
	/// <summary>
	/// Here the "contributors" key holds a count, not a list.
	/// </summary>
	[JsonProperty( "contributors" )] public int ContributorCount { get; set; }
	[JsonProperty( "levelGoal" )] public int LevelGoal { get; set; }
	[JsonProperty( "levelTotal" )] public int LevelTotal { get; set; }
	[JsonProperty( "totalGoal" )] public int TotalGoal { get; set; }
	[JsonProperty( "total" )] public int Total { get; set; }
	[JsonProperty( "percent" )] public decimal Percent { get { return _percent; } }

	private readonly decimal _percent;

	public LevelSummary() { }

	public LevelSummary( int level, int contributorCount, int levelTotal, int levelGoal, int totalGoal, int total )
	{
		// PreviousLevel is derived as level minus one, so level 1 reports 0.
		PreviousLevel = level - 1;
		Level = level;
		ContributorCount = contributorCount;
		LevelGoal = levelGoal;
		LevelTotal = levelTotal;
		TotalGoal = totalGoal;
		Total = total;

		// Same ratio rule as LevelProgress: below level 5 LevelTotal over LevelGoal, otherwise
		// Total over TotalGoal. A goal of 0 throws.
		if( level < 5 )
		{
			_percent = (decimal)LevelTotal / LevelGoal;
		}
		else
		{
			_percent = (decimal)Total / TotalGoal;
		}
	}
}
