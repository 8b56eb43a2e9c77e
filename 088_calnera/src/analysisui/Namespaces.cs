// Namespaces that files of the analysis UI import but take no types from (the older TeltaTec core
// library, namespaces of the host and the analysis engine that hold nothing these files use).
namespace TeltaTec.CS { }
namespace calnera.browser.analysis { }
namespace calnera.analysis.ui.wpf { }
namespace calnera.core { }
