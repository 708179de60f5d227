/*
 * Exception that carries an optional HTTP status code alongside its message.
 */
using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode statusCode;

    public HttpStatusCode StatusCode => statusCode;

    /// <summary>
    /// Leaves StatusCode at default(HttpStatusCode), numeric zero.
    /// </summary>
    public HttpStatusException(string message) : base(message)
    {
    }

    public HttpStatusException(HttpStatusCode statusCode, string message) : base(message)
    {
        this.statusCode = statusCode;
    }
}
