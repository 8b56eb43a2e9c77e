/*
 * Two plugin classes that contribute data-transformation features to the browser runtime. Each
 * returns itself as its extension object, so one instance answers the plugin, action-provider and
 * transformation-provider roles. DataTransformationUI adds the gallery and rotate-stack actions
 * and registers a fixed set of transformation descriptors. DriftCorrectionPlugin adds the
 * drift-correction action, its descriptor and a toolbar entry. The actions added through
 * registerActions are gated on an open document; the toolbar entry is gated on a selection.
 */
using calnera.browser;
using calnera.browser.runtime;

using calnera.data.transformation.action;
using calnera.data.transformation.general;
using calnera.data.transformation.geometry;

namespace calnera.data.transformation
{
  /*
   * DataTransformation UI Part
   * Creates new IO_DataTransformation from Existing IO_ DataSources.
   * */

  //--------------------------------------------------------------

  /// <summary>The main plugin class</summary>
  [PluginFeature(PluginFeatures.APP_IMAGE)]
  public class DataTransformationUI : IPlugin, IActionProvider, IDataTransformationProvider
  {
    /// <summary>
    /// extensionPointId is not checked; every request gets this object.
    /// </summary>
    object IPlugin.getExtensionObject(string extensionPointId)
    {
      return this;
    }

    #region IActionProvider impl

    void IActionProvider.registerActions(ActionManager actionManager)
    {
      // Both actions use DocumentAvailableActionEnabler, so their enabled state follows whether a
      // document is available, not the data inside it.
      actionManager.addAction(new ShowDataTransformationGalleryAction(), new DocumentAvailableActionEnabler());
      actionManager.addAction(new  RotateStackAction(), new DocumentAvailableActionEnabler());
    }

    #endregion

    #region IDataTransformationProvider implementation

    /// <summary>
    /// Descriptors are grouped by the category comments below; this method only hands each new
    /// descriptor instance to the registry.
    /// </summary>
    void IDataTransformationProvider.registerDataTransformation(DataTransformationRegistry registry)
    {
      // Color
      registry.registerDataTransformation(new ColorTransferTransformationDescriptor());

      // General
      registry.registerDataTransformation(new CropTransformationDescriptor());
      // General category: crop and exchange descriptors.
      registry.registerDataTransformation(new ExchangeTransformationDescriptor());

      // Geometry
      registry.registerDataTransformation(new DataFlippingDescriptor());
      // Geometry category holds six descriptors, from flipping through perspective.
      registry.registerDataTransformation(new ResampleTransformationDescriptor());
      registry.registerDataTransformation(new FreeDataRotationDescriptor());
      registry.registerDataTransformation(new ChannelShiftDescriptor());
      registry.registerDataTransformation(new FreeDataShearingDescriptor());
      registry.registerDataTransformation(new PerspectiveTransformationDescriptor());
    }
    #endregion
  }

  //--------------------------------------------------------------

  /// <summary>Implements the plugin class for the DriftCorrection UI</summary>
  [PluginFeature(PluginFeatures.APP_IMAGE)]
  [PluginFeature(PluginFeatures.APP_ANALYSIS)]
  public class DriftCorrectionPlugin: IPlugin, IActionProvider, IDataTransformationProvider, browser.menus.IMenuToolbarProvider
  {
    /// <summary>
    /// Returns this regardless of extensionPointId, as DataTransformationUI does.
    /// </summary>
    object IPlugin.getExtensionObject(string extensionPointId)
    {
      return this;
    }

    #region IActionProvider implementation

    void IActionProvider.registerActions(ActionManager actionManager)
    {
      // The main action list entry is gated on document availability, unlike the toolbar entry
      // below, which needs a selection.
      actionManager.addAction(new DriftCorrectionAction(), new DocumentAvailableActionEnabler());
    }
    #endregion

    #region IDataTransformationProvider implementation

    void IDataTransformationProvider.registerDataTransformation(DataTransformationRegistry registry)
    {
      // Registered here so drift correction is offered only when this plugin is loaded, separately
      // from DataTransformationUI's set.
      registry.registerDataTransformation(new DriftCorrectionTransformationDescriptor());
    }

    #endregion
    #region IMenuToolbarProvider Member

    /// <summary>
    /// Method to register <see cref="calnera.browser.menus.IMenuToolbarEntry"/> entries to <see cref="calnera.browser.menus.IMenuToolbarRegistry"/>
    /// </summary>
    /// <remarks>
    /// Description: Method is being called during plugin load<BR/>
    /// </remarks>
    /// <param name="menuToolbarRegistry">The <see cref="calnera.browser.menus.IMenuToolbarRegistry"/></param>
    void browser.menus.IMenuToolbarProvider.RegisterMenuToolbarEntries(browser.menus.IMenuToolbarRegistry menuToolbarRegistry)
    {
      // The entry is placed at the "context.objects.dialog" location under the "tracks" group.
      browser.menus.MenuToolbarLocation toolbarLocation = new browser.menus.MenuToolbarLocation("context.objects.dialog", "tracks");

      // A separate DriftCorrectionAction instance is created for the toolbar, paired with
      // DriftCorrectionValidator and a selection-based enabler rather than the document enabler
      // used in registerActions.
      browser.menus.ActionMenuToolbarEntry driftCorrectionEntry = new browser.menus.ActionMenuToolbarEntry(new DriftCorrectionAction(), new DriftCorrectionValidator(), new browser.SelectionAvailableActionEnabler());

      menuToolbarRegistry.AddEntry(toolbarLocation, driftCorrectionEntry);
    }

    /// <summary>
    /// Method to register <see cref="calnera.browser.menus.IMenuToolbarEntry"/> managers to <see cref="calnera.browser.menus.IMenuToolbarRegistry"/>
    /// </summary>
    /// <remarks>
    /// Description: Method is being called during plugin load<BR/>
    /// </remarks>
    /// <param name="menuToolbarRegistry">The <see cref="calnera.browser.menus.IMenuToolbarRegistry"/></param>
    void browser.menus.IMenuToolbarProvider.RegisterMenuToolbarManager(browser.menus.IMenuToolbarRegistry menuToolbarRegistry)
    {
    }
    #endregion
  }
}
