// Namespaces that files of the hub plug-in import but take no types from.
namespace Vision.Windows.Controls { }
namespace assetio { }
namespace ImageAbstractionCS { }
namespace OpenControl { }
