using System;

namespace calnera.scripting.ipc.protocolhelper.encoder
{
	/// <summary>
	/// This exception is thrown when the parameters for an invoke could not be encoded
	/// This kills the connection. Must be caught or there the program will crash.
	/// </summary>
	[Serializable]
	public class ValueEncodingException : Exception
	{
		/// <summary>
		/// Thrown when invoke parameters cannot be encoded; an uncaught one ends the connection.
		/// </summary>
		public ValueEncodingException() { }
		public ValueEncodingException(string message) : base(message) { }
		public ValueEncodingException(string message, Exception innerException) : base(message, innerException) { }
		protected ValueEncodingException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
