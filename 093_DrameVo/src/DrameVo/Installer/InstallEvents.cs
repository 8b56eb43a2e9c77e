/*
 * Concrete install events that only fix the event type, object kind and identifier passed to
 * InstallEvent. Fragment and module events carry a caller-supplied id and exist for both install
 * and uninstall. The browser update is always an install event with the fixed id 'browser'.
 */
using System;

namespace DrameVo.Installer
{
  class FragmentInstalledEvent : InstallEvent
  {
    public FragmentInstalledEvent(String fragmentId)
      : base(InstallEventType.Install, InstallEventObject.Fragment, fragmentId) {
    }
  }

  class ModuleInstalledEvent : InstallEvent
  {
    public ModuleInstalledEvent(String moduleId)
      : base(InstallEventType.Install, InstallEventObject.Module, moduleId) {
    }
  }

  class FragmentUninstalledEvent : InstallEvent
  {
    public FragmentUninstalledEvent(String fragmentId)
      : base(InstallEventType.Uninstall, InstallEventObject.Fragment, fragmentId) {
    }
  }

  class ModuleUninstalledEvent : InstallEvent
  {
    public ModuleUninstalledEvent(String moduleId)
      : base(InstallEventType.Uninstall, InstallEventObject.Module, moduleId) {
    }
  }

  class BrowserUpdatedEvent : InstallEvent
  {
    public BrowserUpdatedEvent()
      : base(InstallEventType.Install, InstallEventObject.Browser, "browser") {
    }
  }
}
