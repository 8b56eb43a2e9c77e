/*
 * Keeps an optional session Guid as metadata stored under the path
 * ShuttleAndFindCalibration/CorrelativeSessionId. Clone builds an empty instance and
 * AddClonedItems fills it, base items first, then the Guid. Loading reads the Guid from an XML
 * attribute, and saving writes that attribute only when an id is set.
 */
using System;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind
{
    /// <summary>
    /// A way for the metadata to link to other acquisitions
    /// </summary>
    public class CorrelativeSessionMetadata : MetadataStore
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = new Zenlelio.Micro.Diagnostics.Logger(typeof(CorrelativeSessionMetadata));

        /// <summary>
        /// ID for the acquisition that this document is linked to
        /// </summary>
        public Guid? CorrelativeSessionId { get; set; }
        
        /// <summary>
        /// Return deep copy 
        /// </summary>
        public new CorrelativeSessionMetadata Clone()
        {
            var cs = new CorrelativeSessionMetadata();
            AddClonedItems(cs);
            return cs;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            // The as-cast means a store of another type gets only the base items, with no
            // exception.
            var cs = store as CorrelativeSessionMetadata;
            if (cs != null)
            {
                cs.CorrelativeSessionId = this.CorrelativeSessionId;
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[]
            {
                "ShuttleAndFindCalibration",
                "CorrelativeSessionId"
            };
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // The null default makes a missing attribute take the else branch, which clears the
            // id.
            var correlativeSessionId = st.GetAttributeValue("CorrelativeSessionId", (String)null);
            if (!String.IsNullOrEmpty(correlativeSessionId))
            {
                try
                {
                    // Text that is not a Guid, such as "abc", makes this constructor throw; the
                    // catch logs it and clears the id instead of failing the whole load.
                    this.CorrelativeSessionId = new Guid(correlativeSessionId);
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("LoadFromXml(): Could not load invalid stored correlative session guid '{0}'. Exception: {1}", correlativeSessionId, ex);
                    this.CorrelativeSessionId = null;
                }
            }
            else
            {
                this.CorrelativeSessionId = null;
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // A null id writes no attribute, so a later load reads it back as null.
            if (this.CorrelativeSessionId != null)
            {
                st.SetAttributeValue("CorrelativeSessionId", this.CorrelativeSessionId);
            }
        }

    }
}
