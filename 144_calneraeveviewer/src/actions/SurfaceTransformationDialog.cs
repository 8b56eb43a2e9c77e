using System;
using System.Drawing;
using System.Windows.Forms;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.meshing;
using SharpDX;

namespace calnera.eveviewer.actions
{
    /// <summary>
    /// Edits the transformation (translation in voxels, rotation in degrees, scaling) of the selected surface
    /// object; OK stores it with the surface's mesh as an undoable command, the bounds moved with the translation.
    /// </summary>
    internal class SurfaceTransformationDialog : Form
    {
        private readonly NumericUpDown[] m_values = new NumericUpDown[9];

        internal SurfaceTransformationDialog(Transformation transformation, string title = "Transform Surface")
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(330, 150);
            string[] rows = { "Translation", "Rotation (°)", "Scaling" };
            Vector3[] current = { transformation.Translate, transformation.EulerAngles, transformation.Scale };
            for (int row = 0; row < 3; row++)
            {
                Controls.Add(new Label { Text = rows[row], Location = new System.Drawing.Point(10, 14 + row * 30), AutoSize = true });
                for (int axis = 0; axis < 3; axis++)
                {
                    var value = new NumericUpDown
                    {
                        Minimum = -100000, Maximum = 100000, DecimalPlaces = 2,
                        Location = new System.Drawing.Point(100 + axis * 75, 10 + row * 30), Width = 70,
                        Value = (decimal)current[row][axis],
                    };
                    m_values[row * 3 + axis] = value;
                    Controls.Add(value);
                }
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(160, 112) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(245, 112) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        internal Transformation Transformation => new Transformation
        {
            Translate = new Vector3((float)m_values[0].Value, (float)m_values[1].Value, (float)m_values[2].Value),
            EulerAngles = new Vector3((float)m_values[3].Value, (float)m_values[4].Value, (float)m_values[5].Value),
            Scale = new Vector3((float)m_values[6].Value, (float)m_values[7].Value, (float)m_values[8].Value),
        };

        /// <summary>Opens the dialog for the single selected surface of the view; other selections open nothing.</summary>
        public static void ShowInstance(StackViewModel model)
        {
            long id = model.getViewSelection().GetSingle();
            if (id < 0)
                return;
            bool useAnalysis = model.ObjectSettings.UseAnalysis;
            Document document = model.getDocument();
            Mesh mesh;
            ObjectBounds bounds;
            using (var commands = document.GetObjectStoreFactory(useAnalysis).CreateCommands())
            {
                if (commands.GetObjectType(id) != ObjectTypes.Surface)
                    return;
                mesh = commands.GetSurfaceMesh(id);
                bounds = commands.GetObject(id)?.Bounds;
            }
            if (mesh == null || bounds == null)
                return;

            Transformation old = TriangleMeshIO.DeserializeTransformFromBytes(mesh.Transformation);
            using (var dialog = new SurfaceTransformationDialog(old))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                Update(document, useAnalysis, id, mesh, bounds, dialog.Transformation);
            }
        }

        /// <summary>Stores the surface's new transformation with its mesh, the bounds moved with the translation, as an undoable command.</summary>
        internal static void Update(Document document, bool useAnalysis, long id, Mesh mesh, ObjectBounds bounds, Transformation changed)
        {
            Transformation old = TriangleMeshIO.DeserializeTransformFromBytes(mesh.Transformation);
            Vector3 shift = changed.Translate - old.Translate;
            var newBounds = new ObjectBounds(bounds.X1 + (int)Math.Round(shift.X), bounds.X2 + (int)Math.Round(shift.X),
                bounds.Y1 + (int)Math.Round(shift.Y), bounds.Y2 + (int)Math.Round(shift.Y),
                bounds.Z1 + (int)Math.Round(shift.Z), bounds.Z2 + (int)Math.Round(shift.Z), bounds.T1, bounds.T2);
            var newMesh = new Mesh
            {
                Id = mesh.Id, Data = mesh.Data, Materials = mesh.Materials, Metadata = mesh.Metadata, Flags = mesh.Flags,
                Transformation = TriangleMeshIO.SerializeTransformToBytes(changed),
            };
            var command = new UpdateSurfaceCommand(document, id, mesh, bounds, newMesh, newBounds) { UseAnalysisStore = useAnalysis, PutIntoHistory = true };
            document.executeCommand(command);
        }
    }
}
