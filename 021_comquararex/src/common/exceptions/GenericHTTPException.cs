using System;

namespace com.quararex.common.exceptions
{
	/// <summary>An error answered to the platform with an HTTP-style status code.</summary>
	public class GenericHTTPException : Exception
	{
		private readonly RESTAPIConstants.StatusCode _statusCode;

		public GenericHTTPException(string message, RESTAPIConstants.StatusCode statusCode) : base(message)
		{
			_statusCode = statusCode;
		}

		public RESTAPIConstants.StatusCode getStatusCode() => _statusCode;

		public string getWebStatusMessage() => Message;
	}

	/// <summary>A request naming an unknown or disabled entity, property or service.</summary>
	public class InvalidRequestException : GenericHTTPException
	{
		public InvalidRequestException(string message, RESTAPIConstants.StatusCode statusCode) : base(message, statusCode)
		{
		}
	}
}
