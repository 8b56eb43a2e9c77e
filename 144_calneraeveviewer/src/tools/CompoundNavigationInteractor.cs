/*
 * Combines two interactors so one tool can both act and navigate. Keys go to the navigation
 * interactor while it is tracking a press, and to the main one otherwise. A press always goes to
 * navigation. Once the pointer moves more than 2 pixels, the press becomes a drag and the moves go
 * to navigation. A press released without dragging is replayed to the main interactor as a full
 * click. The press flags and the down location live here and are cleared on every mouse up.
 */
using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using calnera.eve;
using calnera.eveviewer.tools;

namespace calnera.eveviewer.tools
{
    internal class CompoundNavigationInteractor : ToolInteractorBase, Interactor
    {
        private readonly Interactor main;
        private readonly ExtendedTransformationInteractor navigation;
        private bool isMouseDown = false;
        private bool isClickAndDrag = false;
        private Point mouseDownLocation;

        public CompoundNavigationInteractor(
            Interactor main,
            ExtendedTransformationInteractor navigation,
            EveViewerModel viewerModel,
            Tool tool) : base(viewerModel, tool)
        {
            // Both parts are required because every handler below calls them without a null check.
            if (main != null && navigation != null)
            {
                this.main = main;
                this.navigation = navigation;
            }
            else
            {
                throw new System.ArgumentException("Neither of the compound interactors are allowed to be null.");
            }
        }

        public void handleKeyDown(Keys key)
        {
            if (navigation.IsInteracting)
            {
                navigation.handleKeyDown(key);
            }
            else
            {
                main.handleKeyDown(key);
            }

            // Runs after either branch so the cursor follows the navigation state even when the
            // main interactor took the key.
            navigation.UpdateCursor();
        }

        public void handleKeyUp(Keys key)
        {
            if (navigation.IsInteracting)
            {
                navigation.handleKeyUp(key);
            }
            else
            {
                main.handleKeyUp(key);
            }

            // Passing true lets a secondary navigation interactor reset the override cursor when
            // the key is released.
            navigation.UpdateCursor(true);
        }

        public void handleMouseDoubleClick(System.Drawing.Point location, MouseButtons button)
        {
            main.handleMouseDoubleClick(location, button);
        }

        public void handleMouseDown(System.Drawing.Point location, MouseButtons button)
        {
            // While a press is held, further presses are dropped here, so neither interactor sees
            // a second button.
            if (isMouseDown) { return; }

            isMouseDown = true;
            mouseDownLocation = location;

            // Only the middle button reaches the main interactor at once. For other buttons, main
            // gets the down event only at mouse up, once it is known that no drag happened.
            if (button == MouseButtons.Middle)
            {
                main.handleMouseDown(location, button);
            }

            navigation.handleMouseDown(location, button);
        }

        public void handleMouseMove(System.Drawing.Point newLoc)
        {
            // The drag threshold is more than 2 pixels on either axis. For example, down at
            // (10,10) and a move to (13,10) gives 3 > 2, so moved is true.
            var moved = System.Math.Abs(newLoc.X - mouseDownLocation.X) > 2 ||
                          System.Math.Abs(newLoc.Y - mouseDownLocation.Y) > 2;

            // The move that crosses the threshold only sets the drag flag and is not forwarded.
            // Later moves, and all moves in alt mode, go to navigation.
            if (isClickAndDrag || IsInAltMode())
            {
                navigation.handleMouseMove(newLoc);
            }
            else if (isMouseDown && moved)
            {
                isClickAndDrag = true;
            }
            else if (!isMouseDown)
            {
                // Hover moves reach the main interactor only when no button is held. Small moves
                // during a press go to neither interactor.
                main.handleMouseMove(newLoc);
            }
        }

        public void handleMouseUp(System.Drawing.Point location, MouseButtons button)
        {
            navigation.handleMouseUp(location, button);

            // A plain click on a non-middle button, outside alt mode, is replayed as a down then
            // an up. Main never received the down, which handleMouseDown held back.
            if (!(isClickAndDrag || button == MouseButtons.Middle || IsInAltMode()))
            {
                main.handleMouseDown(location, button);
                main.handleMouseUp(location, button);
            }
            else if (button == MouseButtons.Middle)
            {
                // For the middle button, main already got the down in handleMouseDown, so only the
                // up is sent.
                main.handleMouseUp(location, button);
            }

            // Resetting both flags here ends the gesture. A missing mouse up would leave
            // isMouseDown set and block every later press.
            isClickAndDrag = false;
            isMouseDown = false;
        }

        public void handleMouseWheel(float delta, System.Drawing.Point location)
        {
            navigation.handleMouseWheel(delta, location);
        }

        public void disengage(bool rerender)
        {
            main.disengage(rerender);
            navigation.disengage(rerender);
        }

        public override bool HasActiveNonSliceInteraction
        {
            // Reports activity for the whole time a button is held, whether it turns into a drag
            // or a click.
            get => isMouseDown;
        }
    }

}
