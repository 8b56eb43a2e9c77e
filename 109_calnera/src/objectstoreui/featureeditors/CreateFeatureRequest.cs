/*
 * Carries one feature-creation call between the caller and an editor. The caller supplies the
 * owner window, the factory and optional preset Properties; the editor writes Feature and
 * SelectedValues back. The class also lists tag names from the object store for tag pickers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.features;
using System.Windows.Forms;
using calnera.objectstoreui.features;

namespace calnera.objectstoreui.featureeditors
{
    public partial class CreateFeatureRequest
    {
        /// <summary>
        /// May be null; GetExistingTags then returns an empty array.
        /// </summary>
        IObjectStoreFactory m_factory;
        public IWin32Window Owner;
        public IFeatureDescriptorFactory<IFeature> Factory;

        public ICustomFeatureDescriptor<IFeature> Feature;
        public List<FeatureItem> SelectedValues;
        public Dictionary<string, Object> Properties;

        internal CreateFeatureRequest(IObjectStoreFactory factory)
        {
            m_factory = factory;
            Properties = new Dictionary<string, object>();
        }

        public string[] GetExistingTags()
        {
            if (m_factory != null)
                using (var commands = m_factory.CreateCommands())
                    return commands.GetTagsWithObjects().Select(tag => tag.Name).Distinct().ToArray();
            return new string[] { };
        }

        public T GetProperty<T>(string propertyName)
            where T : class
        {
            // A null dictionary, a missing key and a value of another type each give null.
            if (Properties == null)
                return null;
            object result;
            if (Properties.TryGetValue(propertyName, out result))
                return result as T;
            return default(T);
        }
    }
}
