namespace calnera.browser
{
    public partial class ViewSelection
    {
        public bool Contains(long id) => m_ids.Contains(id);

        /// <summary>Takes the id out of the selection; an id not selected changes nothing.</summary>
        public void Remove(long id)
        {
            if (m_ids.Remove(id))
                OnChanged();
        }
    }
}
