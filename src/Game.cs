/*
 * Holds a game record read from JSON. Identity rests on Id alone: two Game objects of the same
 * runtime type are equal when their Id strings match, and the hash code follows Id so that sets
 * and dictionaries agree.
 */
using Newtonsoft.Json;
using System;

public class Game : IEquatable<Game>
{
	private string _id;
	private string _name;
	private string _boxArtUrl;
	private string _igdbId;
	[JsonProperty("id")]
	public string   Id
	{
		get { return _id; }
		set { _id = value; }
	}
	[JsonProperty("name")]
	public string   Name
	{
		get { return _name; }
		set { _name = value; }
	}
	[JsonProperty("box_art_url")]
	public string   BoxArtUrl
	{
		get { return _boxArtUrl; }
		set { _boxArtUrl = value; }
	}
	[JsonProperty("igdb_id")]
	public string IgdbId
	{
		get { return _igdbId; }
		set { _igdbId = value; }
	}

    public Game()
    {
    }

    public override bool Equals(object obj)
	{
		return Equals(obj as Game);
	}

	public bool Equals(Game other)
	{
		if(other == null)
		{
			return false;
		}

		// A subclass instance never equals a plain Game with the same Id, because the runtime
		// types must match first.
		return (ReferenceEquals(this, other) ? true :
			(GetType() != other.GetType() ? false : Id == other.Id));
	}

	public override int GetHashCode()
	{
		return Id != null ? Id.GetHashCode() : 0;
	}
	public override string ToString()
	{
		return Name;
	}

	public static bool Equality(Game left, Game right)
    {
		// Two nulls count as equal, and a null left with a non-null right does not.
		return (left == null ? right == null : left.Equals(right));
	}

	public static bool Inequality(Game left, Game right)
	{
		return !Equality(left, right);
	}
}
