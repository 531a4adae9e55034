/*
 * Owns a native image pointer. When the pointer is non-null, Dispose and the finalizer both call
 * Module1.DestroyImage and then Module1.delete with size 120, and Dispose alone then clears the
 * field so a second call does nothing. GetInstance exposes the raw pointer, which is usable only
 * until this object is disposed.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class ImageHandle : IDisposable
	{
		private unsafe Image* m_Instance;

		private unsafe void ReleaseInstance()
		{
			Image* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyImage(instance);
				Module1.delete(instance, 120UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			Image* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyImage(instance);
				Module1.delete(instance, 120UL);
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

		~ImageHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe ImageHandle(Image* instance)
		{
			this.m_Instance = instance;
		}

		public unsafe Image* GetInstance()
		{
			Image* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}
	}
}
