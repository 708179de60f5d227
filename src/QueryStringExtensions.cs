/*
 * Joins dictionary pairs into key=value text separated by ampersands, URL-encoding values but not
 * keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringExtensions
{		
	public static string ToQueryString(this IDictionary<string, string> dictionary)
	{
		return string.Join("&", dictionary.Select(pair => pair.Key + "=" + WebUtility.UrlEncode(pair.Value)));
	}
}
