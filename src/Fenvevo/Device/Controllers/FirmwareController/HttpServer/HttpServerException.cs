/*
 * An ApplicationException subtype for HTTP server errors, built from a message and optionally an
 * inner exception.
 */
using System;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpServer
{
    public class HttpServerException : ApplicationException
    {
        public HttpServerException(string message) : base(message)
        {
        }

        public HttpServerException(string message, System.Exception innerException)
          : base(message, innerException)
        {
        }
    }
}
