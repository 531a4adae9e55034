/*
 * Owns a native date-time pointer and passes it to Module1.delete with size 24. Dispose(true)
 * deletes the pointer and then clears the field, while the finalizer path deletes it through
 * FinalizeInstance.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOLWrapper
{
	public class NativeDateTimeHandle : IDisposable
	{
		private unsafe iol.DateTime* m_Instance;

		public unsafe NativeDateTimeHandle(iol.DateTime* instance)
		{
			this.m_Instance = instance;
		}

		private unsafe void ReleaseInstance()
		{
			Module1.delete(this.m_Instance, 24UL);
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			Module1.delete(this.m_Instance, 24UL);
			GC.KeepAlive(this);
		}

		public unsafe iol.DateTime* GetInstance()
		{
			iol.DateTime* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// Clearing the field after delete leaves GetInstance returning null rather than
				// the released pointer.
				Module1.delete(this.m_Instance, 24UL);
				this.m_Instance = null;
				GC.KeepAlive(this);
			}
			else
			{
				this.FinalizeInstance();
			}
		}

		~NativeDateTimeHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
