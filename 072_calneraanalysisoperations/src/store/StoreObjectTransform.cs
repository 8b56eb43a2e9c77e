/*
 * Turns the store operation's name and tag patterns into composite format strings once, then
 * rewrites each copied object. Apply gives each object a running index per object type, formats
 * its name, moves its remaining tags into the target scope under the tag pattern, drops deleted
 * tags and appends the added tags plus the store tag. TransformTag applies the same tag rule to a
 * single name. The index counters live as long as the instance, so one instance numbers all
 * objects of one store run.
 */
using System;
using calnera.analysis.core;
using calnera.objectstore;
using System.Collections.Generic;
using System.Text;

namespace calnera.analysisoperations.store {
    class StoreObjectTransformSettings
    {
        public string NamePattern;
        public string TagPattern;
        public string[] TagsToDelete;
        public string[] TagsToAdd;

        public string ScopeStringId;
        public string ScopeName;
        public string DocumentName;

        public DateTime CurrentTime;

        public string StoreTag;

        public int ApproximateModelsCount;

        public StoreObjectTransformSettings()
        {
        }
    }
    
    class StoreObjectTransform: IObjectTransform
    {
        /// <summary>
        /// Next index per numeric object type; a type not yet seen starts at 1.
        /// </summary>
        private Dictionary<byte, int> m_currentIndices = new Dictionary<byte, int>();
        
        private string m_nameReformat;
        private string m_tagReformat;
        private ObjectTag[] m_tagsToAdd;
        private string[] m_tagsToDelete;

        private DateTime? m_currentTime;
        private ScopeID m_targetScope;

        public StoreObjectTransform(StoreObjectTransformSettings settings, ScopeID targetScopeId)
        {
            m_targetScope = targetScopeId;
            m_currentTime = settings.CurrentTime;

            // One zero per decimal digit of the count: 250 gives "{1:000}" after passes for 250,
            // 25 and 2, and 0 still gives "{1:0}".
            StringBuilder indexFormatBuilder = new StringBuilder("{1:");
            int digits = settings.ApproximateModelsCount;
            do {
                indexFormatBuilder.Append("0");
                digits /= 10;
            } while (digits > 0);
            indexFormatBuilder.Append("}");

            m_nameReformat = settings.NamePattern;
            if (!string.IsNullOrEmpty(m_nameReformat)) {
                // Format arguments are {0} original name, {1} index, {2} time and {3} type name;
                // $s, $S and $f are replaced by literal text.
                m_nameReformat = m_nameReformat.Replace("$n", "{0}");
                m_nameReformat = m_nameReformat.Replace("$i", "{1}");
                m_nameReformat = m_nameReformat.Replace("$I", indexFormatBuilder.ToString());
                // $d and $D become the short and long date of the execution time.
                m_nameReformat = m_nameReformat.Replace("$d", "{2:d}");
                m_nameReformat = m_nameReformat.Replace("$D", "{2:D}");
                m_nameReformat = m_nameReformat.Replace("$t", "{3}");
                m_nameReformat = m_nameReformat.Replace("$s", settings.ScopeStringId);
                m_nameReformat = m_nameReformat.Replace("$S", settings.ScopeName);
                m_nameReformat = m_nameReformat.Replace("$f", settings.DocumentName);
            }
            else {
                // Without a name pattern objects are named "Object " plus the padded index, for
                // example "Object 007" for the seventh object of a type when the count is 250.
                m_nameReformat = "Object " + indexFormatBuilder.ToString ();
            }

            // rename tags
            m_tagReformat = settings.TagPattern.Replace("$n", "{0}");
            // Tag patterns only know {0}, the tag name, and {1}, the execution time; there is no
            // index.
            m_tagReformat = m_tagReformat.Replace("$d", "{1:d}");
            m_tagReformat = m_tagReformat.Replace("$D", "{1:D}");
            m_tagReformat = m_tagReformat.Replace("$s", settings.ScopeStringId);
            m_tagReformat = m_tagReformat.Replace("$S", settings.ScopeName);
            m_tagReformat = m_tagReformat.Replace("$f", settings.DocumentName);

            m_tagsToDelete = settings.TagsToDelete ?? Array.Empty<string>();
            
            // One extra slot at the end is always kept for the store tag.
            if (settings.TagsToAdd == null)
            {
                m_tagsToAdd = new ObjectTag[1];
            }
            else
            {
                m_tagsToAdd = new ObjectTag[settings.TagsToAdd.Length + 1];
                for (int i = 0; i < settings.TagsToAdd.Length; i++)
                {
                    m_tagsToAdd[i] = new ObjectTag
                    {
                        Name = string.Format(m_tagReformat, settings.TagsToAdd[i], m_currentTime),
                        ScopeID = m_targetScope
                    };
                }
            }

            // The store tag is not reformatted and is added to each transformed object.
            m_tagsToAdd[m_tagsToAdd.Length - 1] = new ObjectTag
            {
                Name = settings.StoreTag,
                ScopeID = m_targetScope
            };
        }

        public virtual void Apply(StorageObject storageObject, ObjectTagIdentifier objectTag)
        {
            int currentIndex;
            // The first object of a type gets 1 and stores 2 as that type's next index.
            if (!m_currentIndices.TryGetValue(storageObject.NumericTypeId, out currentIndex))
            {
                currentIndex = 1;
            }
            m_currentIndices[storageObject.NumericTypeId] = currentIndex + 1;
            transform(storageObject, ObjectTypes.GetName(storageObject.NumericTypeId), currentIndex);
        }

        private void transform(StorageObject storageObject, string type, int index) {
            storageObject.Name = string.Format(m_nameReformat, storageObject.Name, index, m_currentTime, type);
            var tags = new List<ObjectTag>();

            if (storageObject.Tags != null) {
                foreach (var tag in storageObject.Tags) {
                    // Deletion uses exact name matches against the original tag name.
                    if (Array.IndexOf(m_tagsToDelete, tag.Name) < 0) {
                        var newTag = new ObjectTag();
                        newTag.ScopeID = m_targetScope;
                        newTag.Name = string.Format(m_tagReformat, tag.Name, m_currentTime);
                        tags.Add(newTag);
                    }
                }
            }
            tags.AddRange(m_tagsToAdd);

            storageObject.Tags = tags;
            storageObject.ScopeID = m_targetScope;
        }

        public string TransformTag(string tag) {
            // An empty string marks a deleted tag, and callers skip it.
            if (Array.IndexOf(m_tagsToDelete, tag) >= 0) {
                return String.Empty;
            }
            return string.Format(m_tagReformat, tag, m_currentTime);
        }
    }
}
