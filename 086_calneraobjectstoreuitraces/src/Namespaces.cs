// Namespaces the tool files import without using a type of them.
namespace calnera.objectstore.edit.exceptions { }
namespace calnera.objectstoreui.styles.lut { }
