using System;
using System.Windows.Forms;

namespace projection
{
    internal partial class ProjectionSettingsControl
    {
        /// <summary>
        /// Asks where the projection goes (a new or existing image set, or a new file) and
        /// computes it there at full resolution as a background job.
        /// </summary>
        private void handleSaveAsClick(object sender, EventArgs e)
        {
            ProjectionInfo info = CreateInfo();
            if (info.Document == null || info.SourceScope == null)
                return;
            info.FullResolution = true;

            using (SaveProjectionDialog dialog = new SaveProjectionDialog(false))
            {
                dialog.InitExistingScopes(info.Document, info.SourceScope);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                ProjectionSaveAsJob job;
                switch (dialog.SelectedOption)
                {
                    case SaveAsScopeDialog.Option.NewScope:
                        job = ProjectionSaveAsJob.NewScope(info, dialog.NewScopeName);
                        break;
                    case SaveAsScopeDialog.Option.ExistingScope:
                        job = ProjectionSaveAsJob.ExistingScope(info, dialog.ExistingScopeId);
                        break;
                    case SaveAsScopeDialog.Option.NewFile:
                        job = ProjectionSaveAsJob.NewFile(info, dialog.FileName);
                        break;
                    default:
                        return;
                }
                calnera.Browser.JobManager.schedule(job);
            }
        }
    }
}
