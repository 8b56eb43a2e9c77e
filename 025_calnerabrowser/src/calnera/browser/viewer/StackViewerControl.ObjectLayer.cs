using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using calnera.browser.drawing;
using calnera.browser.runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
    public partial class StackViewerControl
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StackViewerControl));

        private ViewSelection m_selection;

        /// <summary>
        /// Fills the object layer with the figures of the stored objects, traces and tracks of the
        /// shown plane and time point (those the view model's object settings show), as the figure
        /// provider a plug-in registers makes them for the shown part of the stack in the view's
        /// zoom and offset; lower z-indices first. The figures of the view's selected objects are
        /// selected. The layers are painted over the plane.
        /// </summary>
        private void updateObjectLayer()
        {
            StackViewModel model = m_viewerContext.getStackViewModel();
            watchSelection(model?.getViewSelection());
            List<ObjectFigure> figures = new List<ObjectFigure>();
            IObjectFigureProvider provider = ExtensionHelper.HostExtensionProvider.GetService<IObjectFigureProvider>();
            if (provider != null && model?.getDocument() != null && model.getScope() != null && model.ObjectSettings.ShowObjects)
            {
                ImageStackLocation shown = model.TransformViewerRectangle(new Rectangle(Point.Empty, m_canvas.ClientSize));
                try
                {
                    if (shown.IsValid)
                        figures.AddRange(provider.LoadFigures(model, shown.Bounds, CancellationToken.None));
                }
                catch (Exception ex)
                {
                    Log.Error("Could not load the objects' figures", ex);
                }
            }
            ObjectLayer layer = m_layeredPane.getObjectLayer();
            layer.removeAll();
            foreach (ObjectFigure figure in figures.OrderBy(f => f.ZIndex))
                layer.add(figure);
            updateSelectedFigures();
        }

        /// <summary>Follows the selection of the view model shown.</summary>
        private void watchSelection(ViewSelection selection)
        {
            if (ReferenceEquals(selection, m_selection))
                return;
            if (m_selection != null)
                m_selection.ViewSelectionChanged -= onViewSelectionChanged;
            m_selection = selection;
            if (m_selection != null)
                m_selection.ViewSelectionChanged += onViewSelectionChanged;
        }

        private void onViewSelectionChanged(ViewSelection sender, ViewSelectionEventArgs e)
        {
            BrowserUI.RunUI(updateSelectedFigures);
        }

        /// <summary>The figures of the selected objects are selected, the others not.</summary>
        private void updateSelectedFigures()
        {
            ObjectLayer layer = m_layeredPane.getObjectLayer();
            HashSet<long> selected = m_selection == null ? new HashSet<long>() : m_selection.ToSet();
            foreach (ObjectFigure figure in layer.FindAll(f => true))
                figure.Selected = selected.Contains(figure.ObjectId);
            layer.update();
        }
    }
}
