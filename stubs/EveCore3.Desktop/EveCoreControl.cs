// Stand-in for the native EVE render engine (EveCore3) and its desktop host control, which are
// not available here. The engine is a GPU renderer: this stand-in keeps the state the viewer
// sets and reads back (models, camera, settings, interactors), draws nothing and reports no GPU.
using System.Windows.Controls;

namespace calnera.eve.desktop
{
    /// <summary>The WPF control the engine renders into; it hosts one engine instance.</summary>
    public class EveCoreControl : Border
    {
        public EveCore EveCore { get; private set; }

        public void SetAndAttachExternalEveCoreInstance(EveCore eveCore)
        {
            EveCore = eveCore;
        }

        public void RemoveAndDetachExternalEveCoreInstance()
        {
            EveCore = null;
        }

        public bool ShowStats { get; set; }
    }
}
