/*
 * Singleton editor and viewer for texture-2D features, accepting only
 * Texture2DFeatureDescriptorFactory. Creating passes every registered Texture2DFeatureDescriptor
 * to the dialog, which uses them for the default channel and the duplicate check. On OK it packs
 * channel, size and normalize into a TextureFeatureParameter, serializes it to JSON and has the
 * request's factory build the descriptor. Viewing shows a texture descriptor's values in a
 * read-only dialog.
 */
using System;
using System.Linq;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
	internal class Texture2DFeatureEditor : IFeatureEditor, IFeatureViewer
	{
		public static readonly Texture2DFeatureEditor Instance = new Texture2DFeatureEditor();

		private Texture2DFeatureEditor()
		{
		}

		#region IFeatureEditor implementation

		bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
		{
            return factory is Texture2DFeatureDescriptorFactory;
        }

		void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
		{
            // Lazy query; SetExistingFeatures copies it into an array when called, so later
            // registry changes do not affect the open dialog.
            var descriptors = FeatureRegistry.Instance.Features.OfType<Texture2DFeatureDescriptor>();

            var dlg = new Texture2DFeatureDialog(request.Factory);
            dlg.SetExistingFeatures(descriptors);
            if (dlg.ShowDialog(request.Owner) == System.Windows.Forms.DialogResult.OK)
			{
				// Channel is already 0-based here; the dialog's getter removed the display offset.
				var parameter = new TextureFeatureParameter()
				{
					Channel = dlg.FeatureChannel,
					Size = dlg.FeatureSize,
					Normalize = dlg.FeatureNormalize
				};

				// The JSON parameter is the only input to the factory taken from the dialog.
				request.Feature = request.Factory.CreateFromJson(null, null, parameter.ToJSON(), "3.1");
				// The selected values are built against the newly created feature, so this must
				// follow the assignment above.
				request.SelectedValues = dlg.GetValueAsFeatureItems(request.Feature);
			}
		}

		#endregion

		#region IFeatureViewer implementation

		bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
		{
			return factory is Texture2DFeatureDescriptorFactory;
		}

		void IFeatureViewer.ViewFeature(System.Windows.Forms.IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
		{
			var texture2DDescriptor = featureDescriptor as Texture2DFeatureDescriptor;
			// Descriptors of other types are ignored without showing anything.
			if (texture2DDescriptor == null)
			{
				return;
			}
			var dlg = new ViewTexture2DFeatureDialog(featureDescriptor.Name, texture2DDescriptor.Channel, texture2DDescriptor.Size, texture2DDescriptor.Normalize);
			dlg.ShowDialog(owner);
		}

		#endregion
	}
}
