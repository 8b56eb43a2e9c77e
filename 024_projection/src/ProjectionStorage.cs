/*
 * ProjectionStorage manages the target scope that receives projection results inside a Document,
 * either as a preview or as a permanent scope created through history-aware commands. The expected
 * order is InitTargetScope, which replaces any scope with the target id and sets its name and
 * pixel size, then InitTargetPlanesFrames to build the frame and plane layout, then SetChannelData
 * for each block of pixels. Progress reaches listeners through ProgressChanged, taken from the
 * monitor set by SetProgressMonitor. Preview storages keep their commands out of history, and
 * permanent ones put only the first data write into a new revision.
 */
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using System;
using System.ComponentModel;
using ProgressChangedEventArgs = System.ComponentModel.ProgressChangedEventArgs;
using ProgressChangedEventHandler = System.ComponentModel.ProgressChangedEventHandler;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace projection;

public class ProjectionStorage
{
	private ProgressChangedEventHandler m_progressChanged;

	private Document m_document;

	private IProgressMonitor m_monitor;

	private string m_targetScopeId;

	private string m_targetScopeName;

	private IImage5D m_scope;

	private bool m_isPreview;

	private bool m_createRevision;

	public static ProjectionStorage CreatePreviewStorage(Document document)
	{
		return new ProjectionStorage(document, "projection", null, isPreview: true);
	}

	public static ProjectionStorage CreateStorage(Document document, string targetScopeId, string targetScopeName)
	{
		return new ProjectionStorage(document, targetScopeId, targetScopeName, isPreview: false);
	}

	private ProjectionStorage(Document document, string targetScopeId, string targetScopeName, bool isPreview)
	{
		m_document = document;
		m_scope = null;
		m_targetScopeId = targetScopeId;
		m_targetScopeName = targetScopeName;
		m_isPreview = isPreview;
		m_createRevision = false;
	}

	public event ProgressChangedEventHandler ProgressChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			m_progressChanged = (ProgressChangedEventHandler)global::System.Delegate.Combine(m_progressChanged, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_progressChanged = (ProgressChangedEventHandler)global::System.Delegate.Remove(m_progressChanged, value);
		}
	}

	public bool InitTargetScope(IImage5D sourceScope, uint[] visibleChannels, PixelSize pixelSize)
	{
		// Target channel i receives the settings of source channel visibleChannels[i], so the
		// target has as many channels as there are visible channels.
		if (!InitTargetScope(sourceScope.PixelType, visibleChannels.Length, pixelSize))
		{
			return false;
		}
		if (m_scope == null)
		{
			return false;
		}
		checked
		{
			int num = visibleChannels.Length - 1;
			for (int i = 0; i <= num; i++)
			{
				m_scope.SetChannelSettings(i, sourceScope.GetChannelSettings((int)visibleChannels[i]));
			}
			return true;
		}
	}

	public bool InitTargetScope(PixelType targetPixelType, int channelCount, PixelSize pixelSize)
	{
		// Reset first so that any early return leaves Scope null.
		m_scope = null;
		if (m_document == null)
		{
			return false;
		}
		IImageContainer imageContainer = m_document.ImageContainer;
		if (m_targetScopeId != null)
		{
			m_scope = imageContainer.GetImage(m_targetScopeId);
		}
		if (m_scope != null)
		{
			// The existing scope's label is captured before it is deleted, so the new scope
			// inherits its name.
			if (m_targetScopeName == null)
			{
				m_targetScopeName = calnera.browser.labelprovider.ScopeLabelProvider.GetLabelUndecorated(m_scope);
			}
			// Preview scopes are removed straight from the container, with the removing and
			// removed events fired around the removal; permanent ones go through a delete command.
			if (m_isPreview)
			{
				m_document.fireScopeRemoving(m_scope);
				(m_document.ImageContainer as SisImageContainer).RemoveImage(m_scope);
				m_document.fireScopeRemoved(m_scope);
			}
			else
			{
				Browser.ExecuteCommand(Browser.CommandFactory.getDeleteScopeCommand(m_document, m_scope));
			}
			m_scope = null;
		}
		// Only non-preview work enters the command history.
		bool flag = !m_isPreview;
		if (m_scope == null)
		{
			string scopeID = ((!string.IsNullOrEmpty(m_targetScopeId)) ? m_targetScopeId : "projection");
			// The id falls back to "projection" and is made unique within the container.
			scopeID = imageContainer.CreateUniqueScopeID(scopeID);
			ScopeBasePtrReference scopeReference = new ScopeBasePtrReference();
			AddScopeCommand addScopeCommand = new AddScopeCommand(m_document, scopeReference, scopeID, targetPixelType, channelCount);
			addScopeCommand.PutIntoHistory = flag;
			Browser.ExecuteCommand(addScopeCommand);
			IImage5D scope = scopeReference.Scope;
			m_scope = scope;
			if (scope == null)
			{
				return false;
			}
		}
		if (m_targetScopeName != null)
		{
			RenameScopeCommand renameScopeCommand = new RenameScopeCommand(m_document, m_scope, m_targetScopeName);
			renameScopeCommand.PutIntoHistory = flag;
			Browser.ExecuteCommand(renameScopeCommand);
		}
		PixelSizeCommand pixelSizeCommand = new PixelSizeCommand(m_document, m_scope, pixelSize);
		pixelSizeCommand.PutIntoHistory = flag;
		Browser.ExecuteCommand(pixelSizeCommand);
		// This arms SetChannelData so that its first call after initialisation creates a revision.
		m_createRevision = flag;
		return true;
	}

	public bool InitTargetPlanesFrames(Rectangle planeRect, int planes, int frames)
	{
		checked
		{
			if (m_scope == null)
			{
				return false;
			}
			// All existing frames are removed before the new layout is inserted, and the document
			// is notified after each structural change.
			if (m_scope.Bounds.SizeT > 0)
			{
				int sizeT = m_scope.Bounds.SizeT;
				ScopeBasePtr scopeBasePtr = Image5DExtensions.TryGetScope(m_scope);
				scopeBasePtr.RemoveFrames(0, sizeT);
				m_document.fireFramesRemoved(m_scope, 0, sizeT);
			}
			ScopeBasePtr scopeBasePtr2 = Image5DExtensions.TryGetScope(m_scope);
			scopeBasePtr2.InsertFrames(0, frames);
			m_document.fireFramesInserted(m_scope, 0, frames);
			int num = frames - 1;
			// For frames = 0 the loop body never runs and the scope is left with no frames.
			for (int frame = 0; frame <= num; frame++)
			{
				scopeBasePtr2 = Image5DExtensions.TryGetScope(m_scope);
				scopeBasePtr2.InsertPlanes(frame, 0, planes, planeRect);
				m_document.firePlanesInserted(m_scope, frame, 0, planes);
			}
			return true;
		}
	}

	public bool Clear()
	{
		checked
		{
			if (m_scope == null)
			{
				return false;
			}
			if (m_scope.Bounds.SizeT > 0)
			{
				int sizeT = m_scope.Bounds.SizeT;
				ScopeBasePtr scopeBasePtr = Image5DExtensions.TryGetScope(m_scope);
				scopeBasePtr.RemoveFrames(0, sizeT);
				m_document.fireFramesRemoved(m_scope, 0, sizeT);
			}
			// Reporting 100 hides the Canvas progress bar, which draws only below 100.
			ProgressChangedEventArgs progressChangedEventArgs = new ProgressChangedEventArgs(100, null);
			m_progressChanged?.Invoke(this, progressChangedEventArgs);
			return true;
		}
	}

	public unsafe bool SetChannelData(void* srcBuffer, Rectangle dstRegion, int channel, int plane, int frame)
	{
		IntPtr intPtr = new IntPtr(srcBuffer);
		ScopeBasePtr scopeBasePtr = Image5DExtensions.TryGetScope(m_scope);
		SetChannelDataCommand command = new SetChannelDataCommand(m_document, scopeBasePtr, intPtr, dstRegion, channel, plane, frame, m_createRevision);
		command.PutIntoHistory = m_createRevision;
		bool result = Browser.ExecuteCommand(command);
		// Only the first write after initialisation creates a revision and enters history; later
		// writes do neither.
		m_createRevision = false;
		IProgressMonitor monitor = m_monitor;
		if (monitor != null)
		{
			ProgressChangedEventArgs progressChangedEventArgs = new ProgressChangedEventArgs(monitor.Percentage, null);
			m_progressChanged?.Invoke(this, progressChangedEventArgs);
		}
		return result;
	}

	public void SetProgressMonitor(IProgressMonitor monitor)
	{
		m_monitor = monitor;
		// With no monitor, 100 is reported, which marks progress as complete.
		int num = ((monitor != null) ? monitor.Percentage : 100);
		ProgressChangedEventArgs progressChangedEventArgs = new ProgressChangedEventArgs(num, null);
		m_progressChanged?.Invoke(this, progressChangedEventArgs);
	}

	public Document Document => m_document;

	public IImage5D Scope => m_scope;
}
