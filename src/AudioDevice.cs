using System;
using System.Runtime.CompilerServices;

public class AudioDevice
{
	private string name;

	private Guid? identifier;

	private bool isActive;

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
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

	public bool IsActive
	{
		get
		{
			return isActive;
		}
		set
		{
			isActive = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string ToString()
	{
		// When IsActive is true an empty string is appended, so the label is Name unchanged;
		// otherwise the suffix from Module.q is added.
		return Concatenate(Name, IsActive ? "" : Module.q<string>(-1876589148));
	}

	/// <summary>
	/// A null argument adds nothing, since string + treats null as empty.
	/// </summary>
	internal static string Concatenate(string first, string second)
	{
		return first + second;
	}
}
