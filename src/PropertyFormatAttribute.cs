/// <summary>
/// Marks a property to be exposed to templates under an alternative key and format; repeatable to
/// publish several variants.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
public class PropertyFormatAttribute : System.Attribute
{
	private string _name;

	private string _format;

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
		}
	}

	public string Format
	{
		get
		{
			return _format;
		}
		set
		{
			_format = value;
		}
	}
}
