namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Implements a metadata for the information institution metadata.
    /// </summary>
    public class InformationInstitutionMetadata : MetadataStore
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this.GetValue("Name", string.Empty);
            }

            set
            {
                this.SetValue("Name", value);
            }
        }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email
        {
            get
            {
                return this.GetValue("Email", string.Empty);
            }

            set
            {
                this.SetValue("Email", value);
            }
        }

        /// <summary>
        /// Gets or sets the phone.
        /// </summary>
        /// <value>The phone.</value>
        public string Phone
        {
            get
            {
                return this.GetValue("Phone", string.Empty);
            }

            set
            {
                this.SetValue("Phone", value);
            }
        }

        /// <summary>
        /// Gets or sets the fax.
        /// </summary>
        /// <value>The fax.</value>
        public string Fax
        {
            get
            {
                return this.GetValue("Fax", string.Empty);
            }

            set
            {
                this.SetValue("Fax", value);
            }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address
        {
            get
            {
                return this.GetValue("Address", string.Empty);
            }

            set
            {
                this.SetValue("Address", value);
            }
        }

        /// <summary>
        /// Gets or sets the ZIP.
        /// </summary>
        /// <value>The ZIP.</value>
        public string ZIP
        {
            get
            {
                return this.GetValue("ZIP", string.Empty);
            }

            set
            {
                this.SetValue("ZIP", value);
            }
        }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public string City
        {
            get
            {
                return this.GetValue("City", string.Empty);
            }

            set
            {
                this.SetValue("City", value);
            }
        }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        public string Country
        {
            get
            {
                return this.GetValue("Country", string.Empty);
            }

            set
            {
                this.SetValue("Country", value);
            }
        }

        /// <summary>
        /// Gets or sets the logo.
        /// </summary>
        public string Logo
        {
            get
            {
                return this.GetValue("Logo", string.Empty);
            }

            set
            {
                this.SetValue("Logo", value);
            }
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public InformationInstitutionMetadata Clone()
        {
            var target = new InformationInstitutionMetadata();
            this.AddClonedItems(target);
            return target;
        }

        #region Implementation of MetadataStore

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            // Places this store under an "Institution" element.
            return new[] { "Institution" };
        }

        #endregion
    }
}
