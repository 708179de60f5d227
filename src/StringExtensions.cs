/*
 * Trims a string, splits it on single spaces and replaces a leading asterisk on each word with
 * surrounding single quotes.
 */
using System.Runtime.CompilerServices;

public static class StringExtensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string NormalizeWords(this string str)
    {
        if (string.IsNullOrEmpty(str))
            return string.Empty;

        string[] parts = str.Trim().Split(' ');

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length > 0)
            {
                // So "*hi" becomes "'hi'"; empty parts from repeated spaces survive the join.
                if (parts[i][0] == '*')
                    parts[i] = "'" + parts[i].Substring(1) + "'";
            }
        }

        return string.Join(" ", parts);
    }
}
