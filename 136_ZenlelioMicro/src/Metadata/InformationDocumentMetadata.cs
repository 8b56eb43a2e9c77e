namespace Zenlelio.Micro.Metadata
{
    /// <summary>The document part of the information metadata (element <c>Document</c>): name, title, author and the like.</summary>
    public class InformationDocumentMetadata : MetadataStore
    {
        public string Name
        {
            get => GetValue("Name", string.Empty);
            set => SetValue("Name", value);
        }

        public string Title
        {
            get => GetValue("Title", string.Empty);
            set => SetValue("Title", value);
        }

        public string SubType
        {
            get => GetValue("SubType", string.Empty);
            set => SetValue("SubType", value);
        }

        public string UserName
        {
            get => GetValue("UserName", string.Empty);
            set => SetValue("UserName", value);
        }

        public string Description
        {
            get => GetValue("Description", string.Empty);
            set => SetValue("Description", value);
        }

        public string Comment
        {
            get => GetValue("Comment", string.Empty);
            set => SetValue("Comment", value);
        }

        public string Author
        {
            get => GetValue("Author", string.Empty);
            set => SetValue("Author", value);
        }

        public string Keywords
        {
            get => GetValue("Keywords", string.Empty);
            set => SetValue("Keywords", value);
        }

        public int Rating
        {
            get => GetValue("Rating", 0);
            set => SetValue("Rating", value);
        }

        public bool HasCreationDate => HasValue("CreationDate");

        /// <summary>The creation time (UTC); <see cref="DateTime.MinValue"/> when none is stored.</summary>
        public DateTime CreationDate
        {
            get => GetValue("CreationDate", DateTime.MinValue);
            set => SetValue("CreationDate", value);
        }

        public new InformationDocumentMetadata Clone()
        {
            var clone = new InformationDocumentMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "Document" };
        }
    }
}
