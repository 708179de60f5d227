using System;
using System.Runtime.CompilerServices;

public class AudioDevice
{
	private string prefix;

	private Guid? identifier;

	private bool isSuffixed;

	public string Prefix
	{
		get
		{
			return prefix;
		}
		set
		{
			prefix = value;
		}
	}

	public Guid? Identifier
	{
		get
		{
			return identifier;
		}
		set
		{
			identifier = value;
		}
	}

	public bool IsSuffixed
	{
		get
		{
			return isSuffixed;
		}
		set
		{
			isSuffixed = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string ToString()
	{
		// When IsSuffixed is true an empty string is appended, so the label is Prefix unchanged;
		// otherwise the suffix from Module.q is added.
		return Concatenate(Prefix, IsSuffixed ? "" : Module.q<string>(-1876589148));
	}

	/// <summary>
	/// A null argument adds nothing, since string + treats null as empty.
	/// </summary>
	internal static string Concatenate(string first, string second)
	{
		return first + second;
	}
}
