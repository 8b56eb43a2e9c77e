// Namespaces the files import; the files use nothing from them.
namespace BrowserUI { }
