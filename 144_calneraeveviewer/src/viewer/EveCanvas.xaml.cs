/*
 * Hosts the renderer for one viewer model as a WPF user control that is its own data context, so
 * bindings read ViewerContent from it. The constructor hooks size, focus and mouse events on the
 * control, then subscribes to the viewer context, the model's change events, the engine's
 * notifications and the static preference change event. StopRenderer removes the context, model,
 * engine and preference subscriptions. Assigning ViewerContent always raises PropertyChanged.
 */
using calnera.browser;
using calnera.eveviewer.preferences;
using calnera.eveviewer.viewer;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace calnera.eveviewer.viewer
{
	public partial class EveCanvas : UserControl, INotifyPropertyChanged
	{
		private System.Windows.Media.Imaging.WriteableBitmap viewerContent;
		private IntPtr m_windowHandle;

		private EveViewerModel m_viewerModel;
		private ViewerContext m_viewerContext;
		private Action<string> m_updateStatus;

		internal EveCanvas(EveViewerModel viewModel, Action<string> updateStatus, IntPtr windowHandle)
		{
			InitializeComponent();

			// XAML bindings resolve against this control's own properties, ViewerContent among
			// them.
			DataContext = this;

			this.SizeChanged += new System.Windows.SizeChangedEventHandler(OnSizeChanged);
			this.LostFocus += new System.Windows.RoutedEventHandler(OnLostFocus);
			this.MouseEnter += new System.Windows.Input.MouseEventHandler(OnMouseEnter);
			this.MouseLeave += new System.Windows.Input.MouseEventHandler(OnMouseLeave);

			m_windowHandle = windowHandle;
			m_viewerModel = viewModel;
			m_updateStatus = updateStatus;
			// The context is fetched from the model before the three context subscriptions below,
			// which need it.
			m_viewerContext = ViewerContext.getViewerContext(m_viewerModel);

			m_viewerContext.ViewerInitialized += viewerContext_ViewerInitialized;
			m_viewerContext.Position3DChanged += ViewerContext_Position3DChanged;
			m_viewerContext.LinkStateChanged += ViewerContext_LinkStateChanged;

			m_viewerModel.InternalModel.EveModelChanged += InternalModel_EveModelChanged;
			m_viewerModel.EveCore.EngineNotification += EngineNotificationReceived;

			// EvePreferences.Changed is static, so this subscription keeps the control reachable
			// until StopRenderer removes it.
			EvePreferences.Changed += EvePreferences_Changed;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal EveViewerModel ViewModel
		{
			get { return m_viewerModel; }
		}

		public WriteableBitmap ViewerContent
		{
			get { return viewerContent; }
			set
			{
				viewerContent = value;
				// The name is passed explicitly here, although the parameter would fill it from
				// the caller's member name.
				NotifyPropertyChanged("ViewerContent");
			}
		}

		/// <summary>
		/// When called with no argument, CallerMemberName supplies the name of the calling member.
		/// From a property setter that name is the property's.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string property = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
