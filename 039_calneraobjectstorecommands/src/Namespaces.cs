// Namespaces the command files import; the files use nothing from them.
namespace calnera.objectstore.util { }
