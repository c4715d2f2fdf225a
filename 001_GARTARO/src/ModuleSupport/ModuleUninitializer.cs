/*
 * Keeps a process-wide singleton stack of EventHandler callbacks and runs them when the app domain
 * unloads or the process exits. The static constructor creates the lock, then the one instance,
 * whose constructor subscribes the unload method to both events. AddHandler pushes under the lock,
 * and unloading iterates under the same lock.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ModuleSupport
{
	internal class ModuleUninitializer : Stack
	{
		[System.Security.SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				// The lockTaken flag ensures that Exit runs only if Enter actually acquired the
				// lock.
				Monitor.Enter(Lock, ref lockTaken);
				// Prepares the handler in advance so it can be called at unload.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(Lock);
				}
			}
		}

		[System.Security.SecurityCritical]
		static ModuleUninitializer()
		{
			Lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[System.Security.SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			// Both events get the same delegate, so the stored handlers run on either event, and
			// again if both fire.
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[System.Runtime.ConstrainedExecution.PrePrepareMethod]
		[System.Security.SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(Lock, ref lockTaken);
				IEnumerator enumerator = GetEnumerator();
				try
				{
					// A Stack yields the newest item first, so handlers run in reverse order of
					// registration. A handler that throws skips the rest, but the finally blocks
					// still release the lock.
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current)(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(Lock);
				}
			}
		}

		private static object Lock;

		internal static ModuleUninitializer _ModuleUninitializer;
	}
}
