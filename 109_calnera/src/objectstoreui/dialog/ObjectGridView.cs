/*
 * Adapts GridView to an ObjectGridViewModel. Before a model swap, the outgoing model's Columns is
 * cleared; afterwards the new model gets this view's Columns and supplies the grid's selection.
 * The view also keeps the Delete key for itself, reuses one header menu for every column, and
 * lists feature columns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using calnera.gridview;
using calnera.objectstore.features;

namespace calnera.objectstoreui.dialog {
	class ObjectGridView : GridView {
		public ObjectGridView() {
		}

		public FeatureColumnContextMenu HeaderContextMenu { get; set; }

		public ObjectGridViewModel ObjectModel {
			get {
				return this.Model as ObjectGridViewModel;
			}
		}

		public ObjectGridViewSelection Selection {
			get {
				return base.Selection as ObjectGridViewSelection;
			}
		}

		protected override void OnModelChanging() {
			var model = this.ObjectModel;
			if (model != null) {
				model.Columns = null;
			}
		}

		protected override void OnModelChanged() {
			var model = this.ObjectModel;
			if (model != null) {
				model.Columns = this.Columns;
			}

			// A model that is not an ObjectGridViewModel leaves the grid with a null selection.
			base.Selection = this.ObjectModel?.SelectionModel;
		}

		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e) {
			if (e.KeyCode == Keys.Delete) {
				// Marking Delete as an input key makes the control receive its KeyDown instead of
				// letting the form treat it as a dialog key.
				e.IsInputKey = true;
				return;
			}
			base.OnPreviewKeyDown(e);
		}

		protected override ContextMenuStrip GetColumnHeaderContextMenu(GridViewColumn column) {
			if (this.HeaderContextMenu != null) {
				// The same menu instance serves every header; a column that is not a FeatureColumn
				// sets Column to null.
				this.HeaderContextMenu.Column = column as FeatureColumn;
			}

			return this.HeaderContextMenu;
		}

		public IEnumerable<FeatureColumn> GetFeatureColumns(bool excludeFixed = false) {
			// ToArray takes a snapshot, so later column changes do not alter the lazily filtered
			// result.
			IEnumerable<FeatureColumn> columns = this.Columns.ToArray().OfType<FeatureColumn>();

			if (excludeFixed) {
				var fixedFeatures = KnownFeatures.FixedUIFeatures;

				// A column is dropped only when both its feature id and value index match one
				// fixed entry.
				columns = columns.Where(c => !fixedFeatures.Any(f => c.Feature.Id == f.FeatureId && c.ValueIndex == f.ValueIndex));
			}

			return columns;
		}
	}
}
