namespace Zenlelio.Micro.Metadata
{
    /// <summary>A link from one metadata item to another by the other's id, stored as the attribute <c>Id</c> of the element.</summary>
    public class ObjectReference : IXPersistable
    {
        public ObjectReference()
        {
        }

        public ObjectReference(string id)
        {
            this.Id = id;
        }

        /// <summary>The id of the referenced item; null or empty for none.</summary>
        public string Id { get; set; }

        public ObjectReference Clone()
        {
            return new ObjectReference(this.Id);
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Id = st.GetAttributeValue<string>("Id", null);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", this.Id);
        }

        public override string ToString() => this.Id ?? string.Empty;
    }
}
