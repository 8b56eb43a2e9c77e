/*
 * Exception type for a module that fails to load; the serialization constructor lets instances be
 * serialized and restored, and Nested holds fixed explanatory text.
 */
namespace ModuleSupport
{
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
		
		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
