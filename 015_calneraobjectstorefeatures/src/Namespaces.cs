// Namespaces the feature files import; their types live in the namespaces beside them.
namespace calnera.objectstore.analysis { }
namespace calnera.objectstore.annotations { }
namespace ObjectStore.Abstractions.SupportPoco { }
namespace Units { }
namespace NCalc.Domain { }
