/*
 * With -install the updater runs the plugin installer without a window and, if -appdata is given,
 * writes app-data mode and update flags into the target application's config file. Without
 * -install it first applies browser.patch through UpdateDialog when that file exists, stops unless
 * the patch succeeded, and then shows PluginUpdateDialog. In both modes -source overrides the
 * installer's source directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DrameVo.Installer;

namespace DrameVo
{
  class Argument
  {
    public Argument(string name, bool requiresValue = false)
    {
      Name = name;
      RequiresValue = requiresValue;
    }

    public string Name { get; private set; }

    public bool Specified { get; set; }

    public bool RequiresValue { get; private set; }

    public string Value { get; set; }
  }

  static class Program
  {
    /// <summary>
    /// Matching is exact and case-sensitive, and unknown tokens are ignored. A value-taking switch
    /// consumes the next token whatever it is, so '-source -install' sets source to '-install' and
    /// -install is not seen. As the last token it is Specified with a null Value. A repeated switch
    /// keeps the last value.
    /// </summary>
    private static void ParseCommandLine(string[] args, params Argument[] arguments)
    {
      for (int i = 0; i < args.Length; i++)
      {
        string arg = args[i];

        Argument argument = arguments.FirstOrDefault(x => x.Name == arg);
        if (argument != null)
        {
          argument.Specified = true;
          if (argument.RequiresValue)
          {
            if (i < args.Length - 1)
            {
              argument.Value = args[++i];
            }
          }
        }
      }
    }

    [STAThread]
    static void Main(string[] args)
    {
      var installArg = new Argument("-install");
      var sourceArg = new Argument("-source", true);
      var appDataArg = new Argument("-appdata", true);

      ParseCommandLine(args, installArg, sourceArg, appDataArg);

      // default value
      var pathInfo = new InstallPathInfo();

      if (sourceArg.Specified)
      {
        pathInfo.SourceDirectory = sourceArg.Value;
      }

      if (installArg.Specified)
      {
        // silent installation (run plugin updater)
        var pluginInstaller = new PluginInstaller(pathInfo);
        pluginInstaller.Run(null);

        if (appDataArg.Specified)
        {
          var config = new Dictionary<string, string>();

          // An unrecognised value leaves both app-data keys unset, but the two flags below are
          // still written.
          switch (appDataArg.Value.ToLower())
          {
            // local AppData
            case "single":
              config["NoAppData"] = "0";
              config["SingleUserMode"] = "1";
              break;

            // shared AppData
            case "all":
              config["NoAppData"] = "0";
              config["SingleUserMode"] = "0";
              break;

            // dedicated AppData directory
            case "no":
              config["NoAppData"] = "1";
              config["SingleUserMode"] = "0";
              break;
          }

          // Set again the new settings since the updater is run at the end of the setup process
          config["InstallPlugins"] = "0";
          config["EnableWhatsNew"] = "1";

          // Set settings for the update process
          AppConfigUtil.UpdateSettings(config);
        }
      }
      else
      {
        FileInfo patchFile = new FileInfo(Path.Combine(Application.StartupPath, "browser.patch"));

        if (patchFile.Exists)
        {
          // start update application
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          UpdateDialog dialog = new UpdateDialog();

          Application.Run(dialog);

          // check update result
          switch (dialog.UpdateResult)
          {
            case UpdateResult.Successful:
              // update was successful, proceed with start of plugin updater
              break;

            // Any result but Successful, including a cancel while waiting for the application to
            // close, ends the program without the plugin updater.
            default:
              return;
          }
        }

        // patchFile.Exists keeps the value from its first read, so it stays true after
        // UpdateDialog deletes the patch. This skips a second SetCompatibleTextRenderingDefault
        // call, which must come before the first window is created.
        if (!patchFile.Exists)
        {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
        }

        var pluginDialog = new PluginUpdateDialog();
        pluginDialog.InstallPathInfo = pathInfo;

        Application.Run(pluginDialog);
      }
    }
  }
}
