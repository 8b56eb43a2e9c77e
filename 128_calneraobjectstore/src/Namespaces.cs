// Namespaces the files import whose classes the tree does not hold; the files use nothing from them.
namespace calnera.objectstore.internals { }
namespace calnera.objectstore.attributes { }
namespace calnera.objectstore.common { }
namespace calnera.objectstore.Shared { }
namespace calnera.objectstore.trace.analyzer { }
namespace calnera.objectstore.trace.io { }
namespace calnera.objectstore.common.system { }
