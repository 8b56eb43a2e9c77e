/*
 * Names and tags stored objects for an object source operation. At construction, the operation's
 * name pattern is turned into a composite format string. Per-object tokens become positional
 * format items. Values fixed for the run are inserted as literal text: the current date and time,
 * plus the source image id, image name, file name and file path read through the pipeline's
 * selection operation. Apply then formats each object's name from that string and attaches an
 * ObjectTag cached per tag identifier, so objects with the same identifier share one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using calnera.objectstore;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public class DefaultObjectTransform : IObjectTransform
    {
        /// <summary>
        /// Holds one ObjectTag per identifier; UpdateTag fills it and GetBufferedTags reads it.
        /// </summary>
        protected Dictionary<ObjectTagIdentifier, ObjectTag> m_knownTags = new Dictionary<ObjectTagIdentifier, ObjectTag>();

        protected string m_namePattern;
        /// <summary>
        /// Running number for $i and $I; it starts at 1 and advances only when a pattern is set.
        /// </summary>
        protected int m_objectCount;

        public Dictionary<string, long> GetBufferedTags()
        {
            // Tags whose Id is still 0 are left out. Names must be distinct among the remaining
            // tags, or ToDictionary throws ArgumentException.
            return m_knownTags.Where(entry => entry.Value.Id != 0L).ToDictionary(entry => entry.Value.Name, entry => entry.Value.Id);
        }

        public virtual void Apply(StorageObject storageObject, ObjectTagIdentifier tag)
        {
            if (!string.IsNullOrEmpty(m_namePattern))
            {
                // Example: the pattern "$t_$I" becomes "{0}_{1:D3}", so the first two objects get
                // their type name followed by _001 and _002.
                storageObject.Name = string.Format(m_namePattern,
                    ObjectTypes.GetName((int)storageObject.NumericTypeId),   // $t
                    m_objectCount++,                                                // $i
                    tag?.Name,                                                      // $o
                    storageObject.Name);                                            // $n
            }
            UpdateTag(storageObject, tag);
        }

        internal void Initialize(ObjectSourceOperation operation)
        {
            // Reset so that each initialization numbers objects from 1.
            m_objectCount = 1;

            if (operation == null)
            {
                m_namePattern = string.Empty;
                return;
            }

            Operation operation2 = operation as Operation; ;

            if (string.IsNullOrEmpty(operation.ObjectNamePattern))
            {
                m_namePattern = string.Empty;
            }
            else
            {
                string sourceImageId = string.Empty;
                string sourceImageName = string.Empty;
                string sourceFilePath = string.Empty;
                string sourceFileName = string.Empty;

                calnera.analysis.impl.SelectionOperation selectionOperation = operation2.Pipeline.GetSelectionOperation();
                if (selectionOperation != null)
                {
                    // get image set properties by accessing the Selection operation
                    sourceImageId = selectionOperation.ImageSetId;

                    sourceFilePath = selectionOperation.FilePath;
                    try
                    {
                        // Any exception from Path.GetFileName is swallowed and leaves the file
                        // name empty.
                        sourceFileName = Path.GetFileName(sourceFilePath);
                    }
                    catch
                    { }

                    IDocument doc = AnalysisCore.Site.GetDocumentForFile(sourceFilePath, true);
                    if (doc != null)
                    {
                        // The image name is read while the document lock is held, and the using
                        // block releases the lock.
                        using (AnalysisCore.Site.AcquireDocumentLock(doc, "ObjectTransform"))
                        {
                            IImage5D image = doc.ImageContainer.GetImage(sourceImageId);
                            if (image != null)
                            {
                                sourceImageName = image.Name;
                            }
                        }
                    }
                }

                // Captured once, so every object named in this run shares the same $d, $D and $T
                // text. Formats d, D and T give the short date, long date and long time in the
                // current culture.
                DateTime now = DateTime.Now;

                // build $ replacement strings
                string namePattern = operation.ObjectNamePattern;
                // Replace is case-sensitive, so $t and $T, $i and $I, $d and $D, $s and $S, and $f
                // and $F are separate tokens.
                namePattern = namePattern.Replace(@"$t", "{0}");
                namePattern = namePattern.Replace(@"$i", "{1}");
                namePattern = namePattern.Replace(@"$I", "{1:D3}");
                namePattern = namePattern.Replace(@"$o", "{2}");
                namePattern = namePattern.Replace(@"$n", "{3}");
                // Inserted values are brace-escaped, so a brace in a date, id, name or path
                // stays literal when string.Format runs later.
                namePattern = namePattern.Replace(@"$d", EscapeBraces(string.Format("{0:d}", now)));
                namePattern = namePattern.Replace(@"$D", EscapeBraces(string.Format("{0:D}", now)));
                namePattern = namePattern.Replace(@"$T", EscapeBraces(string.Format("{0:T}", now)));
                namePattern = namePattern.Replace(@"$s", EscapeBraces(sourceImageId));
                namePattern = namePattern.Replace(@"$S", EscapeBraces(sourceImageName));
                namePattern = namePattern.Replace(@"$f", EscapeBraces(sourceFileName));
                namePattern = namePattern.Replace(@"$F", EscapeBraces(sourceFilePath));
                m_namePattern = namePattern;
            }
        }

        /// <summary>
        /// A null tag leaves the object unchanged. A newly created ObjectTag takes the ScopeID of
        /// the first object that carries it.
        /// </summary>
        internal void UpdateTag(StorageObject storageObject, ObjectTagIdentifier tag)
        {
            if (tag != null)
            {
                if (storageObject.Tags == null)
                {
                    storageObject.Tags = new List<ObjectTag>();
                }

                ObjectTag objectTag;
                if (!m_knownTags.TryGetValue(tag, out objectTag))
                {
                    objectTag = new ObjectTag()
                    {
                        Name = tag.Name,
                        ScopeID = storageObject.ScopeID
                    };
                    m_knownTags[tag] = objectTag;
                }
                storageObject.Tags.Add(objectTag);
            }
        }

        private static string EscapeBraces(string value)
        {
            // A null value stays null, and string.Replace then removes the token from the pattern.
            return value?.Replace("{", "{{").Replace("}", "}}");
        }

        public DefaultObjectTransform(ObjectSourceOperation operation)
        {
            // The pattern and counter are fixed here; later changes to the operation's pattern
            // take effect only when Initialize runs again.
            Initialize(operation);
        }
    }
}
