// Namespaces the export files import; their classes are left out for now or use nothing from them.
namespace calnera.objectstore.features.export { }
