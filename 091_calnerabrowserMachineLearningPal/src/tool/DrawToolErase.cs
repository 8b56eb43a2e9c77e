namespace calnera.browser.MachineLearningPalette.tool
{
    /// <summary>
    /// Tool class to erase checkings from sample image
    /// </summary>
    internal class DrawToolErase : DrawToolBrush
    {
        /// <summary>
        /// Reuses the brush behaviour unchanged and only switches the default mode to Remove, so
        /// strokes erase instead of add.
        /// </summary>
        public DrawToolErase(DrawToolModel model):base( model)
        {
            m_defaultMode = BrushMode.Remove;
        }
    }
}
