/*
 * Lets code await UIHelper.Thread to continue on the UI dispatcher: on its thread the await
 * finishes at once, otherwise the continuation runs there through a synchronous Invoke.
 */
using System;
using Zenlelio.PA.App.UI.ViewModels.Dependencies;

namespace Zenlelio.PA.App.UI.ViewModels.Helpers
{
	public struct DispatcherAwaiter : System.Runtime.CompilerServices.INotifyCompletion
	{
		public bool IsCompleted => Globals.UIDispatcher.CheckAccess();

		public void OnCompleted(Action continuation)
		{
			Globals.UIDispatcher.Invoke(continuation);
		}

		public void GetResult() { }

		public DispatcherAwaiter GetAwaiter()
		{
			return this;
		}
	}

	public class UIHelper
	{
		public static DispatcherAwaiter Thread =>
			new DispatcherAwaiter();
	}
}
