/*
 * Bridges native synchronization progress and cancellation to an IProgressSynchronization. The
 * constructor creates a native handler and registers this object with it. Both properties read and
 * write through to the stored interface.
 */
using System.Runtime.InteropServices;
using System;

namespace IOLWrapper
{
	public class ManagedProjectSynchronizationHandler : ProjectSynchronizationHandle
	{
		private IProgressSynchronization synchro_;

		public bool IsSynchronizationCancel
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.synchro_.IsSynchronizationCanceled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.synchro_.IsSynchronizationCanceled = value;
			}
		}

		public double SynchronizationProgress
		{
			get
			{
				return this.synchro_.SynchronizationProgress;
			}
			set
			{
				this.synchro_.SynchronizationProgress = value;
			}
		}

		public unsafe ManagedProjectSynchronizationHandler(IProgressSynchronization synchro) : base(Module1.NewSynchronizationHandler())
		{
			// Assigned before registration, so synchro_ is already set once the native handler
			// holds this object. A null synchro makes both properties throw
			// NullReferenceException.
			this.synchro_ = synchro;
			Module1.SetSynchronizationHandler(this.GetInstance(), this);
			GC.KeepAlive(this);
		}
	}
}
