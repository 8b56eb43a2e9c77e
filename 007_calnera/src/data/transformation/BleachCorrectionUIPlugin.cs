/*
 * Plugin entry point that hands itself out as its extension object and registers the
 * bleach-correction action behind a data-availability enabler.
 */
using calnera.browser;
using calnera.browser.runtime;
using calnera.data.transformation.action;

namespace calnera.data.transformation
{
  /// <summary>Plugin to add bleach correction</summary>
  public class BleachCorrectionUIPlugin : IPlugin, IActionProvider
  {
    /// <summary>
    /// Ignores extensionPointId, so the same instance serves every extension point, including the
    /// action provider role.
    /// </summary>
    object IPlugin.getExtensionObject(string extensionPointId)
    {
      return this;
    }

    #region IActionProvider impl

    void IActionProvider.registerActions(ActionManager actionManager)
    {
      // The enabler gets the Scope data-type flag and the DataAvailable state flag.
      actionManager.addAction(new ShowBleachCorrectionAction(), new DataAvailableActionEnabler(UIContributionValidator.DataTypeFlags.Scope, UIContributionValidator.StateFlags.DataAvailable));
    }

    #endregion
  }
}
