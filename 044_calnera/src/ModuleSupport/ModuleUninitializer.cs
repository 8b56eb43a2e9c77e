/*
 * Process-wide last-in-first-out list of cleanup handlers. A single static instance, created by
 * the static field initializer, subscribes its own handler to the current domain's DomainUnload
 * and ProcessExit events. AddHandler pushes handlers under a shared lock, and when either event
 * fires the registered handlers run with that event's source and arguments.
 */
using System.Collections;

namespace ModuleSupport
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Security;
	using System.Threading;

	internal class ModuleUninitializer : Stack
	{
		private static object _lock = new object();
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
		
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try {
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(ModuleUninitializer._lock, ref lockTaken);
				// PrepareDelegate compiles the handler ahead of time so it can run inside the
				// constrained region during unload.
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			} finally {
				if (lockTaken) {
					Monitor.Exit(ModuleUninitializer._lock);
				}
			}
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(this.SingletonDomainUnload);
			AppDomain currentDomain = AppDomain.CurrentDomain;
			currentDomain.DomainUnload += handler;
			AppDomain currentDomain1 = AppDomain.CurrentDomain;
			currentDomain1.ProcessExit += handler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try {
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(ModuleUninitializer._lock, ref lockTaken);
				// Stack enumeration yields items from the most recently pushed to the first, so
				// handlers run in reverse registration order.
				IEnumerator enumerator = this.GetEnumerator();
				IDisposable disposable = enumerator as IDisposable;
				try {
					while (enumerator.MoveNext()) {
						((EventHandler)enumerator.Current).Invoke(source, arguments);
					}
				}
                finally
                {
                    disposable?.Dispose();
                }
			} finally {
				if (lockTaken) {
					Monitor.Exit(ModuleUninitializer._lock);
				}
			}
		}
	}
}
