using calnera.browser.scripting;

namespace calnera.browser
{
    public abstract partial class ViewerFactory
    {
        /// <summary>
        /// The object a script gets for a viewer of this type (calnera.Viewer or a type derived
        /// from it); viewer types without script functions of their own give the plain viewer.
        /// </summary>
        public virtual PyViewer getPythonViewerObject(Viewer viewer)
        {
            return new PyViewer();
        }
    }
}
