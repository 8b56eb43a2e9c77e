/*
 * Builds a one-line description in the form "Name [label: value, label: value]" by collecting
 * chained append calls into one StringBuilder and closing it in ToString. Every append goes
 * through the private label helper, which chooses the separator before the value is written.
 */
using System;
using System.Text;

namespace com.quararex.communications.common
{
    public class ObjectToString
    {
        private StringBuilder _buf;
        private bool first;

        public ObjectToString()
            : this("")
        {
            
        }

        public ObjectToString(string className)
        {
            if (className != null && className.Length > 0)
            {
                _buf = new StringBuilder(className).Append(" [");
            }
            else
            {
                // An empty or null class name leaves the text starting with a space, for example "
                // [a: 1]".
                _buf = new StringBuilder().Append(" [");
            }
            first = true;
        }

        public ObjectToString(Object obj)
            : this(obj.GetType().Name)
        {
            
        }
        
        public ObjectToString append(string label, bool value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, char value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, double value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, float value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, int value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, long value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, object value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(string label, string value)
        {
            this.label(label).Append(value);
            return this;
        }

        public ObjectToString append(object value)
        {
            label("").Append(value);
            return this;
        }

        /// <summary>
        /// A non-empty label gets a leading ", " unless it is the first. An empty or null label
        /// writes only ", " and leaves first unchanged. For example, appending a then b gives "X
        /// [a: 1, b: 2", while an unlabeled value followed by a labeled one gives "X [, va: 1".
        /// </summary>
        private StringBuilder label(string label)
        {
            if (label != null && label.Length > 0)
            {
                if (first)
                {
                    _buf.Append(label).Append(": ");
                    first = false;
                }
                else
                {
                    _buf.Append(", ").Append(label).Append(": ");
                }
            }
            else
            {
                _buf.Append(", ");
            }
            return _buf;
        }

        public override string ToString()
        {
            // Appends "]" to the shared buffer itself, so each further call adds another bracket;
            // call it once per instance.
            return _buf.Append("]").ToString();
        }
    }
}
