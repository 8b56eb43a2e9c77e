// Namespaces of libraries outside the tree (the in-process Python bridge, the older object store
// scripting assemblies) that the operation files import but take no types from.
namespace ObjectStore { }
namespace ObjectStore.Scripting { }
namespace ObjectStore.Viewer { }
namespace TeltaTec.CS { }
namespace calnera.core { }
namespace calnera.analysis.dotnetpython.interop { }
namespace calnera.broker.python.api.standard.pythonnet3 { }
