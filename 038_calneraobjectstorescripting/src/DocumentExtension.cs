using calnera.ImageAbstraction;
using calnera.objectstore.features;
// using calnera.objectstore.features.commands; (not in this code base; nothing of it is used here)
using calnera.objectstore.styles;
// using calnera.Scripting.CS; (not in this code base; nothing of it is used here)
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting
{
    /// <summary>
    /// Exposes this method to scripts as an extension of the scripting type
    /// "calnera_core.Document", so scripts call it on a document object.
    /// </summary>
    [ScriptingType("calnera_core.Document")]
    class DocumentExtension
    {
        /// <summary>
        /// Scripts see this as get_store; the document parameter is the receiving document, and
        /// store_type is passed through unchecked to PyStore.
        /// </summary>
        [ScriptingName("get_store")]
        [ScriptingDoc("Returns either the document or analysis object store for the specified document and image set.@@param image_set: The image set of interest@@param store_type: The store type. It can be either of the following: calnera_objects.Store.DOCUMENT_STORE or calnera_objects.Store.ANALYSIS_STORE@@return: The specified store for the requested image set")]
        public static PyStore GetObjectStore(calnera.browser.Document document, IImage5D image_set, int store_type)
        {
            return PyStore.GetObjectStore(document, image_set, store_type);
        }
        
    }
}
