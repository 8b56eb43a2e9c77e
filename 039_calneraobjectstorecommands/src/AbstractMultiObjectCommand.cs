/*
 * Base for commands that act on a list of object Ids held in m_instanceIds. The list starts empty,
 * is replaced by the setters, and is the list sent with the change events.
 */
using System;
using System.Linq;
using calnera.browser;

using calnera.objectstore.util;

namespace calnera.objectstore.commands
{
    public abstract class AbstractMultiObjectCommand : AbstractObjectCommand
    {
        /// <summary>
        /// Never null: each setter turns null input into an empty array.
        /// </summary>
        protected Int64[] m_instanceIds;

        protected AbstractMultiObjectCommand(Document document) : base(document)
        {
            m_instanceIds = new Int64[0];
        }

        public void SetObjectId(Int64 instanceId)
        {
            m_instanceIds = new Int64[] { instanceId };
        }

        public void SetObjectIds(Int64[] instanceIds)
        {
            if (instanceIds != null)
            {
                if (m_instanceIds.Length != instanceIds.Length)
                {
                    m_instanceIds = new Int64[instanceIds.Length];
                }
                // When the length is unchanged, the existing array is overwritten in place, so an
                // array obtained earlier from ObjectIds sees the new Ids.
                instanceIds.CopyTo(m_instanceIds, 0);
                return;
            }
            m_instanceIds = new Int64[0];
        }
        public void SetObjectIds(System.Collections.Generic.IEnumerable<Int64> instanceIds)
        {
            m_instanceIds = (instanceIds != null) ? instanceIds.ToArray() : new Int64[0];
        }
        public Int64[] ObjectIds
        {
            get { return m_instanceIds; }
        }

        protected void RaiseObjectsChanged()
        {
            m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Changed, m_instanceIds, UseAnalysisStore));
        }

        protected void RaiseObjectsChanged(ObjectModification modification)
        {
            m_document.RaiseObjectChanged(new ObjectEventArgs(modification, m_instanceIds, UseAnalysisStore));
        }
    }
}
