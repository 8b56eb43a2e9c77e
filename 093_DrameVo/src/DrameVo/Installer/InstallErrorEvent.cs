/*
 * Error event with one entry: 'generic error: ' followed by the exception's message.
 */
using System;

namespace DrameVo.Installer
{
 class InstallErrorEvent : InstallEvent
  {
    public InstallErrorEvent(Exception ex)
      : base(InstallEventType.Error, InstallEventObject.Error, "error") {

      base.AddError("generic error", ex);
    }
  }
}
