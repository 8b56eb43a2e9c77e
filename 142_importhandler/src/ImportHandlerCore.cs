/*
 * Gives the import code static access to host services. Dialogs, tile sorter support, the error
 * handler and the save-on-finish setting go through an Instance registered with Init. Thread
 * checks and marshalling go to the browser UI. Init must run before any Instance-backed call,
 * because _instance starts null and is used without a check.
 */
using System;
using System.Windows.Forms;

using System.Windows.Threading;

using calnera.ImageAbstraction;

using calnera.MediaHandler;

namespace importhandler
{
	public class ImportHandlerCore
	{
		public abstract class Instance
		{
			public abstract DialogResult ShowDialog(Form dialog);
			public abstract bool HasTileSorter();
            public abstract IErrorHandler GetErrorHandler();
			public abstract bool SaveOnFinish();
        }
		/// <summary>
		/// One host implementation shared by all callers; each call to Init replaces it.
		/// </summary>
		private static Instance _instance = null;

        public static DialogResult ShowDialog(Form dialog)
		{
			return _instance.ShowDialog(dialog);
		}

		public static bool HasTileSorter()
		{
			return _instance.HasTileSorter();
		}

		public static bool SaveOnFinish()
		{
			return _instance.SaveOnFinish();
		}

		/// <summary>
		/// Checks against the host's UI thread (the main window's), where the dialogs run.
		/// </summary>
		public static bool InvokeRequired
		{
			get
			{
				return calnera.BrowserUI.InvokeRequired;
			}
		}

		public static void BeginInvoke(Delegate method, params object[] args)
		{
			calnera.BrowserUI.RunAsync(method, args);
		}

		public static object Invoke(Delegate method, params object[] args)
		{
			return calnera.BrowserUI.RunUI(method, args);
		}

		public static IErrorHandler GetErrorHandler()
        {
            return _instance.GetErrorHandler();
        }

        public static void Init(Instance instance)
		{
			_instance = instance;
		}
	}
}
