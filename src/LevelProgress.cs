/*
 * Snapshots progress toward a level goal for event handlers and JSON output. The full constructor
 * copies the counts, turns each Member into a flat Contributor, and fixes Percent once from them.
 * Percent has no setter, so it is written to JSON but never read back; an instance built by the
 * parameterless constructor reports 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

public class LevelProgress : ProgressEventArgs
{
	[JsonProperty( "conductor" )] public Contributor Conductor;

	[JsonProperty( "level" )] public int Level { get; set; }
	[JsonProperty( "contributorCount" )] public int ContributorCount { get; set; }
	[JsonProperty( "contributors" )] public List<Contributor> Contributors { get; set; } = new List<Contributor>();
	[JsonProperty( "levelGoal" )] public int LevelGoal { get; set; }
	[JsonProperty( "levelTotal" )] public int LevelTotal { get; set; }
	[JsonProperty( "totalGoal" )] public int TotalGoal { get; set; }
	[JsonProperty( "total" )] public int Total { get; set; }
	[JsonProperty( "percent" )] public decimal Percent { get { return _percent; } }

	private readonly decimal _percent;

	public LevelProgress() { }

	/// <summary>
	/// contributors must not be null, since its Count is read first; a null conductor still yields
	/// a Contributor whose fields are all null.
	/// </summary>
	public LevelProgress( int level, int levelTotal, int levelGoal, int totalGoal, int total, Member conductor, HashSet<Member> contributors )
	{
		Level = level;
		ContributorCount = contributors.Count;
		Conductor = new Contributor( conductor );
		Contributors.AddRange( contributors.Select( c => new Contributor( c ) ) );

		LevelGoal = levelGoal;
		LevelTotal = levelTotal;
		TotalGoal = totalGoal;
		Total = total;

		if( level < 5 )
		{
			// The cast makes this decimal division, so 30 of 120 gives 0.25 rather than integer 0;
			// a LevelGoal of 0 throws DivideByZeroException.
			_percent = (decimal)LevelTotal / LevelGoal;
		}
		else
		{
			// From level 5 on the ratio uses Total over TotalGoal, so 1500 of 1000 gives 1.5; it
			// is not capped at 1.
			_percent = (decimal)Total / TotalGoal;
		}
	}

	/// <summary>
	/// Holds a member's id, name and display through getter-only properties, so only the Member
	/// constructor can fill them.
	/// </summary>
	public class Contributor
	{
		[JsonProperty( "id" )] public string Id { get { return _id; } }
		[JsonProperty( "name" )] public string Name { get { return _name; } }
		[JsonProperty( "display" )] public string Display { get { return _display; } }

		private readonly string _id;
		private readonly string _name;
		private readonly string _display;

		public Contributor() { }

		public Contributor( Member member )
		{
			if( member == null )
			{
				return;
			}

			_id = member.Id;
			_name = member.Name;
			_display = member.Display;
		}
	}
}
