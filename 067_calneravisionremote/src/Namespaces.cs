// Namespaces that files of the remote API import but take no types from.
namespace calnera.browser.ui.propertyedit { }
namespace calnera.browser.ui.docking { }
namespace calnera.browser.documents.image { }
