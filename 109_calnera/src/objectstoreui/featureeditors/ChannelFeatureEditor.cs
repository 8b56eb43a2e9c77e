/*
 * Lets the user create and inspect channel features through modal dialogs, for any factory that
 * implements IChannelFeatureDescriptorFactory. To create one, it gathers the channels already used
 * by registered descriptors of the same factory and hands them to the dialog. On OK it wraps the
 * chosen channel in a ChannelFeatureParameter, has the request's factory build the descriptor from
 * that JSON, and writes the feature and its selected values back into the request. Viewing shows a
 * read-only dialog and does nothing for descriptors that are not channel descriptors.
 */
using calnera.objectstore.features;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    internal class ChannelFeatureEditor : IFeatureEditor, IFeatureViewer
    {
        /// <summary>
        /// Shared instance; the private constructor keeps this the only one.
        /// </summary>
        public static readonly ChannelFeatureEditor Instance = new ChannelFeatureEditor();

        private ChannelFeatureEditor() { }

        #region IFeatureEditor Member

        bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory is IChannelFeatureDescriptorFactory;
        }

        void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
        {
            // LINQ defers this query, so the registry's Features are read only when the sequence
            // is enumerated.
            var channels = FeatureRegistry.Instance.Features
                .OfType<IChannelFeatureDescriptor<IFeature>>()
                .Where(x => x.FactoryID == request.Factory.FactoryID)
                .Select(x => x.Channel);

            ChannelFeatureDialog dlg = new ChannelFeatureDialog(request.Factory);
            dlg.SetExistingChannels(channels);
            if (dlg.ShowDialog(request.Owner) == DialogResult.OK)
            {
                var parameter = new ChannelFeatureParameter()
                {
                    Channel = dlg.FeatureChannel,
                };
                // The id and name are passed as null here, whereas the other editors pass a new
                // Guid and a name.
                request.Feature = request.Factory.CreateFromJson(null, null, parameter.ToJSON(), "3.1");
                // On Cancel, request.Feature and request.SelectedValues keep whatever they held
                // before.
                request.SelectedValues = dlg.GetValueAsFeatureItems(request.Feature);
            }
        }

        #endregion

        #region IFeatureViewer Member

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory is IChannelFeatureDescriptorFactory;
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            IChannelFeatureDescriptor<IFeature> descr = featureDescriptor as IChannelFeatureDescriptor<IFeature>;
            // Descriptors from a matching factory that lack the channel interface are ignored with
            // no message.
            if (descr == null)
                return;
            ViewChannelFeatureDialog dlg = new ViewChannelFeatureDialog(featureDescriptor.Name, descr.Channel);
            dlg.ShowDialog(owner);
        }

        #endregion
    }
}
