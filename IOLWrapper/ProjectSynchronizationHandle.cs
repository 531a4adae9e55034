/*
 * Owns a native synchronization handler through an 8-byte block that stores its pointer. The
 * constructor allocates the block and writes the pointer into it, and GetInstance reads it back.
 * Both release paths pass the block to Module1.DestroySynchronizationHandle with argument 1.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using std;

namespace IOLWrapper
{
	public class ProjectSynchronizationHandle : IDisposable
	{
		private unsafe NativeSynchronizationHandle* m_Instance;

		private unsafe void ReleaseInstance()
		{
			NativeSynchronizationHandle* instance = this.m_Instance;
			if (instance != null)
			{
				// Only this path clears the field, so a repeated Dispose skips the native call.
				Module1.DestroySynchronizationHandle(instance, 1U);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			NativeSynchronizationHandle* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroySynchronizationHandle(instance, 1U);
			}
			GC.KeepAlive(this);
		}

		public unsafe iol.details.ProjectSynchronizationHandlerImpl* GetInstance()
		{
			// The first 8 bytes of the block hold the handler pointer, which is valid only until
			// release.
			iol.details.ProjectSynchronizationHandlerImpl* result = (iol.details.ProjectSynchronizationHandlerImpl*)*(long*)this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseInstance();
			}
			else
			{
				this.FinalizeInstance();
			}
		}

		~ProjectSynchronizationHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe ProjectSynchronizationHandle(iol.details.ProjectSynchronizationHandlerImpl* instance)
		{
			// Unlike ProjectHandle, the pointer is copied rather than moved from a source slot. If
			// the allocation returns null, this handle holds nothing.
			NativeSynchronizationHandle* allocated = (NativeSynchronizationHandle*)Module1.AllocateBlock(8UL);
			NativeSynchronizationHandle* owner;
			if (allocated != null)
			{
				*(long*)allocated = (long)instance;
				owner = allocated;
			}
			else
			{
				owner = null;
			}
			this.m_Instance = owner;
			GC.KeepAlive(this);
		}
	}
}
