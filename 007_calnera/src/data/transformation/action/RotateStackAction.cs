/*
 * Menu action that rotates the current image stack. Both paths first require a document with a
 * stack view scope and an unlocked command stack. Without an argument array it opens the
 * transformation gallery with the free rotation preselected. With a six-element array it builds a
 * source range and a FreeDataRotation from the delivered image name, plane and frame range. It
 * then hands both, with up to three target names, to
 * DataTransformationCommand.ExecuteTransformation.
 */
using System;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using calnera.browser;
// using calnera.browser.logic.pane; (not in this code base; nothing of it is used here)
using calnera.data.transformation.control;
using BrowserControls;
// using calnera.browser.overlay; (not in this code base; nothing of it is used here)
// using calnera.browser.rendering; (not in this code base; nothing of it is used here)
// using calnera.browser.spotting; (not in this code base; nothing of it is used here)
// using ObjectStore; (not in this code base; nothing of it is used here)
using static calnera.BrowserUI;
using Microsoft.Extensions.Logging;

namespace calnera.data.transformation.action
{
    internal class RotateStackAction : UIContributionInfo
    {
        /// <summary>
        /// Set to the viewer context once that context passes both checks in Run.
        /// </summary>
        ViewerContext m_context; 

        public RotateStackAction() :
            base()
        {
            id = "datatransformation.rotatestack";
            label = "Data Transformation: Rotate Stack";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Any missing link in the chain (context, document, stack view model, scope) stops the
            // action with an error box.
            if (viewerContext == null || !viewerContext.hasDocument() || viewerContext.getStackViewModel() == null || viewerContext.getStackViewModel().getScope() == null)
            {
                System.Windows.Forms.MessageBox.Show("Current image set is missing!", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // A locked command stack means another modification is in progress, so rotating now is
            // refused.
            if (viewerContext.getDocument().getCommandStack().isLocked())
            {
                System.Windows.Forms.MessageBox.Show("The document is currently being modified. Please wait for the modification to be completed before rotating the scope.", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            m_context = viewerContext;

            // userData that is null or not an object array yields null here and selects the
            // interactive gallery path.
            object[] args = userData as object[];
            DataTransformationRange sourceRange;
            projection.Range frameRange;
            geometry.FreeDataRotation rotation;
            calnera.objectstore.math.Plane3D plane;

            if (args == null)
            {
                try
                {
                    // The using disposes the gallery after its dialog closes.
                    using (var gallery = new calnera.data.transformation.control.DataTransformationGallery(viewerContext, userData))
                    {
                        gallery.SelectTransformation("calnera.data.transformation.geometry.FreeDataRotation");
                        WindowManager.showDialog(gallery);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the caller never sees the exception.
                    Microsoft.Extensions.Logging.Log4NetCompatibility.Error(LogManager.GetLogger(GetType()), "Rotation Failed", ex);
                }
            }
            else
            {
                // The expected layout is: [0] image name, [1] Plane3D, [2] frame range, and [3] to
                // [5] optional target names.
                if (args.Length != 6)
                {
                    System.Windows.Forms.MessageBox.Show("Cannot execute transformation!", "Error",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                if (args[0] == null || !(args[0] is string))
                {
                    System.Windows.Forms.MessageBox.Show("No source image set has been delivered!", "Error",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                if (args[1] == null || !(args[1] is calnera.objectstore.math.Plane3D))
                {
                    System.Windows.Forms.MessageBox.Show("No plane has been delivered!", "Error",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                if (args[2] == null || !(args[2] is projection.Range))
                {
                    System.Windows.Forms.MessageBox.Show("No time range has been delivered!", "Error",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                // Only all three target slots lacking a string is rejected; one string among them
                // is enough.
                if ((args[3] == null || !(args[3] is string)) &&
                    (args[4] == null || !(args[4] is string)) &&
                    (args[5] == null || !(args[5] is string)))
                {
                    System.Windows.Forms.MessageBox.Show("No target has been delivered!", "Error",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                // source range is required
                sourceRange = new DataTransformationRange(viewerContext.getDocument(), viewerContext.getDocument().ImageContainer.GetImage(args[0] as string));
                frameRange = (projection.Range)args[2];
				// Both ends are shifted down by one, so a delivered range of 1 to 5 becomes frames
				// 0 to 4.
				sourceRange.Frames = new calnera.browser.filter.Range(frameRange.Start - 1, frameRange.End - 1);
                
                // rotation is required
                rotation = new geometry.FreeDataRotation();
                plane = (calnera.objectstore.math.Plane3D)args[1];
                // Each normal component is divided by the image's pixel size on that axis. For
                // example, a normal (0, 0, 1) with a Z pixel size of 0.5 becomes (0, 0, 2) before
                // the rotations are derived.
                rotation.Rotations = geometry.VectorUtils.getRotationsFromProjectionViewer(
                    plane.NormalVector.X / sourceRange.Image.PixelSize.X, 
                    plane.NormalVector.Y / sourceRange.Image.PixelSize.Y,
                    plane.NormalVector.Z / sourceRange.Image.PixelSize.Z);

                // Non-string target slots arrive here as null through the as casts.
                calnera.data.transformation.command.DataTransformationCommand.ExecuteTransformation(
                    sourceRange, // mandatory
                    args[3] as string, // optional
                    args[4] as string, // optional
                    args[5] as string, // optional
                    rotation, 
                    "Rotation");
            }
        }
    }
}
