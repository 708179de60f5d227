/*
 * Describes spans of message text, each marked by start and end indexes. TextFragment is the base
 * class, and three subclasses tag the span and attach an image. The base constructor marks each
 * fragment global. ImageFragment replaces that type with one the caller gives, and CheerFragment
 * replaces it with bits. EmoteFragment keeps global but builds its image URL from the emote id.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class TextFragment
{                                     
	[JsonProperty("type")]
	public string FragmentType { get; protected set; }
	[JsonProperty("name")]
	public string Name { get; }
	[JsonProperty("startIndex")]
	public int StartIndex { get; }
	[JsonProperty("endIndex")]
	public int EndIndex { get; }
	[JsonProperty("imageUrl")]
	public string          ImageUrl { get; protected set; }

	/// <summary>
	/// The parameterless constructors leave every property at its default, so FragmentType is null
	/// here, not global.
	/// </summary>
	public TextFragment()
	{
	}

	public TextFragment(string name, int startIndex, int endIndex)
	{
		Name = name;
		StartIndex  = startIndex;
		EndIndex    = endIndex;
		FragmentType  = "global";
	}
}

[Serializable]
public class EmoteFragment : TextFragment
{
	[JsonProperty("id")]
	public string       Id { get; }

	public EmoteFragment()
	{
	}

	public EmoteFragment(string id, string name, int startIndex, int endIndex) : base(name, startIndex, endIndex)
	{
		Id = id;
		// Example: id 25 gives the fixed prefix, then 25, then /image_url; a null id just joins
		// the two literals.
		ImageUrl = Concatenate("com/twitch-badge/", id, "/image_url");
	}
	internal static string Concatenate(string first, string second, string third)
	{ return first + second + third; }
}

[Serializable]
public class ImageFragment : TextFragment
{
	public ImageFragment()
	{
	}

	public ImageFragment(string type, string name, string imageUrl, int startIndex, int endIndex) : base(name, startIndex, endIndex)
	{
		FragmentType = type;
		ImageUrl = imageUrl;
	}
}

[Serializable]
public class CheerFragment : TextFragment
{
	[JsonProperty("bits")]
	public int      Bits { get; }
	[JsonProperty("color")]
	public string   Color { get; }

	public CheerFragment()
	{
	}

	public CheerFragment(string name, int bits, string color, string imageUrl, int startIndex, int endIndex) : base(name, startIndex, endIndex)
	{
		FragmentType = "bits";
		Bits   = bits;
		Color   = color;
		ImageUrl  = imageUrl;
	}
}
