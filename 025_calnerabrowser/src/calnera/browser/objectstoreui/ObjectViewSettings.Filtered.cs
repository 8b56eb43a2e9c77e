namespace calnera.visionui
{
    public partial struct ObjectViewSettings
    {
        /// <summary>The shown objects are narrowed by a primary filter.</summary>
        public bool Filtered => Primary != null;
    }
}
