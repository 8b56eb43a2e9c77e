/*
 * These types let the projection viewer react to changes: ProjectionViewerModel extends the stack
 * view model, keeps a ProjectionInfo in step with the base model's scope and time point, and
 * raises ProjectionModelChanged with flags that name what changed. The flags come both from
 * overridden setters and from the current document's color, pixel-size and region events. The
 * model owns a preview ProjectionStorage in a temporary single-channel UInt8 document, and Free
 * hands that storage to ReleaseProjectionStorageJob.
 */
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using System;
using System.Runtime.CompilerServices;

namespace projection.viewer;

internal class ProjectionModelChangedEventArgs : EventArgs
{
	private ProjectionModelChanges m_changes;

	public ProjectionModelChangedEventArgs(ProjectionModelChanges changes)
	{
		m_changes = changes;
	}

	public ProjectionModelChanges Changes => m_changes;

	public bool Contains(ProjectionModelChanges changes)
	{
		// True only when every requested flag is set; with Scope|Frame stored, Frame matches but
		// Frame|Color does not.
		return (m_changes & changes) == changes;
	}
}
internal class ProjectionViewerModel : StackViewModel
{
	private EventHandler<ProjectionModelChangedEventArgs> m_projectionModelChanged;

	private ProjectionInfo m_info;

	public ProjectionViewerModel(ViewModelEventHandler eventhandler)
		: base(eventhandler)
	{
		// Channel control is turned off for this viewer.
		base.SupportedFeatures &= ~ViewModelFeatures.ControlChannels;
		ScopeDescription scopeDescription = new ScopeDescription();
		scopeDescription.Channels = 1;
		scopeDescription.PixelType = PixelType.UInt8;
		Document document = Browser.DocumentHandler.createTemporaryDocument(scopeDescription);
		m_info.TargetStorage = ProjectionStorage.CreatePreviewStorage(document);
	}

	public ProjectionInfo Info
	{
		get
		{
			// ProjectionInfo is a struct, so this returns a copy and changes to it are lost unless
			// they are assigned back.
			return m_info;
		}
		set
		{
			m_info = value;
		}
	}

	public ViewerContext ViewerContext => ViewModelEventHandler as ViewerContext;

	public event EventHandler<ProjectionModelChangedEventArgs> ProjectionModelChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			m_projectionModelChanged = (EventHandler<ProjectionModelChangedEventArgs>)global::System.Delegate.Combine(m_projectionModelChanged, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_projectionModelChanged = (EventHandler<ProjectionModelChangedEventArgs>)global::System.Delegate.Remove(m_projectionModelChanged, value);
		}
	}

	public override void setTick(uint newFrame)
	{
		base.setTick(newFrame);
		Range rangeT = default(Range);
		// The time range is one-based and covers a single frame; tick 0 gives Start = End = 1.
		rangeT.Start = (int)getTick() + 1;
		rangeT.End = (int)getTick() + 1;
		m_info.RangeT = rangeT;
		OnChanged(ProjectionModelChanges.Frame);
	}

	public override void setScope(IImage5D scope)
	{
		base.setScope(scope);
		m_info.Document = getDocument();
		m_info.SourceScope = scope;
		OnChanged(ProjectionModelChanges.Scope);
	}

	public override void setVisibleChannels(uint[] visibleChannels)
	{
		base.setVisibleChannels(visibleChannels);
		OnChanged(ProjectionModelChanges.VisibleChannels);
	}

	public override void setChannelVisible(uint channel, bool visible)
	{
		base.setChannelVisible(channel, visible);
		OnChanged(ProjectionModelChanges.VisibleChannels);
	}

	public override void Free()
	{
		// The document is detached before the storage is released and the base model is freed.
		setDocument(null);
		ReleaseProjectionStorageJob.Run(m_info.TargetStorage);
		base.Free();
	}

	protected override void OnDocumentChanged(Document oldDocument, Document newDocument)
	{
		// Handlers are moved from the old document to the new one around the base call, so only
		// the current document raises projection changes.
		if (oldDocument != null)
		{
			oldDocument.ColorSettingsChanged -= handleColorSettingsChanged;
			oldDocument.PixelSizeChanged -= handlePixelSizeChanged;
			oldDocument.RegionModified -= handleRegionModified;
		}
		base.OnDocumentChanged(oldDocument, newDocument);
		if (newDocument != null)
		{
			newDocument.ColorSettingsChanged += handleColorSettingsChanged;
			newDocument.PixelSizeChanged += handlePixelSizeChanged;
			newDocument.RegionModified += handleRegionModified;
		}
	}

	private void OnChanged(ProjectionModelChanges changes)
	{
		m_projectionModelChanged?.Invoke(this, new ProjectionModelChangedEventArgs(changes));
	}

	private void handleColorSettingsChanged(object sender, ColorSettingsEventArgs args)
	{
		OnChanged(ProjectionModelChanges.Color);
	}

	private void handlePixelSizeChanged(object sender, ScopeEventArgs e)
	{
		OnChanged(ProjectionModelChanges.PixelSize);
	}

	private void handleRegionModified(object sender, RegionModifiedEventArgs args)
	{
		OnChanged(ProjectionModelChanges.Region);
	}
}
