/*
 * Holds a native image UUID pointer. When the pointer is non-null, Dispose calls
 * Module1.ResetImageId and then Module1.delete with size 8. The class declares no finalizer, so
 * release depends on Dispose being called.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOLWrapper
{
	public class ImageUuidHandle : IDisposable
	{
		private unsafe iol.ImageUUID* m_Instance;

		private unsafe void ReleaseInstance()
		{
			iol.ImageUUID* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ResetImageId(instance);
				Module1.delete(instance, 8UL);
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			iol.ImageUUID* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ResetImageId(instance);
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
	}
}
