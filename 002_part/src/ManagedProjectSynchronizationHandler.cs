using System.Runtime.InteropServices;

namespace IOLWrapper
{
	public partial class ManagedProjectSynchronizationHandler : ProjectSynchronizationHandle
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
	}
}
