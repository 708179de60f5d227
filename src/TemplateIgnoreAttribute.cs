/// <summary>
/// Excludes a property from the values TemplateFormatter exposes to templates.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class TemplateIgnoreAttribute : System.Attribute
{
}
