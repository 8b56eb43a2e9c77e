using System;

namespace calnera.scripting.ipc.protocolhelper.encoder
{
	/// <summary>
	/// This exception is thrown when the parameters for an invoke could not be decoded
	/// This kills the (end of) connection. Must be caught or there the program will crash.
	/// </summary>
	[Serializable]
	public class ValueDecodingException : Exception
	{
		/// <summary>
		/// Thrown when invoke parameters cannot be decoded; an uncaught one ends the connection.
		/// </summary>
		public ValueDecodingException() { }
		public ValueDecodingException(string message) : base(message) { }
		public ValueDecodingException(string message, Exception innerException) : base(message, innerException) { }
		protected ValueDecodingException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
