// Namespaces the edit files import; the files use nothing from them.
namespace calnera.objectstore.utils { }
namespace calnera.objectstore.commands.utils { }
namespace calnera.objectstore.collections { }
