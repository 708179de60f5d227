/*
 * Exception that carries an HTTP status code along with its message.
 */
using System;
using System.Net;

public class HttpStatusException : Exception {
  private readonly HttpStatusCode _status;
  public HttpStatusCode StatusCode
  {
    get { 
      return _status; 
    }
  }

  /// <summary>
  /// Leaves the status at default(HttpStatusCode), which is zero and matches no named status.
  /// </summary>
  public HttpStatusException(string message) : base(message){}
  public HttpStatusException(HttpStatusCode statuscode, string message)
    : base(message)
  {
    _status = statuscode;
  }
}
