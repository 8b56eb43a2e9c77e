/*
 * Wraps a core Extent so it can be passed to Python as calnera_operation.Extent, and hands back
 * that same instance when the scripting layer unwraps it.
 */
using System;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using ObjectStore.Viewer;
using TeltaTec.Scripting;
using String = System.String;

namespace calnera.analysis.operations.python
{
    [ScriptingTypeAttribute("calnera_operation.Extent")]
    [ScriptingDoc("TODO: describe this class")]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingTypeWrapper(typeof(calnera.analysis.core.Extent))]
    public class PyExtent : IScriptingTypeWrapper
    {
        private calnera.analysis.core.Extent m_extent;

        [ScriptingIgnore]
        public PyExtent(calnera.analysis.core.Extent extend)
        {
            m_extent = extend;
        }

        #region IScriptingTypeWrapper implemenation

        /// <summary>
        /// Both accessors are empty, so subscribers are never stored and this wrapper never signals
        /// that it is stale.
        /// </summary>
        event Action<IScriptingTypeWrapper> IScriptingTypeWrapper.InvalidateWrapper
        {
            [ScriptingIgnore]
            add { }

            [ScriptingIgnore]
            remove { }
        }

        [ScriptingIgnore]
        object IScriptingTypeWrapper.Unwrap()
        {
            // Returns the exact Extent reference given to the constructor.
            return m_extent;
        }
        #endregion
    }
}
