/*
 * Holds one shared extension object that registers the tile sorter's actions and command factory
 * with the browser. Each of the two actions is paired with an enabler object, and no viewer
 * factories are contributed.
 */
using calnera;
using calnera.browser;

internal class TileSorterPluginExtensions : IActionProvider, IViewerProvider
{
  public static readonly TileSorterPluginExtensions Instance = new TileSorterPluginExtensions();

  public virtual void registerActions(ActionManager actionManager)
  {
    actionManager.addAction((UIContributionInfo) new tilesorter.ShowTileSorterAction(), (UIContributionEnabler) new DataAvailableActionEnabler());
    actionManager.addAction((UIContributionInfo) new tilesorter.MarkScopeAsTileScopeAction(), (UIContributionEnabler) new DocumentAvailableActionEnabler());
    // Ties TileSorterCommandFactory to OpenTileSorterCommand.ID in the browser's global command
    // factory.
    Browser.GlobalCommandFactory.registerFactory(OpenTileSorterCommand.ID, (calnera.browser.commands.ICommandFactory) new TileSorterCommandFactory());
  }

  public virtual void registerViewerFactories(ViewerFactoryRegistry registry)
  {
  }
}
