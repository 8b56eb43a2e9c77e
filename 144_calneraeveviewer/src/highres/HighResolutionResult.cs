/*
 * Shows one rendered bitmap in a resizable window and lets the user copy it to the clipboard, save
 * it as PNG, BMP or JPEG, or switch between original-size and fit-to-window zoom. SetRenderResult
 * stores the bitmap, sizes the window to fit the primary monitor and then clicks the fit item.
 * Resizing the form and clicking either zoom item both go through AdjustImageZoom, which picks its
 * mode from the check state of the original-size item. The unsaved flag is set by SetRenderResult
 * and cleared by a copy or a save, and it decides whether closing asks to save first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using calnera.browser.ui;
using TeltaTec.Resources;

namespace calnera.eveviewer.highres
{
    class HighResolutionResult : Form
    {
        /// <summary>
        /// True while the current result has been neither copied nor saved; OnFormClosing only
        /// prompts when this is set.
        /// </summary>
        private bool m_unsavedProgress = false;
        /// <summary>
        /// Pixel size of the displayed bitmap, which AdjustImageZoom divides by; it stays Empty
        /// until SetRenderResult runs.
        /// </summary>
        private System.Drawing.Size m_imageSize = System.Drawing.Size.Empty;

        /// <summary>
        /// Placeholder until SetRenderResult replaces it; only its X, Y and Z are read, for the
        /// status text.
        /// </summary>
        private HighResDataSize m_dataSize = new HighResDataSize(0,0,0,0,0);
        private calnera.browser.Document m_sourceDocument;

        /// <summary>
        /// Used only for the percentage shown on the zoom dropdown.
        /// </summary>
        private float m_zoomFactor = 1.0f;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel m_scrollpanel;
        private System.Windows.Forms.PictureBox m_picturebox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripStatusLabel m_statusLabel;
        private System.Windows.Forms.ToolStripDropDownButton m_zoomDropdown;
        private System.Windows.Forms.ToolStripMenuItem m_zoom11;
        private System.Windows.Forms.ToolStripMenuItem m_zoomToFit;
        private System.Windows.Forms.ToolStripButton m_copyItem;
        private System.Windows.Forms.ToolStripButton m_saveItem;

        /// <summary>
        /// Default constructor
        /// </summary>
        public HighResolutionResult() {
            InitializeComponent();

            this.Icon = Browser.Product.GetApplicationIcon();

            m_copyItem.Image = TeltaTec.Resources.Images16.EditCopy;
            m_saveItem.Image = TeltaTec.Resources.Images16.FileSave;

            m_picturebox.SizeMode = PictureBoxSizeMode.Zoom;
            m_picturebox.Dock = DockStyle.Fill;

        }
        /// <summary>
        /// Sets a render result
        /// </summary>
        /// <param name="sourceDocument">The document from which the render result was created</param>
        /// <param name="dataSize">The actually used data size to create the render result</param>
        /// <param name="renderResult">The result as bitmap image</param>
        public void SetRenderResult(calnera.browser.Document sourceDocument, HighResDataSize dataSize, Bitmap renderResult)
        {
            // A null bitmap leaves the form untouched, so nothing is marked unsaved.
            if (renderResult == null) return;

            m_dataSize = dataSize;
            m_imageSize = renderResult.Size;
            m_sourceDocument = sourceDocument;

            // The difference between the form and the picture box is the space taken by the
            // toolbar, separator, status strip and frame. Adding it back later makes the image
            // area match the scaled size.
            int borderTotalWidth = this.Width - m_picturebox.Width;
            int borderTotalHeight = this.Height - m_picturebox.Height;

            int width = renderResult.Width;
            int height = renderResult.Height;

            // Caps the width at 80% of the primary monitor and keeps the aspect ratio, e.g. on a
            // 1920-wide screen a 3840x2160 image becomes 1536x864.
            if (renderResult.Width > (int)(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width * 0.8f))
            {
                width = (int)(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width * 0.8f);
                height = (int)(height * ((float)width / renderResult.Width));
            }

            // Checks the already scaled height against 80% of the monitor height, e.g. a 1000x3000
            // image on a 1920x1080 screen becomes 288x864.
            if (height > (int)(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height * 0.8f))
            {
                // Keeps the height from before this clamp so the width shrinks by the same ratio.
                int scaledHeight = height;
                height = (int)(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height * 0.8f);
                width = (int)(width * ((float)height / scaledHeight));
            }

            this.Width = width + borderTotalWidth;
            this.Height = height + borderTotalHeight;

            m_picturebox.Image = renderResult;
            m_unsavedProgress = true;

            // Preliminary factor from the resized picture box; the fit click below recomputes it
            // from the scroll panel.
            m_zoomFactor = Math.Min((float)m_picturebox.Height / (float)m_imageSize.Height, (float)m_picturebox.Width / (float)m_imageSize.Width);

            // Label display dimensions of image
            m_statusLabel.Text = string.Format("Data Size: {0}x{1}x{2}, Image Size: {3}x{4}",
                m_dataSize.X,
                m_dataSize.Y,
                m_dataSize.Z,
                m_imageSize.Width,
                m_imageSize.Height);

            // Runs HandleZoomFitClick, which checks the fit item and calls AdjustImageZoom, so the
            // dropdown shows the fit percentage.
            m_zoomToFit.PerformClick();  // resize picture to fit
            return;
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize (e);
            AdjustImageZoom();
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Yes saves and aborts closing if SaveAs returns Cancel (dialog dismissed, no image or
            // an error); No closes without saving; Cancel keeps the form open.
            base.OnFormClosing (e);
            if (m_unsavedProgress) {
                DialogResult result = System.Windows.Forms.MessageBox.Show(
                    this,
                    "Do you want to save the rendering result?",
                    Browser.Product.GetApplicationName(),
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Yes) {
                    if (SaveAs() == DialogResult.Cancel) {
                        e.Cancel = true;
                    }
                } else if (result == DialogResult.Cancel) {
                    e.Cancel = true;
                }
            }

            try {
                // The bitmap is disposed only when the form really closes; a cancelled close keeps
                // showing it.
                if (!e.Cancel) {
                    m_picturebox.Image?.Dispose();
                }
            } catch { }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // Ctrl+C and Ctrl+S go through the toolbar buttons so keys and clicks share the same
            // handlers; returning true marks the key as handled.
            switch (keyData)  {
                case Keys.Control | Keys.C:  // copy to clipboard
                    m_copyItem.PerformClick();
                    return true;
                case Keys.Control | Keys.S: // save as
                    m_saveItem.PerformClick();
                    return true;
                default:
                    return base.ProcessCmdKey (ref msg, keyData);
            }
        }

        private void handleCopyClipboardClick(object sender, EventArgs e) {
            if (m_picturebox.Image == null)  {
                System.Windows.Forms.MessageBox.Show("No image to copy.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            try {
                // A successful copy counts as keeping the result, so the close prompt is dropped.
                // On any exception only a message is shown and the flag stays set.
                System.Windows.Forms.Clipboard.Clear();
                System.Windows.Forms.Clipboard.SetImage(m_picturebox.Image);

                m_unsavedProgress = false;
            } catch {
                System.Windows.Forms.MessageBox.Show("An unknown error occurred trying to write data to the clipboard.",
                    Browser.Product.GetApplicationName(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            
            return;
        }

        private void handleSaveClick(object sender, EventArgs e) {
            SaveAs();
        }

        private void HandleZoom11Click(object sender, EventArgs e) {
            m_zoom11.Checked = true;
            m_zoomToFit.Checked = false;
            AdjustImageZoom();
        }

        private void HandleZoomFitClick(object sender, EventArgs e) {
            m_zoom11.Checked = false;
            m_zoomToFit.Checked = true;
            AdjustImageZoom();
        }

        /// <summary>
        /// Save as dialog.
        /// </summary>
        private DialogResult SaveAs() {
            // Returning Cancel here also makes OnFormClosing abort the close.
            if (m_picturebox.Image == null)
            {
                System.Windows.Forms.MessageBox.Show("No image to save.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return DialogResult.Cancel;
            }

            try {
                using (SaveDialog dialog = new SaveDialog()) {
                    dialog.PathIdentifier = calnera.browser.runtime.KnownPaths.Results;
                    dialog.DialogOptions = SaveDialogOption.DisallowRelativeTarget;
                    dialog.HeaderText = "Save Result";
                    dialog.DefaultMessage = "Save the high resolution result as image file";
                    dialog.FinishButtonText = "Save";
                    dialog.SourceDocument = m_sourceDocument;
                    dialog.Filter = "PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg|All files (*.*)|*.*";

                    // Proposes a name with a "-highres" suffix and a .png extension, then makes it
                    // unique in the target folder.
                    dialog.GenerateTargetFileName(".png", "-highres", null);
                    dialog.MakeTargetFileUnique();

                    if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                        ImageFormat imageFormat = ImageFormat.Png;
                        // FilterIndex is 1-based and follows the order of the Filter string: 1
                        // PNG, 2 BMP, 3 JPEG. "All files" (4) saves as PNG whatever extension was
                        // typed.
                        switch (dialog.FilterIndex) {
                            case 1:
                                imageFormat = ImageFormat.Png;
                                break;
                            case 2:
                                imageFormat = ImageFormat.Bmp;
                                break;
                            case 3:
                                imageFormat = ImageFormat.Jpeg;
                                break;

                            default:
                                imageFormat = ImageFormat.Png;
                                break;
                        }

                        // JPEG is written through the encoder found for its format with quality
                        // set to 100; the other formats use the default Save overload.
                        if (imageFormat == ImageFormat.Jpeg) {
                            ImageCodecInfo codecInfo = this.FindEncoder(imageFormat);
                            EncoderParameters encoderParams = new EncoderParameters(1);
                            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                            m_picturebox.Image.Save(dialog.TargetPath, codecInfo, encoderParams);
                        } else {
                            m_picturebox.Image.Save(dialog.TargetPath, imageFormat);
                        }

                        // Reached only after the write succeeded; any exception goes to the catch,
                        // which returns Cancel and keeps the flag set.
                        m_unsavedProgress = false;

                        return DialogResult.OK;
                    }
                    return DialogResult.Cancel;
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show("An error occured: " + ex.Message,
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return DialogResult.Cancel;
            }
        }

        #region private methods
        /// <summary>
        /// In original-size mode the picture box is undocked and sized to the bitmap, so the
        /// auto-scrolling panel can scroll it. In fit mode it fills the panel and Zoom scaling
        /// applies. There the factor is the smaller of the two panel-to-image ratios, e.g. a
        /// 600x400 panel and a 1200x1000 image give min(0.5, 0.4) = 0.4 and the label "Zoom (40%)".
        /// Any exception from the layout leaves the previous factor in use for the label.
        /// </summary>
        private void AdjustImageZoom() {
            m_picturebox.SizeMode = PictureBoxSizeMode.Zoom;
            try {
                if (m_zoom11.Checked) {
                    m_picturebox.Dock = DockStyle.None;
                    m_zoomFactor = 1.0f;
                    m_picturebox.Height = (int)(m_imageSize.Height * m_zoomFactor);
                    m_picturebox.Width = (int)(m_imageSize.Width * m_zoomFactor);
                } else {
                    m_picturebox.Dock = DockStyle.Fill;
                    m_zoomFactor = Math.Min((float)m_scrollpanel.Width / (float)m_imageSize.Width, (float)m_scrollpanel.Height / (float)m_imageSize.Height);
                }
            } catch (Exception) { }

            m_zoomDropdown.Text = string.Format("Zoom ({0:N0}%)", m_zoomFactor * 100f);
        }

        /// <summary>
        /// Returns the first installed encoder whose format GUID matches, or null when none does.
        /// </summary>
        private ImageCodecInfo FindEncoder(ImageFormat format) {
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders()) {
                if (encoder.FormatID.Equals(format.Guid)) {
                    return encoder;
                }
            }
            return null;
        }

        #endregion // private methods

        /// <summary>
        /// Frees the designer components; the displayed bitmap is disposed in OnFormClosing
        /// instead.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout: the auto-scrolling panel holds the picture box and fills the space left
        /// by the toolbar, the one-pixel separator label and the status strip.
        /// </summary>
        private void InitializeComponent() {
            this.m_statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_copyItem = new System.Windows.Forms.ToolStripButton();
            this.m_saveItem = new System.Windows.Forms.ToolStripButton();
            this.m_zoomDropdown = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_zoom11 = new System.Windows.Forms.ToolStripMenuItem();
            this.m_zoomToFit = new System.Windows.Forms.ToolStripMenuItem();
            this.m_scrollpanel = new System.Windows.Forms.Panel();
            this.m_picturebox = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.StatusStrip statusStrip = new System.Windows.Forms.StatusStrip();
            System.Windows.Forms.ToolStrip toolStrip = new System.Windows.Forms.ToolStrip();
            statusStrip.SuspendLayout();
            toolStrip.SuspendLayout();
            this.m_scrollpanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picturebox)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_statusLabel});
            statusStrip.Location = new System.Drawing.Point(0, 419);
            statusStrip.Name = "statusStrip";
            statusStrip.Size = new System.Drawing.Size(624, 22);
            statusStrip.TabIndex = 8;
            statusStrip.Text = "statusStrip1";
            // 
            // m_statusLabel
            // 
            this.m_statusLabel.Name = "m_statusLabel";
            this.m_statusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStrip
            // 
            toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_copyItem,
            this.m_saveItem,
            this.m_zoomDropdown});
            toolStrip.Location = new System.Drawing.Point(0, 0);
            toolStrip.Name = "toolStrip";
            toolStrip.Padding = new System.Windows.Forms.Padding(2, 1, 1, 0);
            toolStrip.Size = new System.Drawing.Size(624, 25);
            toolStrip.TabIndex = 9;
            // 
            // m_copyItem
            // 
            this.m_copyItem.Name = "m_copyItem";
            this.m_copyItem.Size = new System.Drawing.Size(39, 21);
            this.m_copyItem.Text = "&Copy";
            this.m_copyItem.Click += new System.EventHandler(this.handleCopyClipboardClick);
            // 
            // m_saveItem
            // 
            this.m_saveItem.Name = "m_saveItem";
            this.m_saveItem.Size = new System.Drawing.Size(60, 21);
            this.m_saveItem.Text = "&Save As...";
            this.m_saveItem.Click += new System.EventHandler(this.handleSaveClick);
            // 
            // m_zoomDropdown
            // 
            this.m_zoomDropdown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_zoom11,
            this.m_zoomToFit});
            this.m_zoomDropdown.Name = "m_zoomDropdown";
            this.m_zoomDropdown.Size = new System.Drawing.Size(52, 21);
            this.m_zoomDropdown.Text = "Zoom";
            // 
            // m_zoom11
            // 
            this.m_zoom11.Name = "m_zoom11";
            this.m_zoom11.Size = new System.Drawing.Size(152, 22);
            this.m_zoom11.Text = "Original size";
            this.m_zoom11.Click += new System.EventHandler(this.HandleZoom11Click);
            // 
            // m_zoomToFit
            // 
            this.m_zoomToFit.Name = "m_zoomToFit";
            this.m_zoomToFit.Size = new System.Drawing.Size(152, 22);
            this.m_zoomToFit.Text = "Zoom to fit";
            this.m_zoomToFit.Click += new System.EventHandler(this.HandleZoomFitClick);
            // 
            // m_scrollpanel
            // 
            this.m_scrollpanel.AutoScroll = true;
            this.m_scrollpanel.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_scrollpanel.Controls.Add(this.m_picturebox);
            this.m_scrollpanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_scrollpanel.Location = new System.Drawing.Point(0, 26);
            this.m_scrollpanel.Name = "m_scrollpanel";
            this.m_scrollpanel.Size = new System.Drawing.Size(624, 393);
            this.m_scrollpanel.TabIndex = 7;
            // 
            // m_picturebox
            // 
            this.m_picturebox.BackColor = System.Drawing.Color.Transparent;
            this.m_picturebox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_picturebox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_picturebox.Location = new System.Drawing.Point(0, 0);
            this.m_picturebox.Name = "m_picturebox";
            this.m_picturebox.Size = new System.Drawing.Size(624, 393);
            this.m_picturebox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_picturebox.TabIndex = 0;
            this.m_picturebox.TabStop = false;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(624, 1);
            this.label1.TabIndex = 2;
            // 
            // HighResolutionResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 441);
            this.Controls.Add(this.m_scrollpanel);
            this.Controls.Add(this.label1);
            this.Controls.Add(statusStrip);
            this.Controls.Add(toolStrip);
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "HighResolutionResult";
            this.Text = "High Resolution Rendering";
            statusStrip.ResumeLayout(false);
            statusStrip.PerformLayout();
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            this.m_scrollpanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_picturebox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
