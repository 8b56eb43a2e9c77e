namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides information user metadata.
    /// </summary>
    public class InformationUserMetadata : MetadataStore
    {
        /// <summary>
        /// "0" is the value used when no Id attribute is present; it is held in a field rather than
        /// the value storage.
        /// </summary>
        private string id = "0";

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The unique user identifier.</value>
        public string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName
        {
            get
            {
                return this.GetValue("FirstName", string.Empty);
            }

            set
            {
                this.SetValue("FirstName", value);
            }
        }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName
        {
            get
            {
                return this.GetValue("LastName", string.Empty);
            }

            set
            {
                this.SetValue("LastName", value);
            }
        }

        /// <summary>
        /// Gets or sets the middle name.
        /// </summary>
        /// <value>The middle name.</value>
        public string MiddleName
        {
            get
            {
                return this.GetValue("MiddleName", string.Empty);
            }

            set
            {
                this.SetValue("MiddleName", value);
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get
            {
                return this.GetValue("DisplayName", string.Empty);
            }

            set
            {
                this.SetValue("DisplayName", value);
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
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public string State
        {
            get
            {
                return this.GetValue("State", string.Empty);
            }

            set
            {
                this.SetValue("State", value);
            }
        }

        /// <summary>
        /// Gets or sets the institution.
        /// </summary>
        /// <value>The institution.</value>
        public string Institution
        {
            get
            {
                return this.GetValue("Institution", string.Empty);
            }

            set
            {
                this.SetValue("Institution", value);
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
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public string Image
        {
            get
            {
                return this.GetValue("Image", string.Empty);
            }

            set
            {
                this.SetValue("Image", value);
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
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get
            {
                return this.GetValue("UserName", string.Empty);
            }

            set
            {
                this.SetValue("UserName", value);
            }
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public InformationUserMetadata Clone()
        {
            var target = new InformationUserMetadata();

            this.AddClonedItems(target);

            return target;
        }

        /// <summary>
        /// Creates the display name from the first name and the last name.
        /// </summary>
        /// <returns>A display name.</returns>
        public string CreateDisplayNameFromFirstAndLastName()
        {
            // Yields "First Last", just the last name when the first name is empty, or only the
            // first name followed by a trailing space when the last name is empty.
            string result = string.Empty;
            result += this.FirstName;

            if (!string.IsNullOrEmpty(result))
            {
                result += " ";
            }

            result += this.LastName;

            return result;
        }

        /// <summary>
        /// Adds the cloned items.
        /// </summary>
        /// <param name="store">The target.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is InformationUserMetadata target)
            {
                // Copied by hand because the id lives in a field, outside the storage that the
                // base clone copies.
                target.Id = this.Id;
            }
        }

        #region Overrides of MetadataStore
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Written as an attribute, not a child element; the current id is kept when the
            // attribute is missing.
            this.id = st.GetAttributeValue("Id", this.id);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Always written, so even the default "0" appears in the saved XML.
            st.SetAttributeValue("Id", this.id);
        }
        #endregion

        #region Implementation of MetadataStore
        protected override string[] GetSchemaPath()
        {
            // Places this store under a "User" element.
            return new[] { "User" };
        }
        #endregion
    }
}
