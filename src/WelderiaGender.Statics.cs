using System;

public class ChoiceValue
{
    internal string text;
    public ChoiceValue(string text)
    {
        this.text = text;
    }
    public static readonly ChoiceValue Default = new ChoiceValue("M");
    public static readonly ChoiceValue Alternate = new ChoiceValue("F");
    /// <summary>
    /// Matching ignores case, so "m" and "M" both give Default; any other text, null included,
    /// gives null.
    /// </summary>
    public static ChoiceValue Find(string text)
    {
        if (ChoiceValue.Default.text.Equals(text, StringComparison.OrdinalIgnoreCase))
            return ChoiceValue.Default;
        if (ChoiceValue.Alternate.text.Equals(text, StringComparison.OrdinalIgnoreCase))
            return ChoiceValue.Alternate;
        return null;
    }
    /// <summary>
    /// Conversion can produce null, so callers must check the result before use.
    /// </summary>
    public static implicit operator ChoiceValue(string text)
    {
        return Find(text);
    }
}
