// Namespaces the feature files import; the files use nothing from them.
namespace calnera.objectstore.data { }
namespace calnera.objectstore.Styles { }
namespace calnera.objectstore.vision { }
namespace calnera.units.arithmetic { }
namespace calnera.ImageAbstraction.Traces { }
namespace calnera.SegmentationEditing { }
namespace calnera.analysis { }
namespace calnera.generic { }
namespace calnera.analysis.features.neuron { }
