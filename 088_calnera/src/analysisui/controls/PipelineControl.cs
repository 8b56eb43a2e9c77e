/*
 * Shows a pipeline's operations as a vertical stack of view parts in a scrollable container, and
 * lets the user add or reorder operations by drag and drop. With a pipeline set, the children are,
 * in order, one view part per pipeline item with the drag insert mark among them, then the
 * add-operation panel and the connection canvas. Most index math converts between pipeline
 * positions and child positions by skipping the mark. Pipeline list events rebuild or patch the
 * children, and the nested layout engine stacks them and stretches the canvas over the whole area.
 * Each part's collapsed and advanced states are saved in the pipeline's layout data and reapplied
 * when the pipeline is set again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.commands;
using calnera.analysisui.preferences;

namespace calnera.analysisui.controls {
	/// <summary>
	/// Scrolling comes from ContainerControl's AutoScroll, and placement comes from the custom
	/// layout engine below, not from docking or anchoring.
	/// </summary>
	internal class PipelineControl : ContainerControl {

		private Pipeline m_pipeline;
		/// <summary>
		/// Hidden marker whose child index, while dragging, is the pipeline position where a drop
		/// inserts; clear() puts it back at child 0.
		/// </summary>
		private PipelineControlInsertMark m_insertMark;
		/// <summary>
		/// Kept last among the children, so it sits at the bottom of the z-order behind the view
		/// parts and spans the full scrolled area.
		/// </summary>
		private PipelineCanvasControl m_canvasControl;
		private Control m_addButton;
		private Label m_noPipelineLabel;
		private IExperimentAdapter m_experimentAdapter;
		private bool m_showPipelineConnections;
		private bool m_useAlternateConnectionLayout;
		private bool m_showAllConnections;
		/// <summary>
		/// Maps an operation adapter's Identifier to the state tokens "collapsed" and/or
		/// "advanced"; only parts with at least one token get an entry.
		/// </summary>
		private Dictionary<string, string[]> m_viewPartStates = new Dictionary<string, string[]>();

		public PipelineControl(IExperimentAdapter experimentAdapter) {
			Name = "AnalysisPanel_Operations";
			SuspendLayout();
			AutoScroll = true;
			AllowDrop = true;

			m_insertMark = new PipelineControlInsertMark();
			m_insertMark.Visible = false;

			m_addButton = new PipelineAddOperationPanel(experimentAdapter);
			Controls.Add(m_insertMark);
			Controls.Add(m_addButton);

			m_canvasControl = new PipelineCanvasControl(this);
			Controls.Add(m_canvasControl);
			Padding = new Padding(0);

			m_noPipelineLabel = new Label();
			m_noPipelineLabel.Text = String.Empty;
			m_noPipelineLabel.TextAlign = ContentAlignment.MiddleCenter;
			m_noPipelineLabel.AutoSize = true;

			// Connection preferences are cached here and refreshed in handlePreferenceChanged,
			// which is subscribed only while a pipeline is set.
			m_showPipelineConnections = AnalysisUIPreferences.ShowOperationConnections;
			m_useAlternateConnectionLayout = AnalysisUIPreferences.UseAlternateConnectionLayout;
			m_showAllConnections = AnalysisUIPreferences.ShowAllConnections;

			ResumeLayout(true);
			m_experimentAdapter = experimentAdapter;
		}

		public override LayoutEngine LayoutEngine => PipelineLayoutEngine.Instance;

		public Pipeline Pipeline {
			get => m_pipeline;
			// The value is passed to InternalSetPipeline through BrowserUI.RunUI, so the getter
			// reflects the new pipeline only once that call has run.
			set => calnera.BrowserUI.RunUI(InternalSetPipeline, value);
		}

		/// <summary>
		/// Changing every part inside one suspended layout gives a single relayout instead of one
		/// per part.
		/// </summary>
		public void SetCollapsed(bool isCollapsed) {
			SuspendLayout();
			foreach (IOperationViewPart part in this.Controls.OfType<IOperationViewPart>()) {
				part.IsCollapsed = isCollapsed;
			}
			ResumeLayout(true);
		}

		/// <summary>
		/// Writes one line per saved part, for example "op1=collapsed,advanced", into the
		/// "_viewpartstates" entry that LoadViewPartStates reads back. It needs a pipeline to be
		/// set.
		/// </summary>
		public void UpdatePipelineLayoutData() {
			SaveViewPartStates();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (KeyValuePair<string, string[]> viewState in m_viewPartStates) {
				sb.Append(viewState.Key);
				sb.Append("=");
				sb.AppendLine(string.Join(",", viewState.Value));
			}
			m_pipeline.LayoutData["_viewpartstates"] = sb.ToString();
		}

		private void SaveViewPartStates() {
			// The map is rebuilt from scratch, so parts that are now fully expanded and not
			// advanced lose their entry.
			m_viewPartStates = new Dictionary<string, string[]>();
			foreach (IOperationViewPart part in this.Controls.OfType<IOperationViewPart>()) {
				if (part.OperationAdapter?.Operation != null) {
					List<string> states = new List<string>(2);
					if (part.IsCollapsed) {
						states.Add("collapsed");
					}
					if (part.SettingsControl is ExpandableSettingsControl expandable && expandable.Expanded) {
						states.Add("advanced");
					}

					if (states.Count > 0) {
						m_viewPartStates[part.OperationAdapter.Identifier] = states.ToArray();
					}
				}
			}
		}
		/// <summary>
		/// Replaces the map with what the layout data holds; without a "_viewpartstates" entry, or
		/// with an empty one, the map stays empty.
		/// </summary>
		private void LoadViewPartStates() {
			m_viewPartStates = new Dictionary<string, string[]>();
			if (!m_pipeline.LayoutData.TryGetValue("_viewpartstates", out string data)
				|| String.IsNullOrEmpty(data)) {
				return;
			}
			using (var reader = new System.IO.StringReader(data)) {
				string line = reader.ReadLine();
				while(line != null) {
					try {
						// A line without '=' makes parsed[1] throw, and the empty catch skips just
						// that line, so one bad line does not stop the rest.
						string[] parsed = line.Split('=');
						string[] states = parsed[1].Split(',');
						m_viewPartStates[parsed[0]] = states;
					}
					catch {
					}
					line = reader.ReadLine();
				}
			}
		}

		/// <summary>
		/// Opens every part whose last result is an error: it un-collapses the part and expands its
		/// settings. It re-saves the state map only when something actually changed.
		/// </summary>
		private void ExpandOperationsWithError() {
			bool didUpdateLayout = false;
			foreach (IOperationViewPart part in this.Controls.OfType<IOperationViewPart>()) {
				if (part.OperationAdapter.LastResult.IsError) {
					if (part.IsCollapsed) {
						part.IsCollapsed = false;
						didUpdateLayout = true;
					}
					if (part.SettingsControl is ExpandableSettingsControl expandable && !expandable.Expanded) {
						expandable.Expanded = true;
						didUpdateLayout = true;
					}
				}
			}
			if (didUpdateLayout) {
				SaveViewPartStates();
			}
		}

		/// <summary>
		/// Parts without a saved entry keep their defaults. A saved entry always sets IsCollapsed,
		/// and it expands the settings only when the control reports that it can be expanded.
		/// </summary>
		private void ApplyViewPartState(IOperationViewPart viewpart) {
			if (m_viewPartStates.TryGetValue(viewpart.OperationAdapter.Identifier, out string[] states)) {
				viewpart.IsCollapsed = states.Contains("collapsed");
				if (states.Contains("advanced") && viewpart.SettingsControl is ExpandableSettingsControl expandable && expandable.CanBeExpanded) {
					expandable.Expanded = true;
				}
			}
		}

		/// <summary>
		/// The old pipeline's handlers are removed before the new ones are added, so a replaced
		/// pipeline stops driving this control.
		/// </summary>
		private void InternalSetPipeline(Pipeline value) {
			if (m_pipeline != null) {
				m_pipeline.Changed -= handlePipelineChanged;
				m_pipeline.OperationSettingsChanged -= handleOperationSettingsChanged;
				m_pipeline.ActiveOperationChanged -= handleActiveOperationChanged;
				m_pipeline.ConnectionChanged -= handleConnectionChanged;
				AnalysisUIPreferences.PropertyChanged -= handlePreferenceChanged;
			}

			m_pipeline = value;
			if (m_pipeline != null) {
				m_pipeline.Changed += handlePipelineChanged;
				// States are loaded before the synthetic Reset below, because the Reset branch
				// calls ApplyViewPartState on every newly created part.
				LoadViewPartStates();
				handlePipelineChanged(m_pipeline, new ListChangedEventArgs(ListChangedType.Reset, 0));
				ExpandOperationsWithError();
				m_pipeline.OperationSettingsChanged += handleOperationSettingsChanged;
				m_pipeline.ActiveOperationChanged += handleActiveOperationChanged;
				m_pipeline.ConnectionChanged += handleConnectionChanged;
				AnalysisUIPreferences.PropertyChanged += handlePreferenceChanged;
			} else {
				// With no pipeline, only the insert mark, the message label and the canvas remain.
				// The label is laid out as an ordinary stacked child.
				SuspendLayout();
				clear();
				Controls.Add(m_noPipelineLabel);
				Controls.Add(m_canvasControl);
				ResumeLayout(true);
			}
		}

		public string NoPipelineError {
			get => m_noPipelineLabel.Text;
			set => m_noPipelineLabel.Text = value;
		}

		public IEnumerable<IOperationViewPart> GetOperationViewParts() {
			return Controls.OfType<IOperationViewPart>();
		}

		/// <summary>
		/// Returns null when there is no open pipeline or when the operation is not in it.
		/// Otherwise it returns the first view part bound to that adapter.
		/// </summary>
		public IOperationViewPart FindPipelinePart(OperationAdapter operation) {
			if (m_pipeline == null || m_pipeline.IsClosed) {
				return null;
			}

			if (m_pipeline.IndexOf(operation) == -1) {
				return null;
			}

			return Controls.OfType<IOperationViewPart>()
				.FirstOrDefault(viewPart => viewPart.OperationAdapter == operation);
		}
		/// <summary>
		/// Returns null without a pipeline. When connections are hidden, the layout is returned
		/// without Init, and the layout engine still measures it for padding.
		/// </summary>
		public PipelineConnectionLayout GetConnectionLayout() {
			if (Pipeline != null) {
				var layout = new PipelineConnectionLayout(m_showAllConnections, !m_useAlternateConnectionLayout);
				if (m_showPipelineConnections) {
					layout.Init(Pipeline);
				}
				return layout;
			}
			return null;
		}

		/// <summary>
		/// Passing true clears the ScrollableControl auto-scrolling state flag. The layout engine
		/// does this while it moves children.
		/// </summary>
		public void SuspendAutoScroll(bool value) => SetScrollState(ScrollStateAutoScrolling, !value);

		protected override void OnPaint(PaintEventArgs e) {
			// don't paint, since we will immediately overpaint everything by other controls (operations view parts, ...)
		}

		protected override void OnPaintBackground(PaintEventArgs e) {
			// don't paint, since we will immediately overpaint everything by other controls (operations view parts, ...)
		}

		/// <summary>
		/// The range starts as (-1, -1), so anything other than a known descriptor with a category,
		/// or a view part with a categorized descriptor, ends with no effect and a hidden mark.
		/// </summary>
		protected override void OnDragOver(DragEventArgs args) {
			PipelineInsertRange insertRange = new PipelineInsertRange(-1, -1);
			if (m_pipeline != null) {
				if (args.Data.GetDataPresent(typeof(OperationDescriptor))) {
					OperationDescriptor desc;
					// The descriptor payload can be either a type name, which is resolved through
					// the extension registry, or the descriptor object itself.
					if (args.Data.GetData(typeof(OperationDescriptor)) is string typeName) {
						desc = AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(typeName);
					} else {
						desc = args.Data.GetData(typeof(OperationDescriptor)) as OperationDescriptor;
					}
					if (desc != null && desc.Category != null) {
						insertRange = m_pipeline.GetInsertRange(desc);
						args.Effect = DragDropEffects.Copy;
					}
				} else if (args.Data.GetDataPresent(typeof(IOperationViewPart))) {
					IOperationViewPart viewPart = args.Data.GetData(typeof(IOperationViewPart)) as IOperationViewPart;
					if (viewPart != null && viewPart.OperationAdapter != null && viewPart.OperationAdapter.OperationDescriptor != null
						&& viewPart.OperationAdapter.OperationDescriptor.Category != null) {
						insertRange = m_pipeline.GetInsertRange(viewPart.OperationAdapter.OperationDescriptor.Category);
						args.Effect = DragDropEffects.Move;
					}
				}
			}

			if (insertRange.IsValid) {
				m_insertMark.Visible = true;
				// The drag coordinates are in screen space and are converted to client coordinates
				// before they are compared with child bounds.
				Point p = PointToClient(new Point(args.X, args.Y));
				ShowInsertMark(p, insertRange);
			} else {
				args.Effect = DragDropEffects.None;
				m_insertMark.Visible = false;
			}
		}

		protected override void OnDragDrop(DragEventArgs args) {
			if (args.Data.GetDataPresent(typeof(OperationDescriptor))) {
				OperationDescriptor desc;
				if (args.Data.GetData(typeof(OperationDescriptor)) is string typeName) {
					desc = AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(typeName);
				} else {
					desc = args.Data.GetData(typeof(OperationDescriptor)) as OperationDescriptor;
				}
				if (desc != null) {
					// The mark's child index equals the number of view parts above it, which is
					// the pipeline index for the new operation.
					int insertChildIndex = Controls.IndexOf(m_insertMark);
					// The wait cursor covers the AddOperation command and is reset to the default
					// cursor after it.
					Cursor = Cursors.WaitCursor;
					AnalysisCommands.AddOperation(m_experimentAdapter.Experiment, desc, insertChildIndex);
					Cursor = Cursors.Default;
					args.Effect = DragDropEffects.Copy;
				} else {
					args.Effect = DragDropEffects.None;
				}
			} else if (args.Data.GetDataPresent(typeof(IOperationViewPart))) {
				IOperationViewPart part = args.Data.GetData(typeof(IOperationViewPart)) as IOperationViewPart;
				if (part != null) {
					OperationAdapter op = part.OperationAdapter;
					int toIndex = Controls.IndexOf(m_insertMark);
					int currentPos = Controls.IndexOf(part.ViewPartControl);
					// Taking the dragged part out shifts every later position down by one.
					// Example: with parts A, B, C and the mark after C at child 3, dragging A
					// (child 0) gives toIndex 2, so A moves from 0 to 2.
					if (currentPos < toIndex) {
						toIndex--;
					}
					int fromIndex = m_pipeline.IndexOf(op);
					// Dropping a part directly before or after itself gives the same index, for
					// example A at 0 with the mark at child 1, so nothing moves.
					if (fromIndex == toIndex) {
						args.Effect = DragDropEffects.None;
					} else {
						AnalysisCommands.MoveOperation(m_experimentAdapter.Experiment, op.OperationDescriptor, fromIndex, toIndex);
						args.Effect = DragDropEffects.Move;
					}
				} else {
					args.Effect = DragDropEffects.None;
				}
			} else {
				args.Effect = DragDropEffects.None;
			}
			m_insertMark.Visible = false;
		}

		protected override void OnDragEnter(DragEventArgs args) {
			base.OnDragEnter(args);
			// Running the drag-over logic on entry sets the effect and places the mark right away.
			OnDragOver(args);
		}

		protected override void OnDragLeave(EventArgs args) {
			base.OnDragLeave(args);
			m_insertMark.Visible = false;
		}

		/// <summary>
		/// Maps a pipeline index to its child control, skipping the insert mark. Example: with the
		/// mark at child 0, pipeline index 2 is child 3. Negative or out-of-range indexes give
		/// null.
		/// </summary>
		private Control GetChildAtIndex(int index) {
			if (index < 0) {
				return null;
			}
			if (Controls.IndexOf(m_insertMark) <= index) {
				return index + 1 < Controls.Count ? Controls[index + 1] : null;
			}
			return (index < Controls.Count) ? Controls[index] : null;
		}

		/// <summary>
		/// The child is appended and then moved, using the same mark adjustment as GetChildAtIndex,
		/// so its pipeline index lines up with its child position.
		/// </summary>
		private void InsertChild(int index, Control child) {
			Controls.Add(child);
			if (Controls.IndexOf(m_insertMark) <= index) {
				// m_insertMark has a lower index than the new child. So we have to adjust index by 1
				Controls.SetChildIndex(child, index + 1);
			} else {
				Controls.SetChildIndex(child, index);
			}
		}

		private void SetChildIndex(int index, Control child) {
			// take into account the insert mark index
			if (Controls.IndexOf(m_insertMark) <= index) {
				// m_insertMark has a lower index than the new child. So we have to adjust index by 1
				Controls.SetChildIndex(child, index + 1);
			} else {
				Controls.SetChildIndex(child, index);
			}
		}

		/// <summary>
		/// Every change is applied through BrowserUI.RunAsync inside one suspended layout. Add,
		/// delete and move patch single children, while Reset rebuilds every view part.
		/// </summary>
		private void handlePipelineChanged(object sender, ListChangedEventArgs args) {
			calnera.BrowserUI.RunAsync(() => {
				SuspendLayout();

				Control newControl = null;
				switch (args.ListChangedType) {
					case ListChangedType.ItemAdded:
						// The new view part goes at the pipeline's new index, and newControl is
						// remembered so it can be laid out and scrolled into view afterwards.
						newControl = OperationViewPartFactory.Create(m_pipeline[args.NewIndex], m_experimentAdapter).ViewPartControl;
						InsertChild(args.NewIndex, newControl);
						updateOperationInputSelection();
						break;

					case ListChangedType.ItemDeleted:
						Control removed = GetChildAtIndex(args.NewIndex);
						Controls.Remove(removed);
						if (removed is IOperationViewPart part) {
							// The settings control is disposed separately before the view part
							// itself is disposed.
							part.DisposeSettingsControl();
						}
						removed.Dispose();
						updateOperationInputSelection();
						break;

					case ListChangedType.ItemMoved:
						Control moved = GetChildAtIndex(args.OldIndex);
						SetChildIndex(args.NewIndex, moved);
						updateOperationInputSelection();
						break;

					case ListChangedType.ItemChanged:
						// for any change notify op views
						updateOperationInputSelection();
						break;

					// After clear() the mark is child 0, and the add button and canvas are added
					// after all parts, which restores the order that the index math and layout
					// engine expect.
					case ListChangedType.Reset:
						clear();
						foreach (OperationAdapter op in m_pipeline.Items) {
							var viewPart = OperationViewPartFactory.Create(op, m_experimentAdapter);
							ApplyViewPartState(viewPart);
							Controls.Add(viewPart.ViewPartControl);
						}

						Controls.Add(m_addButton);
						Controls.Add(m_canvasControl);
						break;
				}
				// Layout is resumed without running it, so the explicit PerformLayout calls below
				// choose between a targeted and a full pass.
				ResumeLayout(false);

				if (newControl != null) {
					PerformLayout(newControl, null);
					ScrollToControl(newControl);
					ScrollControlIntoView(newControl);
				} else {
					// The second pass lets the layout engine read the ClientSize and scroll bar
					// visibility that the first pass may have changed.
					PerformLayout();
					PerformLayout();
				}
			});
		}

		private void handleOperationSettingsChanged(object sender, EventArgs args) {
			calnera.BrowserUI.RunAsync(() => {
				OperationAdapter op = sender as OperationAdapter;
				if (op != null) {
					if (op.Operation == null) {
						return;
					}
					// The operation's pipeline Index is mapped to its view part through the
					// mark-aware lookup. Adapters without an Operation are ignored.
					IOperationViewPart part = GetChildAtIndex(op.Index) as IOperationViewPart;
					if (part != null) {
						ISettingsControl settings = part.SettingsControl as ISettingsControl;
						if (settings != null) {
							settings.UpdateUIControls(SettingsControlChanges.OperationSettings);
						}
					}
				}
			});
		}

		private void handleActiveOperationChanged(object sender, EventArgs args) {
			calnera.BrowserUI.RunUI(() => {
				// FindPipelinePart gives null for a closed pipeline or an operation that is not in
				// it, and in that case nothing scrolls.
				IOperationViewPart part = FindPipelinePart(m_pipeline.ActiveOperation);
				if (part != null) {
					ScrollControlIntoView(part.ViewPartControl);
				}
			});
		}

		private void handleConnectionChanged(object sender, EventArgs args) {
			calnera.BrowserUI.RunUI(PerformLayout);
		}

		private void handlePreferenceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			m_showPipelineConnections = AnalysisUIPreferences.ShowOperationConnections;
			m_useAlternateConnectionLayout = AnalysisUIPreferences.UseAlternateConnectionLayout;
			m_showAllConnections = AnalysisUIPreferences.ShowAllConnections;
			calnera.BrowserUI.RunUI(PerformLayout);
		}

		/// <summary>
		/// The parts are collected before Controls.Clear so they can be disposed afterwards. The
		/// mark is re-added first, at child 0.
		/// </summary>
		private void clear() {
			List<IOperationViewPart> viewParts = this.Controls.OfType<IOperationViewPart>().ToList();
			Controls.Clear();
			Controls.Add(m_insertMark);
			foreach (IOperationViewPart part in viewParts) {
				part.DisposeSettingsControl();
				part.ViewPartControl.Dispose();
			}
		}

		/// <summary>
		/// Each change to the pipeline's order or content can change what the inputs of other
		/// operations may select, so every part refreshes its input selection before relayout.
		/// </summary>
		private void updateOperationInputSelection() {
			foreach (IOperationViewPart part in this.Controls.OfType<IOperationViewPart>()) {
				part.UpdateInputSelection();
			}
			PerformLayout();
		}

		/// <summary>
		/// Moves the mark to the child slot nearest the pointer, clamped to the allowed insert
		/// range.
		/// </summary>
		private void ShowInsertMark(Point point, PipelineInsertRange insertRange) {
			if (!insertRange.IsValid) {
				m_insertMark.Visible = false;
				return;
			}

			Control closestControl = null;
			// Picks the first child in child order (skipping the canvas) whose bottom is at or
			// below the pointer. If none is found, the mark goes to the end of the pipeline.
			foreach (Control child in Controls) {
				if (child != m_canvasControl && point.Y <= child.Bottom) {
					closestControl = child;
					break;
				}
			}

			if (closestControl == m_insertMark) {
				return;
			}

			int currentIndex = Controls.IndexOf(m_insertMark);
			int translated;
			if (closestControl == null) {
				translated = m_pipeline.Count;
			} else {
				translated = Controls.IndexOf(closestControl);
				// Example: with the mark at child 0 and parts A, B, C at 1 to 3, a pointer over B
				// gives index 2. Because 2 is past the mark it becomes 1, so the mark lands
				// between A and B.
				if (translated > currentIndex) {
					--translated;
				}
			}
			// The result is clamped into [First, Last] of the range that the pipeline allows for
			// the dragged operation.
			translated = Math.Max(translated, insertRange.First);
			translated = Math.Min(translated, insertRange.Last);
			// SetChildIndex takes the mark out before it puts it at the new index, so the pipeline
			// position is already the mark's child index.
			Controls.SetChildIndex(m_insertMark, translated);
		}


		/// <summary>
		/// Stacks the visible children top to bottom at full width, leaving connection padding on
		/// the sides. The add button goes below the stack and the canvas covers everything.
		/// </summary>
		class PipelineLayoutEngine : LayoutEngine {

			public static readonly PipelineLayoutEngine Instance = new PipelineLayoutEngine();

			public override bool Layout(object container, LayoutEventArgs layoutEventArgs) {
				PipelineControl cnt = (PipelineControl)container;

				// The scroll bar width is added back, so measuring starts from the width the
				// control would have without a vertical scroll bar.
				Size itemSize = cnt.ClientSize;
				if (cnt.VerticalScroll.Visible) {
					itemSize.Width += SystemInformation.VerticalScrollBarWidth;
				}
				Rectangle totalArea			= new Rectangle(Point.Empty, itemSize);
				Padding connectionPadding	= PipelineConnectionRenderer.MeasureLayout(cnt.GetConnectionLayout());
				// The connection padding is taken from the item width only. The canvas keeps the
				// full area so it can draw connections in the margins.
				itemSize.Width				-= connectionPadding.Horizontal;

				// measure required space
				int top = cnt.Padding.Top;
				// With spacing at 0, the subtraction after the loop has no effect.
				int spacing = 0;
				Rectangle rcChild = Rectangle.Empty;
				// The first pass sums the heights of the stacked children only, leaving out the
				// canvas and the add button, to learn whether scrolling is needed.
				foreach (Control ctrl in cnt.Controls) {
					if (ctrl != cnt.m_canvasControl
						&& ctrl != cnt.m_addButton
						&& ctrl.Visible) {

						rcChild.Y = top + ctrl.Margin.Top;
						rcChild.Size = ctrl.AutoSize ? ctrl.GetPreferredSize(itemSize) : ctrl.Size;
						top = rcChild.Bottom + ctrl.Margin.Bottom + spacing;
					}
				}
				top -= spacing;
				int heightRequired = top;

				// When the content is taller than the view, the scroll bar width is removed from
				// the item width, and the canvas area is stretched to the full content height.
				if (top > itemSize.Height) {
					// need to re-measure, since vertical scroll bar will take some width
					itemSize.Width -= SystemInformation.VerticalScrollBarWidth;
					totalArea.Width -= SystemInformation.VerticalScrollBarWidth;
					totalArea.Height = top;
				}

				// Children are placed relative to the current scroll offset, so a scrolled view
				// shifts them up by VerticalScroll.Value.
				top = cnt.Padding.Top - cnt.VerticalScroll.Value;
				totalArea.Y = 0 - cnt.VerticalScroll.Value;
				// The add button gets 30 pixels only when more than 200 pixels stay free. For
				// example, a 600-pixel view with 350 pixels of parts gets the button, and one with
				// 450 pixels of parts gets a zero-height button.
				int buttonHeight = (itemSize.Height - heightRequired) > 200 ? 30 : 0;
				Rectangle rcAddButton = new Rectangle(0, top + heightRequired, totalArea.Width, buttonHeight);

				// Auto-scrolling is switched off while the bounds are assigned and switched back
				// on after the loop.
				cnt.SuspendAutoScroll(true);
				foreach (Control ctrl in cnt.Controls) {
					if (!ctrl.Visible) {
						continue;
					}
					if (ctrl == cnt.m_canvasControl) {
						ctrl.Bounds = totalArea;
						continue;
					}
					if (ctrl == cnt.m_addButton) {
 						ctrl.Bounds = rcAddButton;
						continue;
					}

					// Each part is placed at the left connection padding plus its margin, and its
					// height is recomputed at the final item width.
					Padding margin = ctrl.Margin;
					rcChild.X = margin.Left + connectionPadding.Left;
					rcChild.Y = top + margin.Top;
					rcChild.Height = ctrl.AutoSize ? ctrl.GetPreferredSize(itemSize).Height : ctrl.Height;
					rcChild.Width = itemSize.Width - margin.Horizontal;
					ctrl.Bounds = rcChild;

					top = rcChild.Bottom + margin.Bottom + spacing;
				}
				cnt.SuspendAutoScroll(false);
				cnt.m_canvasControl.Invalidate();
				// Returning false tells WinForms that the parent does not need another layout.
				return false;
			}
		}
	}
}
