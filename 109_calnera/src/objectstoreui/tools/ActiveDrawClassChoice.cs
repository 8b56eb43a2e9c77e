/*
 * Exposes the active draw app's classes as a hidden-when-disabled list-box choice whose value is a
 * class index. Choices, names and color icons are all read from the model's
 * ActiveDrawObjectsApp.Classes array, and the value maps to and from the model's
 * ActiveSimpleDrawClass. Setting a new index writes the chosen class back to the model and raises
 * ValueChanged.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.browser.drawing;
using calnera.shareui.tools.actions;

namespace calnera.objectstoreui.tools {
    internal class ActiveDrawClassChoice : DrawToolAction,ChoiceBasedAction,ValueBasedAction<int> {
        
        public ActiveDrawClassChoice(DrawTool tool) : base(tool) {
        }

        #region IToolAction

        public override string Label => "Class";

        public override ActionCategory Category => DrawToolActions.ClassesCategory;

        public override Image Icon => null;

        public override bool Enabled => this.GetModel().HasActiveDrawObjectsApp;

        #endregion IToolAction

        #region ValueBasedAction

        public ChoiceUiElementHint UiElementHint => ChoiceUiElementHint.ListBox;

        public override bool ShowInToolbar => false;

        public override bool Hidden => !Enabled;

        public bool HiddenIfSingleChoice => false;

        /// <summary>
        /// Indices 0 to n-1 for n classes, or an empty array when there is no active draw app.
        /// </summary>
        public int[] Choices => Enumerable.Range(0, this.GetModel().HasActiveDrawObjectsApp ? this.GetModel().ActiveDrawObjectsApp.Classes.Length : 0).ToArray();

        public int Value {
            // Matches classes by Name, so the result is -1 when no class matches the active
            // class's name, and 0 when there is no active draw app.
            get => this.GetModel().HasActiveDrawObjectsApp
                    ? Array.FindIndex(this.GetModel().ActiveDrawObjectsApp.Classes, c => c.Name.Equals(this.GetModel().ActiveSimpleDrawClass.Name))
                    : 0;
            set {
                var old = Value;
                var choices = this.GetModel().ActiveDrawObjectsApp.Classes;
                // Writes and raises ValueChanged only for a new index below the class count. For
                // example, with 3 classes, setting 3 is ignored.
                if (value != old && value < choices.Length) {
                    this.GetModel().ActiveSimpleDrawClass = choices[value];
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event ValueChangedEventHandler ValueChanged;

        #endregion ValueBasedAction

        #region ChoiceBasedAction

        public Image IconOfChoice(int choice) => GetColorBox(AbstractDrawTool.GetClassStyleColor(this.GetModel().ActiveDrawObjectsApp.Classes[choice]));

        public string NameOfChoice(int choice) => this.GetModel().ActiveDrawObjectsApp.Classes[choice].Name;

        /// <summary>
        /// Choice 2 maps to Keys.D2, the top-row digit key.
        /// </summary>
        public Keys ShortcutKeyOfChoice(int choice) => Keys.D0 + choice;

        #endregion ChoiceBasedAction

        public override bool RunAction() => true;

        /// <summary>
        /// Builds a 16x16 bitmap filled entirely with the class color to serve as the choice icon.
        /// </summary>
        private Image GetColorBox(Color color) {
            var bmp = new Bitmap(16,16);
            Graphics.FromImage(bmp).Clear(color);
            return bmp;
        }
    }
}
