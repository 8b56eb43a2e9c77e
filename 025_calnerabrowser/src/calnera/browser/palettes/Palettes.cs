using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using calnera.browser.runtime;

namespace calnera.browser
{
    /// <summary>
    /// A palette a plug-in contributes: its id, label and category; running it shows the palette.
    /// </summary>
    public abstract class PanelDescriptor : UIContributionInfo
    {
        /// <summary>The palette group it is listed under.</summary>
        public string Category { get; set; }

        public bool CanResize { get; set; }

        /// <summary>Creates the palette's content for one window.</summary>
        public abstract PanelAdapter CreatePanelAdapter();

        public override void Run(ViewerContext viewerContext, object userData)
        {
            BrowserUI.PaletteManager.showPalette(id);
        }
    }

    /// <summary>
    /// The content of an open palette: its control and the viewer context it follows.
    /// </summary>
    public abstract class PanelAdapter : IDisposable
    {
        protected PanelAdapter(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public int HelpId { get; set; }

        public abstract FrameworkElement GetControl();

        /// <summary>Called when the active viewer context changes (null: none).</summary>
        public virtual void SetViewerContext(ViewerContext viewerContext)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A plug-in's extension object that contributes palettes.
    /// </summary>
    public interface IPaletteProvider
    {
        void registerPalettes(PaletteManager paletteManager);
    }


    /// <summary>
    /// A panel shown beside a viewer, following its sub-viewer.
    /// </summary>
    public partial interface IViewPanel
    {
        void SubViewChanged(ViewerContext newSubViewer);

        /// <summary>Closes the panel; returns false when it refuses (unless forced).</summary>
        bool Close(bool force);
    }

    public abstract partial class ViewPanelDescriptor
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public abstract IViewPanel CreateViewPanel(ViewerContext viewerContext);
    }

    /// <summary>
    /// A plug-in's extension object that contributes view panels.
    /// </summary>
    public interface IViewPanelProvider
    {
        void registerViewPanels(ViewPanelRegistry registry);
    }

    /// <summary>The view panels the plug-ins registered, by id.</summary>
    public class ViewPanelRegistry
    {
        private readonly List<ViewPanelDescriptor> m_panels = new List<ViewPanelDescriptor>();

        public void registerPanel(ViewPanelDescriptor panel)
        {
            m_panels.RemoveAll(p => p.Id == panel.Id);
            m_panels.Add(panel);
        }

        public ViewPanelDescriptor getPanel(string id)
        {
            return m_panels.FirstOrDefault(p => p.Id == id);
        }

        public IList<ViewPanelDescriptor> getPanels()
        {
            return m_panels.ToList();
        }
    }
}

namespace calnera.browser.runtime
{
    /// <summary>
    /// The palettes the plug-ins registered; shows one on request through the window that hosts
    /// palettes.
    /// </summary>
    public class PaletteManager
    {
        private readonly List<PanelDescriptor> m_panels = new List<PanelDescriptor>();

        public void RegisterPanel(PanelDescriptor panel)
        {
            m_panels.RemoveAll(p => p.id == panel.id);
            m_panels.Add(panel);
        }

        public IList<PanelDescriptor> getPanels()
        {
            return m_panels.ToList();
        }

        public PanelDescriptor getPanel(string id)
        {
            return m_panels.FirstOrDefault(p => p.id == id);
        }

        /// <summary>Raised by <see cref="showPalette"/> with the palette to show.</summary>
        public event EventHandler<PanelDescriptor> PaletteRequested;

        /// <summary>Shows the palette with the id; returns false when none is registered.</summary>
        public bool showPalette(string id)
        {
            PanelDescriptor panel = getPanel(id);
            if (panel == null)
                return false;
            PaletteRequested?.Invoke(this, panel);
            return true;
        }
    }
}
