// Namespaces that files of the analysis scripting plug-in import but take no types from.
namespace calnera.analysisui.scripting { }
namespace calnera.analysis.core.common { }
