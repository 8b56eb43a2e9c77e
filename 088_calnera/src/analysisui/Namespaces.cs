// Namespaces that files of the analysis UI import but take no types from (the older TeltaTec core
// library, the host's analysis namespace).
namespace TeltaTec.CS { }
namespace calnera.browser.analysis { }
