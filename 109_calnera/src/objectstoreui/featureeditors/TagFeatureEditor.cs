/*
 * Singleton editor and viewer for tag features. Creating shows a TagFeatureDialog seeded with the
 * request's existing tags and, on OK, fills the request's feature and selected values from the
 * dialog. Viewing reads the tag from the descriptor's serialized parameter and shows it in a
 * read-only dialog. Both capability checks return false for any factory.
 */
using calnera.objectstore.features;

namespace calnera.objectstoreui.featureeditors
{
	internal class TagFeatureEditor : IFeatureEditor, IFeatureViewer
	{
		/// <summary>
		/// Single shared instance; the constructor is private.
		/// </summary>
		public static readonly TagFeatureEditor Instance = new TagFeatureEditor();

		private TagFeatureEditor()
		{
		}

		#region IFeatureEditor implementation

		bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
		{
			return false;
		}

		void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
		{
			var dlg = new TagFeatureDialog(request.Factory);
			dlg.FeatureName = request.Factory.Name;
			// The existing tags become the dialog's choices.
			var tags = request.GetExistingTags();
			dlg.SetTags(tags);
			if (dlg.ShowDialog(request.Owner) == System.Windows.Forms.DialogResult.OK)
			{
				request.Feature = CreateFeature(request.Factory, dlg.FeatureName, dlg.TagName);
				request.SelectedValues = dlg.GetValueAsFeatureItems(request.Feature);
			}
		}

		private ICustomFeatureDescriptor<IFeature> CreateFeature(IFeatureDescriptorFactory<IFeature> factory, string featureName, string tag)
		{
			return null;
		}

		#endregion

		#region IFeatureViewer implementation

		bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
		{
			return false;
		}

		void IFeatureViewer.ViewFeature(System.Windows.Forms.IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
		{
			// The tag comes back through JSON: the descriptor's serialized parameter is parsed by
			// TagFeatureParameter.
			var tag = TagFeatureParameter.FromJSON(featureDescriptor.SerializeParameter()).Tag;

			var dlg = new ViewTagFeatureDialog(featureDescriptor.Name, tag);
			dlg.ShowDialog(owner);
		}

		#endregion
	}
}
