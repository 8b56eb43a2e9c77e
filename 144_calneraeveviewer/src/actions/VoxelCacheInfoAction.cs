/*
 * Tool window that reports what the voxel cache and the object cache hold, as plain text. Each run
 * of the action opens a new dialog. Its two buttons rebuild the report on demand: one from
 * GlobalVoxelCache and one from the object storage of the active EveViewerModel. Each rebuild
 * replaces the whole text box, and nothing is read until a button is clicked, so the box starts
 * empty.
 */
using calnera.browser;
using calnera.eve.data;
using calnera.ImageAbstraction;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.preferences;

namespace calnera.eveviewer.actions
{
	/// <summary>
	/// Opens a new VoxelCacheInfoDialog as a tool window each time it runs; context and user data
	/// are not used.
	/// </summary>
	class VoxelCacheInfoAction : UIContributionInfo
	{
		public VoxelCacheInfoAction() {
			id = "eveviewer.voxelcacheinfo";
			label = "VoxelCache Info";
		}

		public override void Run(ViewerContext viewerContext, object userData) {
			var dialog = new VoxelCacheInfoDialog();
			BrowserUI.WindowManager.openToolWindow(dialog);
		}
	}

	/// <summary>
	/// Form whose multiline, non-wrapping text box shows whichever report was last requested by the
	/// Voxel Cache or Object Cache button.
	/// </summary>
	public class VoxelCacheInfoDialog : Form
	{
		private IContainer components;
		private TextBox m_cacheInfoText;

		public VoxelCacheInfoDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// Builds a fresh snapshot on each click: first the overall cache size, then one block of
		/// lines per client.
		/// </summary>
		private void OnRefreshVoxelCache(object sender, EventArgs e) {
			var stringBuilder = new StringBuilder();
			var info = GlobalVoxelCache.Instance.GetVoxelCacheInfo(true);
			stringBuilder.AppendLine($"CacheSize: {info.CurrentCacheSize:n0} / {info.MaxCacheSize:n0} Bytes");
			foreach (VoxelCacheClientInfo client in info.Clients) {
				// Sizes count one byte per voxel per channel. Example: blocks 2x2x1 give 4, volume
				// 64x64x64 gives 262,144, fallback 32x32x32 gives 32,768, and there are 2
				// channels, so a block is 524,288 bytes and a frame is 4*524,288 + 2*32,768 =
				// 2,162,688 bytes; three cached frames total 6,488,064 bytes.
				long blocksPerFrame = client.BlockCountX * client.BlockCountY * client.BlockCountZ;
				long volumeSize = client.VolumeSizeX * client.VolumeSizeY * client.VolumeSizeZ;
				long fallbackSize = client.FallbackSizeX * client.FallbackSizeY * client.FallbackSizeZ;
				long bytesPerBlock = client.ChannelCount * volumeSize;
				long bytesPerFrame = blocksPerFrame * bytesPerBlock + client.ChannelCount * fallbackSize;
				long totalClientSize = client.CachedFrames.Length * bytesPerFrame;
				stringBuilder.AppendLine($"Client {client.Id}");
				stringBuilder.AppendLine($"\tCache: {client.CurrentCacheSize:n0}/{client.MaxCacheSize:n0}");
				stringBuilder.AppendLine($"\tBlockCount: {client.BlockCountX}x{client.BlockCountY}x{client.BlockCountZ} = {blocksPerFrame}");
				stringBuilder.AppendLine($"\tChannelCount: {client.ChannelCount}");
				stringBuilder.AppendLine($"\tFallback: {client.FallbackSizeX}x{client.FallbackSizeY}x{client.FallbackSizeZ} = {fallbackSize:n0} Voxel");
				// Sizes and frame states are listed only for clients without LOD levels; clients
				// that have levels get one line per level from the loop below instead.
				if (client.CachedLOD.Length == 0) {
					stringBuilder.AppendLine($"\tVolumeSize (with border): {client.VolumeSizeX}x{client.VolumeSizeY}x{client.VolumeSizeZ} = {volumeSize:n0} Voxel");
					stringBuilder.AppendLine($"\tDataSize: {client.DataSizeX}x{client.DataSizeY}x{client.DataSizeZ} = {client.DataSizeX * client.DataSizeY * client.DataSizeZ:n0} Voxel");
					stringBuilder.AppendLine($"\tBytes Block={bytesPerBlock:n0} Bytes, Frame={bytesPerFrame:n0} Bytes, Total={totalClientSize:n0} Bytes");
					foreach (CachedFrameInfo frameInfo in client.CachedFrames) {
						stringBuilder.AppendLine($"\t\tFrame {frameInfo.Frame}, State: {frameInfo.State}{(frameInfo.IsOnlyFallback ? " (Fallback only)" : string.Empty)}");
					}
				}
				foreach (CachedLodInfo lodInfo in client.CachedLOD) {
					var sizeString = $"{lodInfo.VolumeSizeX}x{lodInfo.VolumeSizeY}x{lodInfo.VolumeSizeZ}";
					stringBuilder.AppendLine($"\tLOD-Level: {lodInfo.Level}, Size: {sizeString} - Blocks: Limit={lodInfo.BlockLimit}, Allocated={lodInfo.AllocatedBlocks}, Used={lodInfo.UsedBlocks}");
				}
			}

			m_cacheInfoText.Text = stringBuilder.ToString();
		}

		private void OnCloseClick(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Lists object-cache counts for the active viewer, both as totals and split by time point
		/// or time range.
		/// </summary>
		private void OnRefreshObjectCache(object sender, EventArgs e) {
			// A null context passes this cast and, like any stack model that is not an
			// EveViewerModel, leads to the message below.
			var viewerContext = (StackViewModelEventHandler)BrowserUI.ViewerManager.getActiveViewerContext();
			if (!(viewerContext?.getStackViewModel() is EveViewerModel model)) {
				m_cacheInfoText.Text = "The current Viewer does not use an object cache";
				return;
			}
			var stringBuilder = new StringBuilder();
			var info = model.ObjectHandler.ObjectStorage.GetObjectCacheFullInfo();
			stringBuilder.AppendLine("Settings:");
			stringBuilder.AppendLine("\tObjectsPreload=" + EvePreferences.ObjectsPreload);
			// Each total sums the per-entry counts; an empty list adds 0.
			int cachedObjectCount = info.SegmentCountPerTimepoint.Sum(info => info.ObjectCount);
			int cachedMeasurementCount = info.MeasurementCountPerTimepoint.Sum(info => info.ObjectCount);
			int cachedTrackCount = info.TrackCountPerTimeRange.Sum(info => info.ObjectCount);
			stringBuilder.AppendLine();
			stringBuilder.AppendLine($"Total Object Count: {cachedObjectCount + cachedMeasurementCount + cachedTrackCount}");
			stringBuilder.AppendLine();
			stringBuilder.AppendLine($"Objects: {cachedObjectCount}");
			// Rows are sorted by time point only for display; the sums above do not depend on
			// order.
			foreach (TimePointInfo pointInfo in info.SegmentCountPerTimepoint.OrderBy(info => info.T1)) {
				stringBuilder.AppendLine($"\tT={pointInfo.T1}, Count={pointInfo.ObjectCount}");
			}
			stringBuilder.AppendLine();
			stringBuilder.AppendLine($"Measurements: {cachedMeasurementCount}");
			foreach (TimePointInfo pointInfo in info.MeasurementCountPerTimepoint.OrderBy(info => info.T1)) {
				stringBuilder.AppendLine($"\tT={pointInfo.T1}, Count={pointInfo.ObjectCount}");
			}
			stringBuilder.AppendLine();
			stringBuilder.AppendLine($"Tracks: {cachedTrackCount}");
			// Track ranges are sorted by start T1, and ranges with the same start are then sorted
			// by end T2.
			foreach (TimeRangeInfo rangeInfo in info.TrackCountPerTimeRange.OrderBy(info => info.T1).ThenBy(info => info.T2)) {
				stringBuilder.AppendLine($"\tT={rangeInfo.T1}-{rangeInfo.T2}, Count={rangeInfo.ObjectCount}");
			}
			m_cacheInfoText.Text = stringBuilder.ToString();
		}

		/// <summary>
		/// Disposes the components container, if one exists, along with the form.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout in code. The text box fills a padded content panel, and the three
		/// right-anchored buttons sit in a bottom panel within the 559x332 client area; layout
		/// stays suspended while properties are set and is resumed at the end.
		/// </summary>
		private void InitializeComponent() {
			m_cacheInfoText = new TextBox();
			var voxelCache = new Button();
			var close = new Button();
			var objectCache = new Button();
			var buttons = new BrowserControls.DialogButtonPanel();
			var content = new Panel();
			buttons.SuspendLayout();
			content.SuspendLayout();
			SuspendLayout();

			m_cacheInfoText.Dock = DockStyle.Fill;
			m_cacheInfoText.Location = new Point(8, 8);
			m_cacheInfoText.Multiline = true;
			m_cacheInfoText.Name = "m_cacheInfoText";
			m_cacheInfoText.ScrollBars = ScrollBars.Vertical;
			m_cacheInfoText.Size = new Size(543, 277);
			m_cacheInfoText.TabIndex = 0;
			m_cacheInfoText.WordWrap = false;

			voxelCache.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			voxelCache.Location = new Point(373, 8);
			voxelCache.Margin = new Padding(8);
			voxelCache.Name = "voxelCache";
			voxelCache.Size = new Size(95, 23);
			voxelCache.TabIndex = 1;
			voxelCache.Text = "Voxel Cache";
			voxelCache.UseVisualStyleBackColor = true;
			voxelCache.Click += OnRefreshVoxelCache;

			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			close.DialogResult = DialogResult.OK;
			close.Location = new Point(476, 8);
			close.Margin = new Padding(8);
			close.Name = "close";
			close.Size = new Size(75, 23);
			close.TabIndex = 2;
			close.Text = "Close";
			close.UseVisualStyleBackColor = true;
			close.Click += OnCloseClick;

			objectCache.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			objectCache.Location = new Point(270, 8);
			objectCache.Margin = new Padding(8);
			objectCache.Name = "objectCache";
			objectCache.Size = new Size(95, 23);
			objectCache.TabIndex = 3;
			objectCache.Text = "Object Cache";
			objectCache.UseVisualStyleBackColor = true;
			objectCache.Click += OnRefreshObjectCache;

			buttons.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
			buttons.Controls.Add(close);
			buttons.Controls.Add(voxelCache);
			buttons.Controls.Add(objectCache);
			buttons.Location = new Point(0, 293);
			buttons.Name = "buttons";
			buttons.Padding = new Padding(8);
			buttons.Size = new Size(559, 39);
			buttons.TabIndex = 4;

			content.Controls.Add(m_cacheInfoText);
			content.Dock = DockStyle.Fill;
			content.Location = new Point(0, 0);
			content.Name = "content";
			content.Padding = new Padding(8);
			content.Size = new Size(559, 293);
			content.TabIndex = 5;

			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(559, 332);
			Controls.Add(content);
			Controls.Add(buttons);
			Name = "VoxelCacheInfoDialog";
			Text = "Voxel Cache Info";
			buttons.ResumeLayout(false);
			content.ResumeLayout(false);
			content.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
