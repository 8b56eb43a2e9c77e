/*
 * Exception types report a failed module load, and a handler exception also carries a nested
 * exception that happened while the first one was being handled. The nested exception is saved and
 * read back under the key "NestedException". ModuleUninitializer is one shared stack of handlers:
 * AddHandler pushes onto it, and the same lock guards both pushing and running. The stack runs
 * when the domain unloads or the process exits.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Message text for a failure that happened after the primary exception that stopped the
        /// module from loading.
        /// </summary>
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
        public ModuleLoadExceptionHandlerException(string message,
            Exception innerException,
            Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value under the same key that GetObjectData writes, so the two keys must
            // stay the same.
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }
        public Exception NestedException { get; set; }
        const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        public override string ToString()
        {
            // Writes the type and message, then the primary (inner) exception and the nested
            // exception, each between start and end markers. A null part becomes an empty string,
            // so the markers always appear.
            return
            string.Format(formatString, GetType(),
                Message ?? string.Empty,
                InnerException != null ? InnerException.ToString() : string.Empty,
                NestedException != null ? NestedException.ToString() : string.Empty);
        }
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message, inner exception and other base fields before the
            // extra nested value is added.
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(Exception));
        }
    }
    internal class ModuleUninitializer : System.Collections.Stack
    {
        static object @lock = new object();
        /// <summary>
        /// Creating the single instance runs the private constructor, which subscribes to the
        /// unload events when the type is first used.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            lock (@lock)
            {
                // Prepares the delegate ahead of time, so it can still run during unload, before
                // it is pushed.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
        }
        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            // The same method is subscribed to both events, so pushed handlers run on domain
            // unload and on process exit.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [System.Security.SecurityCritical]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            lock (@lock)
            {
                // A Stack enumerates the most recently pushed item first, so handlers run in
                // reverse order of registration. Holding the lock blocks AddHandler during the
                // run.
                foreach (EventHandler handler in this)
                    handler(source, arguments);
            }
        }
    }

}
