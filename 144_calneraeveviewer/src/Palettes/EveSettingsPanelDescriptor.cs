/*
 * Describes the lighting and projection palette to the browser panel system with a fixed id,
 * label, category and two-size icon, and creates an EveSettingsAdapter bound to that id.
 */
using calnera.browser;
using BrowserControls;

namespace calnera.eveviewer.Palettes
{
	class EveSettingsPanelDescriptor : PanelDescriptor
	{
		#region Constructors (1)

		public EveSettingsPanelDescriptor()
		{
			this.id = "eveviewer.palette.light_projection";
			this.label = "4D Lighting & Projection";
			this.Category = "4D Viewer";
			this.image = new MultiresolutionImage(
				calnera.eveviewer.Properties.Resources.lighting_icon_16,
				calnera.eveviewer.Properties.Resources.lighting_icon_32);
		}

		#endregion Constructors

		#region Methods (1)

		// Public Methods (1) 

		public override PanelAdapter CreatePanelAdapter()
		{
			return new EveSettingsAdapter(this.id);
		}

		#endregion Methods
	}
}
