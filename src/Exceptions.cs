/*
 * Defines four exception types for HTTP and service failures; only HttpStatusException carries
 * extra data, an HTTP status code set through its second constructor and exposed read-only.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode _statusCode;

    public HttpStatusCode StatusCode { get { return _statusCode; } }

    /// <summary>
    /// This constructor leaves StatusCode at default(HttpStatusCode), the value 0, which no named
    /// status code uses.
    /// </summary>
    public HttpStatusException(string message)
     : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode code, string message)
     : base(message)
    {
        _statusCode = code;
    }
}

public class RequestFailureException : Exception
{
    public RequestFailureException()
    {
    }

    public RequestFailureException(string message) : base(message)
    {
    }
}

public class ResponseFailureException : Exception
{
    public ResponseFailureException()
    {
    }

    public ResponseFailureException(string message) : base(message)
    {
    }
}

public class ServiceFailureException : Exception
{
    public ServiceFailureException()
    {
    }

    public ServiceFailureException(string message) : base(message)
    {
    }
}
