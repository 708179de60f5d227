/*
 * Describes one user's identity together with level counts and a completion ratio, as an EventArgs
 * payload that also serializes to JSON. Every value except Percent has a public setter, so
 * deserialization or later assignment can fill it. Percent is set only by the full constructor and
 * is 0 for a parameterless instance.
 */
using Newtonsoft.Json;

public class UserLevelProgress : ProgressEventArgs
{
	/// <summary>
	/// Identity strings are stored as given, with no null or empty check.
	/// </summary>
	[JsonProperty( "userId" )] public string UserId { get { return _userId; } set { _userId = value; } }
	[JsonProperty( "userName" )] public string UserName { get { return _userName; } set { _userName = value; } }
	[JsonProperty( "userDisplay" )] public string UserDisplay { get { return _userDisplay; } set { _userDisplay = value; } }
	[JsonProperty( "level" )] public int Level { get { return _level; } set { _level = value; } }
	/// <summary>
	/// Serialized under "contributors" as an integer count.
	/// </summary>
	[JsonProperty( "contributors" )] public int ContributorCount { get { return _contributorCount; } set { _contributorCount = value; } }
	[JsonProperty( "levelGoal" )] public int LevelGoal { get { return _levelGoal; } set { _levelGoal = value; } }
	[JsonProperty( "levelTotal" )] public int LevelTotal { get { return _levelTotal; } set { _levelTotal = value; } }
	[JsonProperty( "totalGoal" )] public int TotalGoal { get { return _totalGoal; } set { _totalGoal = value; } }
	[JsonProperty( "total" )] public int Total { get { return _total; } set { _total = value; } }
	[JsonProperty( "percent" )] public decimal Percent { get { return _percent; } }

	private string _userId;
	private string _userName;
	private string _userDisplay;
	private int _level;
	private int _contributorCount;
	private int _levelGoal;
	private int _levelTotal;
	private int _totalGoal;
	private int _total;
	private readonly decimal _percent;

	public UserLevelProgress() { }

	public UserLevelProgress( string userId, string userName, string userDisplay, int level, int contributorCount, int levelTotal, int levelGoal, int totalGoal, int total )
	{
		UserId = userId;

		UserName = userName;
		UserDisplay = userDisplay;

		Level = level;

		ContributorCount = contributorCount;
		LevelGoal = levelGoal;
		LevelTotal = levelTotal;

		TotalGoal = totalGoal;
		Total = total;

		// Computed after the setters run, from the stored values; changing LevelGoal or totals
		// later does not update Percent. A goal of 0 throws DivideByZeroException.
		if( level < 5 )
		{
			// For example, 45 of 60 gives 0.75 below level 5.
			_percent = (decimal)LevelTotal / LevelGoal;
		}
		else
		{
			// From level 5 on, the overall Total over TotalGoal is used, so 900 of 1200 gives
			// 0.75.
			_percent = (decimal)Total / TotalGoal;
		}
	}
}
