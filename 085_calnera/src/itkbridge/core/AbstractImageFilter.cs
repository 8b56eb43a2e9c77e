using System;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using calnera.itkadapter;
using calnera.ImageAbstraction;
using calnera.browser.filter;
using calnera.browser;
using System.Collections.Generic;

namespace calnera.itkbridge.core {
	internal abstract partial class AbstractImageFilter : calnera.browser.filter.Filter, TiledFilter, INotifyRegionModified {

		public AbstractImageFilter()
		{
			m_filterRegionSources = new System.Collections.Generic.List<IntPtr>();
		}

    ///
    /// <summary>
    /// By default, filters which are configured to work inplaced use a intermediate buffer and
    /// perform copy filtering. In case of large images, this might be a considerable amount
    /// of memory (especially if used in batch-mode).
    /// The border strategy check is a powerful possibility to check, if we need a copy
    /// filtering or in place filter apply.
    /// </summary>
    ///
    public bool ForceInplaceBorderStrategy {
      set {
        m_forceInplaceBorderStrategy = value;
      }

      get {
      	return m_forceInplaceBorderStrategy;
      }
    }

    /// <summary>
    /// Forcing the border strategy makes the filter in place even when source and output differ.
    /// </summary>
    public bool InplaceFiltering {
    	get {
    		// Reads element 0 of both lists, so at least one source and one output must be
    		// connected first.
    		return ForceInplaceBorderStrategy || m_sources[0] == m_outputs[0];
    	}
    }

    // Overridden 
    public sealed override uint getNumSources()
    {
      return 1;
    }

    // Overridden 
    public sealed override uint getNumOutputs()
    {
      return 1;
    }

    // Overridden
    ///
    /// <summary>
    /// Forwards the command to the filter implementation!
    /// </summary>
    ///
    public sealed override void run(calnera.ImageAbstraction.IProgressMonitor monitor) {
			// The choice is made on each run, so changing ForceInplaceBorderStrategy or the
			// connections affects the next run.
			if (InplaceFiltering) {
				runInplace(monitor);
			} else {
				runOrninary(monitor);
			}
    }

    void INotifyRegionModified.RegionModified(int x, int y, int width, int height) {
			// Tiles report changes in output coordinates, passed on with the output's frame and
			// plane.
			m_outputs[0].Source.RegionModified(new System.Drawing.Rectangle(x, y, width, height), m_outputs[0].Frame, m_outputs[0].Plane);
		}

    protected abstract unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension);
    
    private bool m_forceInplaceBorderStrategy;
		public ImageAbstraction.PixelSize Spacing { 
			get { return m_outputs[0].Source.PixelSize; }
		}
    private System.Collections.Generic.List<IntPtr> m_filterRegionSources;
  }
}
