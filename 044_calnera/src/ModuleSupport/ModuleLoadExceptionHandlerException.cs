/*
 * Extends ModuleLoadException with a second, nested exception alongside the primary
 * InnerException. GetObjectData stores it under the key NestedException and the serialization
 * constructor reads the same key back, so both must keep that name in step. ToString lays out the
 * type, the message and both exceptions in labeled start and end blocks.
 */
namespace ModuleSupport
{
	using System;
	using System.Runtime.Serialization;
	using System.Security;

	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private Exception _innerException;
		/// <summary>
		/// Placeholders: {0} is the type, {1} the message, {2} the primary (inner) exception text
		/// and {3} the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
		
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}

		public Exception NestedException
		{
			get
			{
				return this._innerException;
			}
			set
			{
				this._innerException = value;
			}
		}

		public override string ToString()
		{
			object[] args = new object[4];
			string innerExceptionString;
			// A missing inner or nested exception becomes an empty block rather than null text, so
			// an absent exception does not stop the formatting.
			if (InnerException != null) {
				innerExceptionString = InnerException.ToString();
			} else {
				innerExceptionString = string.Empty;
			}
			string nestedExceptionString;
			if (NestedException != null) {
				nestedExceptionString = NestedException.ToString();
			} else {
				nestedExceptionString = string.Empty;
			}
			Type ex = base.GetType();
			args[0] = ex;
			string str = Message ?? string.Empty;
			args[1] = str;
			string ex1 = innerExceptionString ?? string.Empty;
			args[2] = ex1;
			string str1 = nestedExceptionString ?? string.Empty;
			args[3] = str1;
			return string.Format(formatString, args);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}
	}
}
