using System;

public class VoiceGender
{
    internal string text;
    public VoiceGender(string text)
    {
        this.text = text;
    }
    public static readonly VoiceGender Male = new VoiceGender("M");
    public static readonly VoiceGender Female = new VoiceGender("F");
    /// <summary>
    /// Matching ignores case, so "m" and "M" both give Male; any other text, null included,
    /// gives null.
    /// </summary>
    public static VoiceGender Find(string text)
    {
        if (VoiceGender.Male.text.Equals(text, StringComparison.OrdinalIgnoreCase))
            return VoiceGender.Male;
        if (VoiceGender.Female.text.Equals(text, StringComparison.OrdinalIgnoreCase))
            return VoiceGender.Female;
        return null;
    }
    /// <summary>
    /// Conversion can produce null, so callers must check the result before use.
    /// </summary>
    public static implicit operator VoiceGender(string text)
    {
        return Find(text);
    }
}
