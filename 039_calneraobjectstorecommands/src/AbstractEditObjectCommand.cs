/*
 * Base for commands that act on one existing stored object, whose Id is fixed at construction and
 * exposed read-only through ObjectId.
 */
using System;
using calnera.browser;

using calnera.objectstore.util;

namespace calnera.objectstore.commands
{
    public abstract class AbstractEditObjectCommand : AbstractObjectCommand
    {
        protected Int64 m_objectId;

        public AbstractEditObjectCommand(Document document, Int64 objectId) : base(document)
        {
            m_objectId = objectId;
        }

        public Int64 ObjectId
        {
            get
            {
                return m_objectId;
            }
        }
    }
}
