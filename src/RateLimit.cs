/*
 * Turns the rate-limit headers of an HTTP response into an immutable RateLimit. FromResponse reads
 * three integer headers through TryGetHeaderInt, which finds them with the small helpers below. It
 * returns null if any header is missing or isn't an integer. The reset header is taken as seconds
 * since the Unix epoch and turned into local time.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

public class RateLimit
{
	private readonly int _limit;
	private readonly int _remaining;
	private readonly DateTime _reset;
	[JsonProperty("limit")]
	public int  Limit
	{
		get { return _limit; }
	}
	[JsonProperty("remaining")]
	public int Remaining
	{
		get { return _remaining; }
	}
	[JsonProperty("reset")]
	public DateTime     Reset
	{
		get { return _reset; }
	}

	public RateLimit(int limit, int remaining, DateTime reset)
	{
		_limit    = limit;
		_remaining = remaining;
		_reset   = reset;
	}

    internal static RateLimit FromResponse(HttpResponseMessage responseMessage)
    {
        var reset = default(DateTime);
        int limit = default(int), remaining = default(int), resetSeconds = default(int);
        DateTime resetUtc = default(DateTime);
        ResponseWrapper wrapper;
        wrapper.Response = responseMessage;
        // A null response throws instead of returning null, so a null result from FromResponse
        // means only that a header was missing or couldn't be parsed.
        if(wrapper.Response == null)
        {
            throw CreateArgumentNullException("responseMessage");
        }
        if(!TryGetHeaderInt("Ratelimit-Limit", out limit, ref wrapper))
        {
            return null;
        }
        if(!TryGetHeaderInt("Ratelimit-Remaining", out remaining, ref wrapper))
        {
            return null;
        }
        if(!TryGetHeaderInt("Ratelimit-Reset", out resetSeconds, ref wrapper))
        {
            return null;
        }
        // Example: a reset header of 60 gives the epoch plus one minute in UTC, which ToLocalTime
        // then moves into the machine's time zone.
        reset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        resetUtc = reset.AddSeconds(resetSeconds);
        reset = resetUtc.ToLocalTime();
        return new RateLimit(limit, remaining, reset);
    }

    private static bool TryGetHeaderInt(string headerName, out int result, ref ResponseWrapper wrapper)
    {
        System.Collections.Generic.IEnumerable<string> values = default(System.Collections.Generic.IEnumerable<string>);
        string value;
        int parsed;
        // result stays zero whenever the method returns false.
        result = 0;
        if (TryGetHeaderValues(GetHeaders(wrapper.Response), headerName, ref values))
        {
            // If a header is repeated, only its first value is parsed and the rest are ignored.
            value = System.Linq.Enumerable.FirstOrDefault<string>(values);
            if (value != null && int.TryParse(value, out parsed))
            {
                result = parsed;
                return true;
            }
        }
        return false;
    }
    internal static ArgumentNullException CreateArgumentNullException(string paramName)
    { return new ArgumentNullException(paramName); }
    internal static HttpResponseHeaders GetHeaders(HttpResponseMessage response)
    { return response.Headers; }
    internal static bool TryGetHeaderValues(HttpHeaders headers, string name, ref System.Collections.Generic.IEnumerable<string> values)
    { return headers.TryGetValues(name, out values); }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct ResponseWrapper
    {
        public HttpResponseMessage Response;
    }
}
