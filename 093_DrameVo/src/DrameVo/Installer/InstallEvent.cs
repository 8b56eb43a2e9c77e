/*
 * Collects the directories, files and errors seen while one item is processed and renders them as
 * an XML fragment. Subclasses fix the event type, object kind and identifier through the
 * constructor. The On... methods have zip event handler signatures so they can be subscribed to a
 * ZipHelper. ToXml reflects whatever has been collected at the moment it is called.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace DrameVo.Installer
{
  abstract class InstallEvent
  {
    private InstallEventType m_eventType;
    private InstallEventObject m_eventObject;
    private string m_objectName;
    private StringCollection m_errors = new System.Collections.Specialized.StringCollection();
    private StringCollection m_directories = new System.Collections.Specialized.StringCollection();
    private StringCollection m_files = new System.Collections.Specialized.StringCollection();

    public InstallEvent(InstallEventType eventType,
      InstallEventObject eventObject, string objectName)
    {
      this.m_eventType = eventType;
      this.m_eventObject = eventObject;
      this.m_objectName = objectName;
    }

    public String ToXml()
    {
      String eventType;
      switch (m_eventType)
      {
        case InstallEventType.Error:
          eventType = "error";
          break;

        case InstallEventType.Install:
          eventType = "install";
          break;

        case InstallEventType.Uninstall:
          eventType = "uninstall";
          break;

        default:
          eventType = "unknown";
          break;
      }

      String eventObject;
      switch (m_eventObject)
      {
        case InstallEventObject.Error:
          eventObject = "error";
          break;

        case InstallEventObject.Browser:
          eventObject = "browser";
          break;

        case InstallEventObject.Module:
          eventObject = "module";
          break;

        case InstallEventObject.Fragment:
          eventObject = "fragment";
          break;

        default:
          eventObject = "unknown";
          break;
      }

      var sb = new StringBuilder();
      sb.AppendFormat("<{0} type=\"{1}\" id=\"{2}\">", eventType, eventObject, this.m_objectName);
      sb.AppendLine();

      // Children are grouped by kind, directories then files then errors, not in the order they
      // were recorded.
      foreach (String directory in this.m_directories)
      {
        sb.AppendFormat("\t<directory name=\"{0}\"/>", directory);
        sb.AppendLine();
      }

      foreach (String file in this.m_files)
      {
        sb.AppendFormat("\t<file name=\"{0}\"/>", file);
        sb.AppendLine();
      }

      foreach (String error in this.m_errors)
      {
        sb.AppendFormat("\t<error message=\"{0}\"/>", error);
        sb.AppendLine();
      }

      sb.AppendFormat("</{0}>", eventType);
      sb.AppendLine();

      return sb.ToString();
    }

    public void AddError(String errorMessage)
    {
      this.m_errors.Add(errorMessage);
    }

    public void AddError(String errorMessage, Exception ex)
    {
      // Only the exception's Message is kept, appended after ': '.
      this.m_errors.Add(errorMessage + ": " + ex.Message);
    }

    public void OnProcessDirectory(Object sender, ZipEventArgs args)
    {
      this.m_directories.Add(args.Name);
    }

    public void OnDirectoryFailure(Object sender, ZipEventArgs args)
    {
      this.AddError("Failure processing directory: " + args.Name, args.Exception);
    }

    public void OnCompletedFile(Object sender, ZipEventArgs args)
    {
      this.m_files.Add(args.Name);
    }

    public void OnFileFailure(Object sender, ZipEventArgs args)
    {
      this.AddError("Failure processing file: " + args.Name, args.Exception);
    }
  }

}
