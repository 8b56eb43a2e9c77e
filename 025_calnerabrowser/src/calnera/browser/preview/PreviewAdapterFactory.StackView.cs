using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.drawing;
using calnera.browser.interop;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.styles;
using calnera;

namespace calnera.browser.preview
{
    public static partial class PreviewAdapterFactory
    {
        // The 2D stack viewer of the host previews by itself: its contexts get a
        // StackViewPreviewAdapter unless a plug-in registers another creator; 3D viewers get none.
        static PreviewAdapterFactory()
        {
            Creator = (context, layer, onRemoved) =>
                context.getViewModel() is StackViewModel model && !(model is IViewModel3d) ? new StackViewPreviewAdapter(context, onRemoved) : null;
        }

        /// <summary>
        /// The preview adapter of the 2D stack viewer: maps viewer and image positions through the
        /// view's zoom and offset, draws on the viewer's feedback layer, keeps the temporary objects
        /// a tool edits with their style rules, finds the stored objects at a position and shows
        /// notifications and messages as a tooltip over the viewer.
        /// </summary>
        internal class StackViewPreviewAdapter : IPreviewAdapter, ITemporaryObjectLayer
        {
            private readonly Action m_onRemoved;
            private readonly Dictionary<long, StorageObject> m_objects = new Dictionary<long, StorageObject>();
            private IEngineRule[] m_styleRules = new IEngineRule[0];
            private ToolTip m_notification;

            public StackViewPreviewAdapter(ViewerContext context, Action onRemoved)
            {
                ViewerContext = context;
                m_onRemoved = onRemoved;
                BrowserUI.ViewerManager.ViewerContextDisposing += ViewerManager_ViewerContextDisposing;
            }

            public string PreviewName { get; set; }

            public ViewerContext ViewerContext { get; }

            public bool Is2D => true;

            private StackViewModel Model => ViewerContext.getStackViewModel();

            private Control ViewerControl => BrowserUI.ViewerManager.getViewer(ViewerContext)?.getViewerControl()?.getControl();

            public Layer FeedbackLayer => BrowserUI.ViewerManager.getViewer(ViewerContext)?.getViewerControl()?.getLayeredPane()?.getFeedbackLayer();

            public bool HasObjects => m_objects.Count > 0;

            /// <summary>The style rules the temporary objects are drawn with.</summary>
            public IEngineRule[] StyleRules => m_styleRules;

            private void ViewerManager_ViewerContextDisposing(ViewerContext context)
            {
                if (!ReferenceEquals(context, ViewerContext))
                    return;
                BrowserUI.ViewerManager.ViewerContextDisposing -= ViewerManager_ViewerContextDisposing;
                HideNotifications();
                m_onRemoved?.Invoke();
            }

            /// <summary>Adds the objects to the temporary ones; rules, when given, replace the former rules.</summary>
            public void BeginEdit(IEnumerable<StorageObject> objects, params IEngineRule[] styleRules)
            {
                foreach (StorageObject obj in objects ?? Enumerable.Empty<StorageObject>())
                    m_objects[obj.Id] = obj;
                if (styleRules != null && styleRules.Length > 0)
                    m_styleRules = styleRules;
                FeedbackLayer?.invalidateAll();
            }

            public void EndEdit()
            {
                ClearTemporaryObjects();
                m_styleRules = new IEngineRule[0];
                HideNotifications();
                HideMessages();
            }

            public void UpdateStyles(params IEngineRule[] styleRules)
            {
                m_styleRules = styleRules ?? new IEngineRule[0];
                FeedbackLayer?.invalidateAll();
            }

            /// <summary>The stored objects of the shown scope and frame whose bounds hold the position.</summary>
            public long[] FindObjects(ImageDataCoordinates location)
            {
                Document document = ViewerContext.getDocument();
                if (document == null || Model?.getScope() == null)
                    return new long[0];
                var selection = new Selection();
                selection.SetScope(new ScopeID(Model.getScope().NumericId));
                selection.SetBounds(new SelectionBounds { X1 = location.X, X2 = location.X, Y1 = location.Y, Y2 = location.Y, Z1 = location.Z, Z2 = location.Z, T1 = location.T, T2 = location.T });
                using (IObjectStoreCommands commands = document.GetObjectStoreFactory(Model.ObjectSettings.UseAnalysis).CreateCommands())
                    return ObjectStoreHelper.LoadObjects(commands.Store, selection).Select(info => info.Id).ToArray();
            }

            public long[] FindObjects(int viewerX, int viewerY)
            {
                ImageDataCoordinates? location = GetImageDataLocation(viewerX, viewerY);
                return location.HasValue ? FindObjects(location.Value) : new long[0];
            }

            public void ShowTextNotification(string text)
            {
                Control control = ViewerControl;
                if (control == null)
                    return;
                if (m_notification == null)
                    m_notification = new ToolTip();
                m_notification.Show(text, control, 8, 8);
            }

            public void ShowProgressNotification(string text, int percentComplete)
            {
                ShowTextNotification(text + " " + percentComplete + "%");
            }

            public void HideNotifications()
            {
                Control control = ViewerControl;
                if (m_notification != null && control != null)
                    m_notification.Hide(control);
            }

            public void ShowMessages(FeedbackMessage[] messages)
            {
                if (messages == null || messages.Length == 0)
                {
                    HideMessages();
                    return;
                }
                ShowTextNotification(string.Join(Environment.NewLine, messages.Select(m => m.Type + ": " + m.Text)));
            }

            public void HideMessages()
            {
                HideNotifications();
            }

            public ITemporaryObjectLayer GetTemporaryObjectLayer() => this;

            public void RefreshObjects(long[] objectIds)
            {
                FeedbackLayer?.invalidateAll();
            }

            public StorageObject GetObject(long objectId)
            {
                m_objects.TryGetValue(objectId, out StorageObject obj);
                return obj;
            }

            public void ClearTemporaryObjects()
            {
                m_objects.Clear();
                FeedbackLayer?.invalidateAll();
            }

            /// <summary>
            /// The voxel under a viewer position in the shown frame and plane. Outside the stack it is
            /// null, or with ClampToRegion and NearestRegion the nearest voxel of the stack.
            /// </summary>
            public ImageDataCoordinates? GetImageDataLocation(int viewerX, int viewerY, ImageDataLocationStrategy strategy = ImageDataLocationStrategy.getCoordinatesFromViewerLocation)
            {
                StackViewModel model = Model;
                double zoom = model?.getZoomFactor() ?? 0;
                if (model?.getScope() == null || !(zoom > 0))
                    return null;
                Point offset = model.getViewOffset();
                Rectangle stack = model.getStackBounds();
                int x = stack.X + (int)Math.Floor((viewerX + offset.X) / zoom);
                int y = stack.Y + (int)Math.Floor((viewerY + offset.Y) / zoom);
                if (!stack.Contains(x, y))
                {
                    if (strategy == ImageDataLocationStrategy.getCoordinatesFromViewerLocation)
                        return null;
                    x = Math.Min(Math.Max(x, stack.Left), stack.Right - 1);
                    y = Math.Min(Math.Max(y, stack.Top), stack.Bottom - 1);
                }
                return new ImageDataCoordinates { X = x, Y = y, Z = (int)model.getPlane(), T = (int)model.getTick(), Image = model.getScope() };
            }

            /// <summary>The viewer position of a voxel's centre (its plane and frame are not looked at).</summary>
            public Point? GetViewerLocation(ImageDataCoordinates location)
            {
                StackViewModel model = Model;
                double zoom = model?.getZoomFactor() ?? 0;
                if (model?.getScope() == null || !(zoom > 0))
                    return null;
                Point offset = model.getViewOffset();
                Rectangle stack = model.getStackBounds();
                return new Point((int)Math.Round((location.X - stack.X + 0.5) * zoom) - offset.X, (int)Math.Round((location.Y - stack.Y + 0.5) * zoom) - offset.Y);
            }
        }
    }
}
