using calnera.browser;
using calnera.browser.legends;
using calnera.eve;
using calnera.eve.model;
using calnera.ImageAbstraction;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Service responsible for all UI-related operations in the 4D viewer including:
    /// 
    /// The service owns the single shared <see cref="UIImage"/> object pool on
    /// <see cref="EveModel.RenderSettings.UI"/>. All UI image elements (legend,
    /// progress bars, scale panel, pin markers, navigation button) are
    /// registered on this pool via <see cref="AddElement"/>.
    /// </summary>
    internal class UIService : ServiceBase
    {
        private readonly Dictionary<Bitmap, UIImage> m_figureMap = new Dictionary<Bitmap, UIImage>();

        public UIService(EveViewerModel viewModel)
            : base(viewModel)
        {
            // The cached flag starts from the context's stored visibility so the first
            // SetLegendVisibility compares against real state.
            m_isLegendVisible = BrowserUI.LegendsManager.GetLegendVisibility(m_viewerModel.ViewerContext);
        }

        private LegendDescriptor GetLegend()
        {
            // A missing active legend is created from the current document and scope, never left
            // null.
            LegendDescriptor legend = BrowserUI.LegendsManager.GetActiveLegend(m_viewerModel.ViewerContext);
            if (legend == null)
            {
                var document = ((calnera.browser.ViewModel)m_viewerModel).getDocument();
                var image5D = m_viewerModel.getScope();
                legend = BrowserUI.LegendsManager.CreateLegend(document, image5D);
            }
            return legend;
        }

        /// <summary>
        /// Called when the scope changes.
        /// </summary>
        public void OnScopeChanged()
        {
            var document = ((calnera.browser.ViewModel)m_viewerModel).getDocument();
            IImage5D image5D = m_viewerModel.getScope();

            if (image5D == null || document == null)
            {
                return;
            }
            bool isLegendVisible = BrowserUI.LegendsManager.LoadLegendVisibility(image5D, document);
            // A change goes through SetLegendVisibility so the cached flag stays in step; an
            // unchanged visible legend is still reactivated for the new scope.
            if (isLegendVisible != m_isLegendVisible)
            {
                SetLegendVisibility(isLegendVisible);
            }
            else if (isLegendVisible)
            {
                LegendDescriptor legend = GetLegend();
                BrowserUI.LegendsManager.ActivateLegend(m_viewerModel.ViewerContext, legend);
                BrowserUI.LegendsManager.SetLegendVisibility(m_viewerModel.ViewerContext, isLegendVisible);
            }
        }

        /// <summary>
        /// Registers a bitmap UI element (e.g. legend, progress bar, pin) with the shared
        /// UI image object pool and renders it on the 3D scene.
        /// </summary>
        /// <param name="figure">The bitmap to add as a UI image.</param>
        public void AddElement(Bitmap figure)
        {
            UIImage uiImage = UIImage.FromBitmap(figure);
            // Dictionary.Add throws if the same bitmap is registered twice; remove it first to
            // re-add.
            m_figureMap.Add(figure, uiImage);
            EveModel.RenderSettings.UI.addUIElement(uiImage);
        }

        /// <summary>
        /// Gets the <see cref="UIImage"/> associated with a bitmap figure, or null.
        /// </summary>
        public UIImage GetUIImageForFigure(Bitmap figure)
        {
            if (figure == null || !m_figureMap.TryGetValue(figure, out UIImage value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Gets the current client rendering size.
        /// </summary>
        public Size GetClientSize()
        {
            if (m_viewerModel.InternalModel == null)
            {
                // A 10x10 placeholder size avoids a zero size before a model exists.
                return new Size(10, 10);
            }
            return new Size(m_viewerModel.InternalModel.RenderSettings.RenderWidth,
                           m_viewerModel.InternalModel.RenderSettings.RenderHeight);
        }

        /// <summary>
        /// Forces a 3D scene redraw by raising an update event.
        /// </summary>
        public void Refresh()
        {
            if (EveModel == null) return;
            // This raises directly and ignores SuspendUpdate and any pending batch.
            EveModel.RaiseModelChanges(EveModelChanges.UI);
        }

        /// <summary>
        /// Unregisters a bitmap UI element from the shared UI image pool.
        /// </summary>
        public void RemoveElement(Bitmap figure)
        {
            if (EveModel == null || figure == null || !m_figureMap.TryGetValue(figure, out UIImage value))
            {
                return;
            }
            // The bitmap is dropped from the map before the pool so lookups stop finding it even
            // if removal from the pool throws.
            m_figureMap.Remove(figure);
            EveModel.RenderSettings.UI.removeUIElement(value);
        }

        /// <summary>
        /// Sets the center position of a UI image element.
        /// </summary>
        public void SetElementPosition(Bitmap figure, float x, float y)
        {
            if (figure == null || !m_figureMap.TryGetValue(figure, out UIImage value))
            {
                return;
            }
            value.CenterPosition = new PointF(x, y);
        }

        /// <summary>
        /// Sets the visibility of a UI image element.
        /// </summary>
        public void SetElementVisibility(Bitmap figure, bool visibility)
        {
            if (figure == null || !m_figureMap.TryGetValue(figure, out UIImage value))
            {
                return;
            }
            value.Visible = visibility;
        }
		
        

        #region Legend Services
        /// <summary>
        /// Updates the legend display with current channel information.
        /// </summary>
        public void UpdateLegend()
        {
            m_viewerModel.UpdateLegend();
        }

        private bool m_isLegendVisible;
        /// <summary>
        /// Gets the current legend visibility state.
        /// </summary>
        public bool IsLegendVisible => m_isLegendVisible;

        /// <summary>
        /// Sets the legend visibility state.
        /// </summary>
        public void SetLegendVisibility(bool value, bool isLegendTemporary = false)
        {
            // Repeated calls with the same value are ignored, including a change only to
            // isLegendTemporary.
            if (m_isLegendVisible == value)
            {
                return;
            }
            
            m_isLegendVisible = value;
            if (value)
            {
                LegendDescriptor legend = GetLegend();
                BrowserUI.LegendsManager.ActivateLegend(m_viewerModel.ViewerContext, legend);
            }

            // Hiding does not deactivate the legend; only visibility is switched off.
            BrowserUI.LegendsManager.SetLegendVisibility(m_viewerModel.ViewerContext, value, isLegendTemporary);
        }
        #endregion
    }
}
