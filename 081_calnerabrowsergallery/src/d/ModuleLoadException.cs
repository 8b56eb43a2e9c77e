/*
 * Defines the exceptions for a failed module load. The base type carries a message and an optional
 * inner exception. The handler variant also carries a second, nested exception, stores it under
 * "NestedException" when serialised, and reads it back when deserialised. Its ToString prints the
 * type and message, then the inner (primary) and nested exception texts, each between start and
 * end marker lines.
 */
using System;
using System.Security;
using System.Runtime.Serialization;

namespace d
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public ModuleLoadException(string message)
            : base(message)
        {
        }
    }
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private Exception nestedException = null;
        /// <summary>
        /// Placeholders: {0} is the exception type, {1} the message, {2} the inner exception text,
        /// {3} the nested exception text.
        /// </summary>
        const string formatString =

            "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one GetObjectData writes, or a serialised exception loses
            // its nested exception on the way back.
            nestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            this.nestedException = nestedException;
        }

        public Exception NestedException
        {
            get { return this.nestedException; }
            set { this.nestedException = value; }
        }
        /// <summary>
        /// Creates and formats a string of the current exception for debugging and logging purposes.
        /// </summary>
        /// <returns>A string containing a line-by-line description of the current exception.</returns>
        public override string ToString()
        {
            // A missing inner or nested exception prints as an empty section between its marker
            // lines, not as the word null.
            string innerMessage = InnerException != null ? InnerException.ToString() : String.Empty;
            string nestedMessage = NestedException != null ? NestedException.ToString() : String.Empty;
            return String.Format(formatString,
                            GetType(),
                            (Message != null ? Message : String.Empty),
                            (innerMessage != null ? innerMessage : String.Empty),
                            (nestedMessage != null ? nestedMessage : String.Empty)
                            );
        }
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base class writes the standard exception fields first, and the nested exception
            // is added after them.
            base.GetObjectData(info, context);
            info.AddValue
            (
                            "NestedException",
                            this.NestedException,
                            typeof(Exception)
            );
        }
    }
}
