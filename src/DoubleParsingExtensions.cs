/*
 * Parses strings as doubles using a period decimal separator, returning zero instead of throwing
 * when conversion fails.
 */
using System;
using System.Globalization;

public static class DoubleParsingExtensions
{
    private static readonly NumberFormatInfo numberFormat;

    static DoubleParsingExtensions()
    {
        NumberFormatInfo format = new NumberFormatInfo();
        format.NumberDecimalSeparator = ".";
        numberFormat = format;
    }

    public static double ParseDouble(this string value)
    {
        try
        {
            return Convert.ToDouble(value, numberFormat);
        }
        catch (Exception)
        {
        }
        // Reached only when conversion throws, so unparsable input can't be told apart from a real
        // zero.
        return 0d;
    }
}
