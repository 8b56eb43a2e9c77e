/*
 * Quick color setup choices: None, Gray, three color orders, Custom, Dye or Palette.
 */
namespace Zenlelio.Micro.Imaging.View {
    public enum QuickColorSetupMode
    {
        None,
        Gray,
        BGR,
        GRB,
        RGB,
        Custom,
        Dye,
        Palette,
    }
}
