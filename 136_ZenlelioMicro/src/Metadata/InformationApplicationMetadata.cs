using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains meta information for the application.
    /// </summary>
    public class InformationApplicationMetadata : MetadataStore
    {
        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Values are kept in the base store under these keys, so renaming a key changes
                // the stored XML.
                return this.GetValue("Name", string.Empty);
            }

            set
            {
                this.SetValue("Name", value);
            }
        }

        /// <summary>
        /// Gets or sets the version of the application.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get
            {
                return this.GetValue("Version", string.Empty);
            }

            set
            {
                this.SetValue("Version", value);
            }
        }

        /// <summary>
        /// Gets or sets the build id.</summary>
        /// <value>The build id.</value>
        public string BuildId
        {
            get
            {
                return this.GetValue("BuildId", string.Empty);
            }

            set
            {
                this.SetValue("BuildId", value);
            }
        }

        /// <summary> Indicates, whether a build is assigned.</summary>        
        public bool HasBuildId
        {
            get
            {
                // Reports whether a BuildId value is stored, independent of the empty-string
                // default the getter returns.
                return this.HasValue("BuildId");
            }
        }

        /// <summary>Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="InformationApplicationMetadata"/> instance.</returns>
        public InformationApplicationMetadata Clone()
        {
            InformationApplicationMetadata copy = new InformationApplicationMetadata();
            this.AddClonedItems(copy);
            return copy;
        }

        /// <summary>
        /// Gets the schema path i.e. the node path to this instance.
        /// </summary>
        /// <returns>An array of node names.</returns>
        protected override string[] GetSchemaPath()
        {
            // Names the node under which this store is placed in the schema.
            return new string[] { "Application" };
        }
    }
}
