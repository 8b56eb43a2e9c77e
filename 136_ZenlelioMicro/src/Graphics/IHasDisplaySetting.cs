/*
 * Display-setting hooks per owner view model: update, prevent rendering, forget the owner, and
 * read document metadata.
 */
using global::Zenlelio.Micro.Imaging.View;
using global::Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Graphics
{
	public interface IHasDisplaySetting
	{
		void UpdateDisplaySetting(object ownerViewModel, DisplaySetting displaySetting);

		void PreventRender();

		void ForgetOwnerViewModel(object ownerViewModel);

		void ExtractDocumentMetadata(ImageMetadataStore metadata);
	}
}
