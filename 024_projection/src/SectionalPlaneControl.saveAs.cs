using System;
using System.Windows.Forms;
using calnera.objectstore.math;
using projection.viewer;

namespace projection
{
    partial class SectionalPlaneControl
    {
        /// <summary>
        /// Asks what to save and where: the single sectional plane is computed at full resolution
        /// by a SectionalPlaneSaveAsJob; the complete image set rotated to the plane, or "Open as
        /// Data Transformation", goes to the data transformation's Rotate Stack action.
        /// </summary>
        private void handleSaveAsClick(object sender, EventArgs e)
        {
            ProjectionViewerModel model = m_model;
            if (m_canvas == null || model == null || model.getDocument() == null || model.getScope() == null)
                return;
            ProjectionInfo info = CreateInfo();
            info.FullResolution = true;

            Point3D p = new Point3D();
            Vector3D v = new Vector3D();
            parseDoubleArray(m_point.Text, ref p.X, ref p.Y, ref p.Z);
            parseDoubleArray(m_vector.Text, ref v.X, ref v.Y, ref v.Z);
            Plane3D plane = new Plane3D(p, v);

            using (SaveSectionalPlaneDialog dialog = new SaveSectionalPlaneDialog())
            {
                dialog.InitExistingScopes(info.Document, info.SourceScope);
                DialogResult result = dialog.ShowDialog(this);
                if (result == DialogResult.Retry)
                {
                    calnera.BrowserUI.ActionManager.runAction("datatransformation.rotatestack", model.ViewerContext);
                    return;
                }
                if (result != DialogResult.OK)
                    return;

                string fileName = null, scopeName = null, scopeId = null;
                switch (dialog.SelectedOption)
                {
                    case SaveAsScopeDialog.Option.NewFile: fileName = dialog.FileName; break;
                    case SaveAsScopeDialog.Option.NewScope: scopeName = dialog.NewScopeName; break;
                    case SaveAsScopeDialog.Option.ExistingScope: scopeId = dialog.ExistingScopeId; break;
                    default: return;
                }

                if (dialog.ExportStack)
                {
                    object[] args = { info.SourceScope.Id, plane, info.RangeT, fileName, scopeName, scopeId };
                    calnera.BrowserUI.ActionManager.runAction("datatransformation.rotatestack", model.ViewerContext, args);
                    return;
                }

                SectionalPlaneSaveAsJob job = fileName != null ? SectionalPlaneSaveAsJob.NewFile(info, plane, fileName)
                    : scopeName != null ? SectionalPlaneSaveAsJob.NewScope(info, plane, scopeName)
                    : SectionalPlaneSaveAsJob.ExistingScope(info, plane, scopeId);
                calnera.Browser.JobManager.schedule(job);
            }
        }
    }
}
