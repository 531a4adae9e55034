/*
 * Holds a native media UUID pointer. When the pointer is non-null, Dispose calls
 * Module1.ResetImageMediaId and then Module1.delete with size 8; a null pointer skips both calls.
 * No finalizer is declared, so the native object is released only if Dispose runs.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class ImageMediaUuidHandle : IDisposable
	{
		private unsafe ImageMediaUUID* m_Instance;

		private unsafe void ReleaseInstance()
		{
			ImageMediaUUID* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ResetImageMediaId(instance);
				Module1.delete(instance, 8UL);
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			ImageMediaUUID* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ResetImageMediaId(instance);
				Module1.delete(instance, 8UL);
			}
			GC.KeepAlive(this);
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

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The pointer stays owned by this handle, so callers must not release it.
		/// </summary>
		public unsafe ImageMediaUUID* GetInstance()
		{
			ImageMediaUUID* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}
	}
}
