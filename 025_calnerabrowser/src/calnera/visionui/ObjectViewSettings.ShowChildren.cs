namespace calnera.visionui
{
    public partial struct ObjectViewSettings
    {
        /// <summary>Whether the children of selected parent objects show too.</summary>
        public bool ShowChildrenForSelectedParents { get; set; }
    }
}
