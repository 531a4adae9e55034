/*
 * Keeps a stack of cleanup handlers and runs them all when the application domain unloads or the
 * process exits. A single instance, created by the static constructor, subscribes to both events.
 * AddHandler pushes under a shared lock, and the unload routine enumerates under the same lock, so
 * registration cannot interleave with cleanup.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace ModuleLoading
{
	internal class ModuleUninitializer : Stack
	{
		internal static ModuleUninitializer _ModuleUninitializer;

		private static object @lock = new object();

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				try
				{
				}
				finally
				{
					// Taking the lock and pushing inside a finally block keeps a thread abort from
					// separating the two steps. PrepareDelegate readies the handler to run later
					// inside a constrained region.
					System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
					RuntimeHelpers.PrepareDelegate(handler);
					this.Push(handler);
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// One delegate serves both events, so each event that fires runs the whole handler
			// stack.
			EventHandler value = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				try
				{
				}
				finally
				{
					System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
					// Stack enumeration starts at the top, so handlers run in reverse order of
					// registration.
					IEnumerator enumerator = this.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							((EventHandler)enumerator.Current).Invoke(source, arguments);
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
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}
	}
}
