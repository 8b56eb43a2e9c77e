/*
 * Collects tool models from property view models, points viewer-context-aware tools at the active
 * viewer context, and raises IsToolActiveChanged on every IsActive change of a tool it holds.
 * Tools are added or removed either directly or by scanning objects for PropertyModelBase items
 * with a non-null Tools array. Disposal detaches from the viewer manager and deactivates every
 * tool. It then detaches each tool, disposes those that implement IDisposable and empties the
 * list.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using calnera.analysis.ui.wpf.tools;
using calnera.browser;
using static calnera.BrowserUI;


namespace calnera.analysis.ui.wpf.adapters
{
    public class ToolsAdapter : IDisposable, IToolsViewModel
    {
        #region Construction and disposal

        public ToolsAdapter()
        {
            BrowserUI.ViewerManager.ViewerContextActivated += UpdateContext;
            UpdateContext(BrowserUI.ViewerManager.getActiveViewerContext());
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    BrowserUI.ViewerManager.ViewerContextActivated -= UpdateContext;
                    // Tools are deactivated while their handlers are still attached, so listeners
                    // get IsToolActiveChanged for each tool that switches off.
                    DeactivateTools();
                    foreach (var tool in m_tools)
                    {
                        tool.PropertyChanged -= Tool_PropertyChanged;

                        (tool as IDisposable)?.Dispose();
                    }
                    m_tools.Clear();
                }

                m_isDisposed = true;
            }
        }


        #endregion
        #region public members

        public event EventHandler IsToolActiveChanged;

        #endregion

        #region protected members

        private bool m_isDisposed;

        /// <summary>
        /// AddRange does not check for duplicates, and List.Remove drops only the first match, so a
        /// tool added twice needs two removals.
        /// </summary>
        private List<IToolModel> m_tools = [];

        #endregion

        #region public properties

        public bool IsToolActive
        {
            // The value is recalculated on each read, so it is current whenever
            // IsToolActiveChanged fires.
            get => m_tools.Any(tool => tool.IsActive);
        }

        #endregion


        public void AddTools(IEnumerable<object> properties)
        {
            foreach (PropertyModelBase viewModel in properties
                 .OfType<PropertyModelBase>()
                 .Where(p => null != p.Tools))
            {
                AddTools(viewModel.Tools);
            }
        }

        public void AddTools(IToolModel[] tools)
        {
            m_tools.AddRange(tools);
            // Pushes the active viewer context to all context-aware tools, including the ones just
            // added.
            UpdateContext(BrowserUI.ViewerManager.getActiveViewerContext());

            foreach (var tool in tools)
            {
                tool.PropertyChanged += Tool_PropertyChanged;
            }
        }

        public void RemoveTools(IEnumerable<object> properties)
        {
            foreach (PropertyModelBase viewModel in properties
                 .OfType<PropertyModelBase>()
                 .Where(p => null != p.Tools))
            {
                RemoveTools(viewModel.Tools);
            }
        }

        /// <summary>
        /// Removed tools are detached but not deactivated, and they keep the viewer context they
        /// were last given.
        /// </summary>
        public void RemoveTools(IToolModel[] tools)
        {
            foreach (var tool in tools)
            {
                tool.PropertyChanged -= Tool_PropertyChanged;
            }

            foreach (var tool in tools)
            {
                m_tools.Remove(tool);
            }
        }

        private void UpdateContext(ViewerContext viewerContext)
        {
            foreach (var tool in m_tools.OfType<IViewerContextAwareToolModel>())
            {
                tool.Context = viewerContext;
            }
        }

        public void DeactivateTools()
        {
            foreach (var tool in m_tools)
            {
                tool.IsActive = false;
            }
        }

        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Fires for both activation and deactivation; listeners read IsToolActive to learn the
            // result.
            if(e.PropertyName.Equals("IsActive")) IsToolActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
