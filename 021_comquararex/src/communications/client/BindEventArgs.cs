/*
 * Event data carrying an entity name and a binding flag, both set by the constructor and settable
 * afterwards only from within the assembly.
 */
using System;

namespace com.quararex.communications.client
{
    public class BindEventArgs : EventArgs
    {
        public String entityName { get; internal set; }
        public bool isBinding { get; internal set; }

        public BindEventArgs(String entityName, bool isBinding)
        {
            this.entityName = entityName;
            this.isBinding = isBinding;
        }
    }
}
