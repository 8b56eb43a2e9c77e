namespace calnera.browser
{
    public partial class ViewerContext
    {
        private IDrawObjectsApp m_drawObjectsApp;

        /// <summary>The app the draw tool paints for in this viewer, or null for plain object drawing.</summary>
        public IDrawObjectsApp GetDrawObjectsApp() => m_drawObjectsApp;

        public void SetDrawObjectsApp(IDrawObjectsApp app)
        {
            m_drawObjectsApp = app;
        }
    }
}
