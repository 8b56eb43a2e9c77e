/*
 * Shows one value of an object feature as a grid column and draws its cells. The column picks a
 * cell renderer from the feature id and value type, takes its unit from the feature's measure, and
 * hands unit and decimal settings to that renderer, which applies them when it paints. A context
 * menu is rebuilt each time it opens from the current column. Its items change the column's unit,
 * bar color or decimal places. The decimal places are set through a small settings dialog.
 * GetSetting and ApplySettings copy width, decimals and color out of and back into a column.
 */
using calnera.browser.util;
using calnera.gridview;
using calnera.objectstore.features;
using calnera.objectstore.figures;
using calnera.objectstoreui.data;
using calnera.objectstoreui.renderers;
using calnera.units;
using Vision.ProductUsage;
using BrowserControls.Dialogs;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.objectstoreui.dialog {
    public class FeatureColumn : GridViewColumn {
        #region Fields

        /// <summary>
        /// Descriptor of the feature whose value this column shows. It supplies the name, value
        /// type, measure and comparer lookup.
        /// </summary>
        private IFeatureDescriptor<IFeature> m_feature;
        /// <summary>
        /// Which value of a multi-valued feature is shown. GetId leaves the id unsuffixed when this
        /// is -1.
        /// </summary>
        private int m_valueIndex = -1;
        /// <summary>
        /// Measure of the shown value, or null when the descriptor reports none. It drives the unit
        /// choices in the context menu.
        /// </summary>
        private MeasureInfo? m_measureInfo;
        private UnitItem? m_unit;
        /// <summary>
        /// The only renderer this column uses, chosen once in the constructor. Unit and decimal
        /// changes go straight into it.
        /// </summary>
        private IFeatureColumnCellRenderer m_cellRenderer;

        #endregion

        #region Constructor

        /// <summary>
        /// The grid id is built by GetId, so two values of the same feature get distinct column
        /// ids.
        /// </summary>
        public FeatureColumn(IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex) : base(GetId(featureDescriptor.Id, valueIndex), string.Empty) {
            m_feature = featureDescriptor;
            m_valueIndex = valueIndex;

            InitName();

            var valueType = m_feature.GetValueType(m_valueIndex);
            // The id checks come before the value-type switch, so these two features get their own
            // renderer whatever their value type is.
            if (m_feature.Id == "id")
            {
                m_cellRenderer = new ExpandTextCellRenderer();
            }
            else if (m_feature.Id == "calnera.analysis.features.type")
            {
                m_cellRenderer = new FeatureColumnTypeRenderer();
            }
            else
            {
                switch (valueType)
                {
                    // Int32 and Int64 values share one renderer.
                    case ValueDataType.Int32:
                    case ValueDataType.Int64:
                        m_cellRenderer = new FeatureColumnInt64Renderer();
                        break;
                    case ValueDataType.Double:
                        m_cellRenderer = new FeatureColumnDoubleRenderer();
                        break;
                    case ValueDataType.Id:
                        m_cellRenderer = new FeatureColumnIdRenderer();
                        break;
                    case ValueDataType.Color:
                        m_cellRenderer = new ColorFeatureCellRenderer(valueIndex);
                        break;
                    // Any other value type is drawn as plain text from the content's ToString.
                    default:
                        m_cellRenderer = new FeatureColumnRenderer();
                        break;
                }
            }
            // The renderer must already be assigned here, because the Unit setter below writes
            // into m_cellRenderer.
            m_measureInfo = featureDescriptor.GetValueMeasure(valueIndex);
            // With no measure this assigns null. Since m_unit starts as null, the setter then does
            // nothing and the renderer keeps its own default unit.
            Unit = m_measureInfo?.DefaultUnit;

            // Numeric values are right-aligned so digits line up.
            if (ValueDataTypeUtil.IsNumeric(valueType)) {
                ContentAlignment = System.Drawing.ContentAlignment.MiddleRight;
            }
            // Columns for stored or persistent feature descriptors get the alternate header
            // background.
            UseAlternateHeaderBackground = featureDescriptor is StoredFeatureDescriptor || featureDescriptor is PersistentFeatureDescriptor;
        }

        #endregion

        #region Public Properties

        public IFeatureDescriptor<IFeature> Feature { 
            get {
                return m_feature;
            }
        }

        public int ValueIndex {
            get {
                return m_valueIndex;
            }
        }

        /// <summary>
        /// Bar chart color for this column. When it is null, unselected rows draw their bars gray.
        /// </summary>
        public Color? FeatureColor { get; set; }

        public MeasureInfo? MeasureInfo {
            get {
                return m_measureInfo;
            }
        }

        /// <summary>
        /// Setting an equal value is a no-op. A new unit updates the header's unit symbol and the
        /// renderer, which then divides raw values by the unit's Factor.
        /// </summary>
        public UnitItem? Unit {
            get { 
                return m_unit;
            }
            set {
                if (m_unit != value) {
                    m_unit = value;
                    UnitText = m_unit?.Symbol;
                    m_cellRenderer.UnitItem = value;
                }
            }
        }

        /// <summary>
        /// A column is sortable only when a comparer exists for this feature and value index.
        /// </summary>
        public bool IsSortable {
            get {
                return ObjectReferenceFeatureLoader.FindComparer(m_feature, m_valueIndex) != null;
            }
        }
            
        public override IGridviewCellRenderer Renderer {
            get {
                return m_cellRenderer;
            }
        }
        #endregion

        /// <summary>
        /// Snapshot for persistence. FixedDecimals is -1 when the renderer uses general formatting.
        /// </summary>
        public FeatureColumnSetting GetSetting() {
            return new FeatureColumnSetting {
                Id = m_feature.Id,
                Value = m_valueIndex,
                Width = Width,
                FixedDecimals = m_cellRenderer.FixedDecimals,
                FeatureColor = FeatureColor
            };
        }
        /// <summary>
        /// A null settings object changes nothing. A width of zero or less keeps the current width.
        /// FeatureColor is copied even when it is null, which clears a color. FixedDecimals goes
        /// through the renderer's 0–15 range check.
        /// </summary>
        public void ApplySettings(FeatureColumnSetting? settings) {
            if (settings != null) {
                if (settings.Width > 0) {
                   Width = settings.Width;
                }
                m_cellRenderer.FixedDecimals = settings.FixedDecimals;
                FeatureColor = settings.FeatureColor;
            }
        }

        #region Public Methods

        /// <summary>
        /// Single-valued features use the feature name. Multi-valued ones put the value name first;
        /// for example, value "Min" of feature "Length" becomes "Min, Length".
        /// </summary>
        public void InitName() {
            Name = m_feature.Name;
            if (m_feature.ValueCount > 1) {
                Name = m_feature.GetValueName(m_valueIndex) + ", " + m_feature.Name;
            }
        }

        /// <summary>
        /// For example, ("len", 2) gives "len;#2" and ("len", -1) gives "len".
        /// </summary>
        public static string GetId(string featureId, int valueIndex) {
            return valueIndex == -1 ? featureId : (featureId + ";#" + valueIndex);
        }

        #endregion
    }

    /// <summary>
    /// Context menu for a feature column header. Its contents depend on the Column assigned before
    /// it opens.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    class FeatureColumnContextMenu : System.Windows.Forms.ContextMenuStrip {

        private ObjectGridViewController m_controller;
        private ObjectGridViewActions m_actions;

        public FeatureColumnContextMenu(ObjectGridViewController controller, ObjectGridViewActions actions) {
            m_controller = controller;
            m_actions = actions;

            // Placeholder so the strip is not empty before its first opening. OnOpening clears it
            // and rebuilds the real items.
            Items.Add("dummy");
        }

        /// <summary>
        /// Column the menu acts on. When it is null, only the two general entries are offered.
        /// </summary>
        public FeatureColumn? Column { get; set; }

        /// <summary>
        /// Items are rebuilt on every opening, so unit checks, color and decimal options follow the
        /// column's current state.
        /// </summary>
        protected override void OnOpening(System.ComponentModel.CancelEventArgs e) {
            base.OnOpening(e);

            Items.Clear();

            var column = Column;
            if (column != null) {
                // Unit choices are offered only for a measured value whose measure is not
                // unitless. Every unit of the measure is listed, and the current one is checked.
                if (column.MeasureInfo != null && column.MeasureInfo != KnownMeasureInfos.Unitless) {
                    var items = column.MeasureInfo.Items;
                    var currentUnit = column.Unit;

                    foreach (var unit in items) {
                        Items.Add(new UnitToolStripMenuItem(column, unit) {
                            Checked = unit == currentUnit
                        });
                    }

                    Items.Add(new System.Windows.Forms.ToolStripSeparator());
                }

                if (column.Feature.IsNumeric(column.ValueIndex)) {
                    var hasFormatOptions = false;
                    // The color item appears only while the summary model is enabled.
                    if (m_controller.GridViewModel.SummaryModel.IsEnabled) {
                        Items.Add(new SetColorToolStripMenuItem(column, m_controller.ViewIndex));
                        hasFormatOptions = true;
                    }
                    // Decimal places apply only to Double values. Integer columns skip this item.
                    if (column.Feature.GetValueType(column.ValueIndex) == calnera.objectstore.features.ValueDataType.Double) {
                        Items.Add(new SetDecimalsToolStripMenuItem(column));
                        hasFormatOptions = true;
                    }
                    // The separator is added only when at least one format item came before it, so
                    // no separator is left dangling.
                    if (hasFormatOptions) {
                        Items.Add(new System.Windows.Forms.ToolStripSeparator());
                    }
                }
                
            }
            // These two entries are always present, even without a column.
            Items.Add(new System.Windows.Forms.ToolStripMenuItem("Feature Columns...", Resources.ColumnDetail_16x, m_actions.SelectFeatures));
            Items.Add(new System.Windows.Forms.ToolStripMenuItem("Column order...", null, m_actions.EditColumnOrder));
        }
    }

    /// <summary>
    /// Menu entry that switches a column to one unit of its measure.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    class UnitToolStripMenuItem : System.Windows.Forms.ToolStripMenuItem {
        private FeatureColumn m_column;
        private UnitItem m_unitItem;

        public UnitToolStripMenuItem(FeatureColumn column, UnitItem unitItem) {
            m_column = column;
            m_unitItem = unitItem;
            Text = m_unitItem.Symbol;
        }

        protected override void OnClick(EventArgs e) {
            // The width is compared before the unit changes, because the new unit symbol can
            // change the preferred width.
            var wasPreferredWidth = m_column.Width == m_column.GetPreferredWidth();

            m_column.Unit = m_unitItem;

            // A column that was at its preferred width is refitted to the new preferred width. A
            // width the user set by hand is kept.
            if (wasPreferredWidth) {
                m_column.Width = m_column.GetPreferredWidth();
            }
        }

        public UnitItem Unit {
            get { 
                return m_unitItem;
            }
        }

        public FeatureColumn Column {
            get { 
                return m_column;
            }
        }
    }

    /// <summary>
    /// Menu entry that opens the decimal-places dialog for a column's renderer.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    class SetDecimalsToolStripMenuItem : System.Windows.Forms.ToolStripMenuItem {
        private FeatureColumn m_column;

        public SetDecimalsToolStripMenuItem(FeatureColumn column) {
            m_column = column;
            Text = "Decimal places...";
        }

        protected override void OnClick(EventArgs e) {
            // The renderer is read through the column at click time, so the change lands on the
            // renderer actually in use.
            IFeatureColumnCellRenderer? renderer = m_column.Renderer as IFeatureColumnCellRenderer;
            if (renderer != null) {
                var dialog = new FeatureColumnSettingsDialog();
                // Fixed decimals are on when FixedDecimals is 0 or more. When it is -1, the
                // NumberDecimals setter ignores the value and the dialog keeps its default of 3.
                dialog.UseDecimals = renderer.FixedDecimals >= 0;
                dialog.NumberDecimals = renderer.FixedDecimals;

                // Nothing changes unless the dialog returns OK.
                if (BrowserUI.WindowManager.showDialog(dialog) == System.Windows.Forms.DialogResult.OK) {

                    if (dialog.UseDecimals) {
                        renderer.FixedDecimals = dialog.NumberDecimals;
                    }
                    else {
                        // -1 switches the renderer to general "G10" formatting.
                        renderer.FixedDecimals = -1;
                    }
                }
            }
        }

        public FeatureColumn Column {
            get { 
                return m_column;
            }
        }
    }

    /// <summary>
    /// Menu entry that picks a bar color for a column and logs its use with the grid's view index.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    class SetColorToolStripMenuItem : System.Windows.Forms.ToolStripMenuItem {
        private FeatureColumn m_column;
        private int m_viewIndex;

        public SetColorToolStripMenuItem(FeatureColumn column, int viewIndex) {
            m_column = column;
            m_viewIndex = viewIndex;
            Text = "Column color...";
        }

        protected override void OnClick(EventArgs e) {
            var column = m_column;
            if (column != null) {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                // The dialog is prefilled with the column's current color, if it has one.
                if (column.FeatureColor.HasValue) {
                    colorDlg.Color = column.FeatureColor.Value;
                }
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    // The color is stored on the column. RenderBarchart reads it the next time a
                    // cell is painted.
                    column.FeatureColor = colorDlg.Color;
                    ProductUsage.LogEvent("action_run", $"objectstoreui.columnColor.view{m_viewIndex}", "objects_dialog");
                }
            }
        }

        public FeatureColumn Column {
            get { 
                return m_column;
            }
        }
    }

    /// <summary>
    /// Base text renderer for feature cells. It holds the unit and the decimal format that derived
    /// renderers use for numbers.
    /// </summary>
    class FeatureColumnRenderer : TextCellRenderer, IFeatureColumnCellRenderer {
        protected UnitItem? m_unitItem;
        protected int m_fixedDecimals;
        protected string? m_format;

        public FeatureColumnRenderer() {
            // The starting decimal count comes from the object preferences and passes through the
            // range check below.
            FixedDecimals = preferences.ObjectPreferences.FixedDecimals;
        }

        public UnitItem? UnitItem {
            get { 
                return m_unitItem;
            }
            set {
                m_unitItem = value;           
            }
        }
        
        /// <summary>
        /// Values 0 to 15 give a fixed-point format, for example 2 gives "F2". Anything else, such
        /// as -1 or 20, stores -1 and uses "G10".
        /// </summary>
        public int FixedDecimals {
            get { 
                return m_fixedDecimals;
            }
            set {
                if (value >= 0 && value <= 15) {
                    m_fixedDecimals = value;
                    m_format = "F" + value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                } else {
                    m_fixedDecimals = -1;
                    m_format = "G10";
                }
            }
        }

        /// <summary>
        /// A null content draws nothing. Summary rows pass the row item as a label string, or null
        /// if it is not a string, so derived renderers can format per summary row.
        /// </summary>
        public override void RenderContent(CellRenderArgs args) {
            var content = args.Row.GetContent(args.Column.Id);
            if (content == null) {
                return;
            }
            string text;
            if (args.IsSummaryRow) {
                text = GetSummaryText(args.Row.RowItem as string, content);
                RenderText(args, text);
                return;
            }

            text = GetText(content);
            RenderText(args, text);
        }

        protected virtual string GetText(object content) {
            return content.ToString();
        }

        protected virtual string GetSummaryText(string? row, object content) {
            return content.ToString();
        }

        /// <summary>
        /// Only a boxed long gives digits. Any other content, including int, shows "-".
        /// </summary>
        protected static string GetLongText(object content) {
            var imageRef = content as long?;
            if (imageRef.HasValue) {
                return imageRef.Value.ToString();
            }
            return "-";
        }

        /// <summary>
        /// The value is divided by the unit's Factor before formatting. For example, 1500 with
        /// Factor 1000 and "F2" gives "1.50" in the current culture.
        /// </summary>
        protected string GetDoubleText(object content, string format) {
            var unitItem = m_unitItem;
            {
                var value = content as double?;
                if (value.HasValue) {
                    double v = value.Value;
                    // NaN and a null or non-double value show "-" rather than a number.
                    if (!double.IsNaN(v)) {
                        if (unitItem != null) {
                            v = v / unitItem.Factor;
                        }
                        return v.ToString(format);
                    }
                }
            }
            return "-";    
        }
    }

    /// <summary>
    /// Integer cells draw a bar chart behind the text. The summary text is chosen by the summary
    /// row's label.
    /// </summary>
    class FeatureColumnInt64Renderer : FeatureColumnRenderer {
        public override void RenderContent(CellRenderArgs args) {
            var value = args.Row.GetContent(args.Column.Id) as long?;
            if (value.HasValue) {
                // The bar is drawn first, so the text from base.RenderContent is painted on top of
                // it.
                FeatureColumnDoubleRenderer.RenderBarchart(args, value.Value, m_unitItem, m_fixedDecimals);
            }
            base.RenderContent(args);
        }

        protected override string GetText(object content) {
            return GetLongText(content);
        }

        protected override string GetSummaryText(string? row, object content) {
            // "Count" shows as an integer and "Mean" with three decimals. Every other label uses
            // "F0", and any content that is not a double shows "-".
            switch (row) {
                case "Count":
                    return GetLongText(content);
                case "Mean":
                    return GetDoubleText(content, "F3");
                default:
                    return GetDoubleText(content, "F0");
            }
        }
    }

    /// <summary>
    /// Double cells draw a proportional bar behind the text. RenderBarchart is shared with the
    /// integer renderer.
    /// </summary>
    class FeatureColumnDoubleRenderer : FeatureColumnRenderer {
        /// <summary>
        /// The bar is skipped for summary rows, when the model's bar chart is off, or when the
        /// summary items give no usable min and max for this column id.
        /// </summary>
        internal static void RenderBarchart(CellRenderArgs args, double value, UnitItem? unitItem, int fixedDecimals) {
            if (args.IsSummaryRow) {
                return;
            }
            if (!args.Column.Parent.Model.ShowBarchart) {
                return;
            }

            var items = args.Column.Parent.Model.SummaryItems as ISummaryItemCollection;
            if (items == null){
                return;
            }

            var minVal = items.GetMinValue(args.Column.Id);
            var maxVal = items.GetMaxValue(args.Column.Id);
            if (!minVal.HasValue || !maxVal.HasValue || double.IsNaN(minVal.Value) || double.IsNaN(maxVal.Value)) {
                return;
            }
            var diff = maxVal.Value - minVal.Value;
            
            // With fixed decimals, the range is compared in displayed units. For example, min
            // 1.001 and max 1.004 with 2 decimals both round to 1.00, so diff becomes 0.
            if (fixedDecimals >= 0) {
                // Calculate range based on display format to make it align
                double fixedMin = minVal.Value;
                double fixedMax = maxVal.Value;
                if (unitItem != null) {
                    fixedMin = fixedMin / unitItem.Factor;
                    fixedMax = fixedMax / unitItem.Factor; 
                }
                fixedMin = Math.Round(fixedMin, fixedDecimals);
                fixedMax = Math.Round(fixedMax, fixedDecimals);
                diff = fixedMax - fixedMin;
            }
            // A range of zero or less draws no bar unless comparison bar charts are on.
            if (!args.Column.Parent.Model.ShowComparisonBarchart && diff <= 0) {
                return;
            }

            var color = Color.Gray;
            // Selected rows use a darker shade of the row background. Other rows use the column's
            // FeatureColor or gray.
            if (args.RowIsSelected) {
                color = args.BackgroundColor.ChangeColorBrightness(-0.5f);
            }
            else {
                var featureColumn = args.Column as FeatureColumn;
                if (featureColumn != null) {
                    if (featureColumn.FeatureColor.HasValue) {
                        color = featureColumn.FeatureColor.Value;
                    }
                }
            }

            double valueFrac = 0;
            // The fraction uses the raw min and max, not the rounded ones. For example, min 10,
            // max 30 and value 25 give 0.75, clamped to 0–1.
            if (minVal.Value < maxVal.Value) {
                valueFrac = (value - minVal.Value) / (maxVal.Value - minVal.Value);
                valueFrac = Math.Clamp(valueFrac, 0, 1);
            }
            else { // minVal.Value == maxVal.Value (diff <= 0)
                // When min equals max, a value below it gets an empty bar, a value above it a full
                // bar, and an equal value half a bar.
                if (value < minVal.Value){
                    valueFrac = 0;
                }
                else if (value > minVal.Value) {
                    valueFrac = 1;
                }
                else {
                    valueFrac = 0.5;
                }
            }
            using (var brush = new SolidBrush(color)) {
                // The width is at least 1 pixel, so the smallest value still shows a sliver. A
                // 100-pixel cell at 0.75 gets a 75-pixel bar.
                var barRect = new Rectangle(
                    args.CellContentBounds.X,
                    args.CellContentBounds.Y, 
                    (int)Math.Max(1, args.CellContentBounds.Width * valueFrac),
                    args.CellContentBounds.Height + 1);

                args.Graphics.FillRectangle(brush, barRect);
            }
        }

        public override void RenderContent(CellRenderArgs args) {
            var value = args.Row.GetContent(args.Column.Id) as double?;
            if (value.HasValue) {
                RenderBarchart(args, value.Value, m_unitItem, m_fixedDecimals);
            }
            base.RenderContent(args);
        }

        protected override string GetText(object content) {
            return GetDoubleText(content, m_format);
        }

        /// <summary>
        /// Count rows show as integers. Other summary rows use the column's decimal format and
        /// unit.
        /// </summary>
        protected override string GetSummaryText(string? row, object content) {
            if (row == "Count") {
                return GetLongText(content);
            }
            return GetDoubleText(content, m_format);
        }
    }

    /// <summary>
    /// Draws a positive parent id with a small arrow glyph in front of it. It ignores unit and
    /// decimal settings.
    /// </summary>
    class FeatureColumnIdRenderer : TextCellRenderer, IFeatureColumnCellRenderer {
        private float glyphSize2 = 3;
        private int GlyphOffsetX = 5;
        private int GlyphSpacingX = 10;

        /// <summary>
        /// No unit: reads give null and writes are ignored.
        /// </summary>
        public UnitItem? UnitItem { get { return null;} set {;} }

        /// <summary>
        /// Always reports -1, so the decimal settings never affect this renderer.
        /// </summary>
        public int FixedDecimals { get { return -1; }set { ;} }

        public override void RenderContent(CellRenderArgs args) {
            var parentId = args.Row.GetContent(args.Column.Id) as long?;
            // Cells whose content is not a long draw nothing.
            if (!parentId.HasValue) {
                return;
            }

            long parentIdValue = parentId.Value;
            // Ids of zero or less leave the cell blank.
            if(parentIdValue > 0){
                RenderGlyph(args);
                // The text area is shifted right by the glyph spacing so the id does not overlap
                // the glyph.
                args.CellContentBounds.X += GlyphSpacingX;
                args.CellContentBounds.Width -= GlyphSpacingX;
                RenderText(args, parentIdValue.ToString());
            }
        }

        /// <summary>
        /// Draws an antialiased arrow around x0 and the vertical middle of the cell. With
        /// glyphSize2 = 3 it spans 6 by 6 pixels. The old smoothing mode is restored afterwards.
        /// </summary>
        protected void RenderGlyph(CellRenderArgs args){
            var oldSmoothingMode = args.Graphics.SmoothingMode;
            args.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (var pen = new Pen(Color.DarkGray, 1)) {
                float x0 = args.CellContentBounds.X + GlyphOffsetX;
                float y0 = args.CellContentBounds.Y + args.CellContentBounds.Height / 2;

                // A corner marks the arrow head at the upper right. The diagonal below runs from
                // lower left to that corner.
                PointF[] points = new PointF[3] {
                    new PointF { X= x0, Y = y0 - glyphSize2},
                    new PointF { X = x0 + glyphSize2, Y = y0 - glyphSize2},
                    new PointF { X = x0 + glyphSize2, Y = y0},
                };
                args.Graphics.DrawLines(pen, points);
                args.Graphics.DrawLine(pen, x0 - glyphSize2, y0 + glyphSize2, x0 + glyphSize2, y0 - glyphSize2);
            }
            args.Graphics.SmoothingMode = oldSmoothingMode;
        }
    }

    /// <summary>
    /// Draws an object type as an icon, followed by its type name when the cell is wide enough.
    /// </summary>
    class FeatureColumnTypeRenderer : TextCellRenderer, IFeatureColumnCellRenderer {
        private static System.Drawing.Image? m_group;
        private static System.Drawing.Image? m_line3d;
        private static System.Drawing.Image? m_marker;
        private static System.Drawing.Image? m_region;
        private static System.Drawing.Image? m_segment;
        private static System.Drawing.Image? m_surface;
        private static System.Drawing.Image? m_track;
        private static System.Drawing.Image? m_trace;
        
        private static readonly int RequiredTextWidth = 75;
        private static readonly int IconSize = 16;

        /// <summary>
        /// The icons are loaded once for all instances.
        /// </summary>
        static FeatureColumnTypeRenderer() {
            m_group = Resources.grid_group_16;
            m_line3d = Resources.grid_line3d_16;
            m_marker = Resources.grid_marker_16;
            m_region = Resources.grid_region_16;
            m_segment = Resources.grid_segment_16;
            m_surface = Resources.grid_surface_16;
            m_track = Resources.grid_track_16;
            m_trace = Resources.grid_trace_16;  
        }

        /// <summary>
        /// No unit: reads give null and writes are ignored.
        /// </summary>
        public UnitItem? UnitItem { get { return null;} set {;} }

        /// <summary>
        /// Always reports -1, so the decimal settings never affect this renderer.
        /// </summary>
        public int FixedDecimals { get { return -1; }set { ;} }

        public override void RenderContent(CellRenderArgs args) {
            var type = args.Row.GetContent(args.Column.Id) as ObjectTypeFeature;
            if (type != null) {
                System.Drawing.Image? image = null;
                // Each listed TypeValue picks one icon. Any other value leaves image null, so no
                // icon is drawn, but the text is still placed after the icon space.
                switch (type.TypeValue) {
                    case 60:
                        image = m_group;
                        break;
                    case 90:
                        image = m_line3d;
                        break;
                    case 10:
                        image = m_marker;
                        break;
                    case 20:
                        image = m_region;
                        break;
                    case 30:
                        image = m_segment;
                        break;
                    case 70:
                        image = m_surface;
                        break;
                    case 40:
                        image = m_track;
                        break;
                    case 50:
                        image = m_trace;
                        break;
                }
                var contentBounds = args.CellContentBounds;
                // Cells 75 pixels wide or less show only the icon, centered. Wider cells show the
                // icon at the left and the text after it.
                var renderText = contentBounds.Width > RequiredTextWidth;
               
                if(image != null){
                    RenderImage(args, image, !renderText);
                }
                if (renderText) {
                    // The bounds are written back to args so RenderText starts 16 pixels to the
                    // right, after the icon.
                    contentBounds.X += IconSize;
                    contentBounds.Width -= IconSize;
                    args.CellContentBounds = contentBounds;
                    RenderText(args, type.Type);
                }
            }
        }

        /// <summary>
        /// The icon is centered vertically. For example, a height of 20 gives an offset of 2. It is
        /// centered horizontally only when centerImage is true, and drawn at its own size.
        /// </summary>
        protected void RenderImage(CellRenderArgs args, System.Drawing.Image image,bool centerImage){
            var contentBounds = args.CellContentBounds;
            var x0 = centerImage ? (contentBounds.Width - IconSize)/2 + contentBounds.X : contentBounds.X;
            var y0 = (contentBounds.Height - IconSize)/2 + contentBounds.Y ;
            args.Graphics.DrawImageUnscaled(image, x0, y0);            
        }
    }

    /// <summary>
    /// Dialog that toggles fixed decimals and picks a count from 0 to 15, the same range
    /// FeatureColumnRenderer accepts.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    class FeatureColumnSettingsDialog : StatusDialog {
        private CheckBoxDialogPart m_useDecimalsPart;
        private NumericUpDownDialogPart m_numberDecimalsPart;

        public FeatureColumnSettingsDialog() {
            m_useDecimalsPart = new CheckBoxDialogPart();
            m_useDecimalsPart.Text = "Use fixed decimal places";
            m_useDecimalsPart.Checked = true;
            
            m_numberDecimalsPart = new NumericUpDownDialogPart();
            m_numberDecimalsPart.Name = "Decimal places:";
            m_numberDecimalsPart.NumericUpDown.Minimum = 0;
            m_numberDecimalsPart.NumericUpDown.Maximum = 15;
            // 3 stays the shown count whenever the caller passes a value outside the range.
            m_numberDecimalsPart.NumericUpDown.Value = 3;

            // The handler is hooked before the parts are added, so later toggles of UseDecimals
            // enable or disable the spinner.
            m_useDecimalsPart.CheckBox.CheckedChanged += CheckBox_CheckedChanged;
            AddPart(m_useDecimalsPart);
            AddPart(m_numberDecimalsPart);
            CreatePartControls();

            Text = "Configure Column";
            MinimumSize = new System.Drawing.Size(400, 180);
            Size = new System.Drawing.Size(400, 180);

            InfoPanel.Visible = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            FinishButtonText = "OK";
        }

        /// <summary>
        /// The spinner is enabled only while fixed decimals are checked.
        /// </summary>
        private void CheckBox_CheckedChanged(object? sender, EventArgs e) {
            m_numberDecimalsPart.Enabled = UseDecimals;
        }

        public bool UseDecimals {
            get {
                return m_useDecimalsPart.Checked;
            }
            set {
                m_useDecimalsPart.Checked = value;
            }
        }

        public int NumberDecimals {
            get {
                return m_numberDecimalsPart.IntValue;
            }
            set {
                // Out-of-range values, such as -1 for general formatting, are ignored and the
                // current count is kept.
                if (value >= m_numberDecimalsPart.NumericUpDown.Minimum && value <= m_numberDecimalsPart.NumericUpDown.Maximum) {
                    m_numberDecimalsPart.Value = value;
                }
            }
        }
    }
}
