/*
 * Turns a string dictionary into a query string of key=value pairs joined by ampersands.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

#nullable enable
public static class QueryStringExtensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToQueryString(this IDictionary<string, string> params_)
    {
        // Only values are URL-encoded; keys go in unchanged.
        return string.Join("&", params_.Select(pair => pair.Key + "=" + WebUtility.UrlEncode(pair.Value)));
    }
}
