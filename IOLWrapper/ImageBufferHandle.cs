/*
 * Owns a native buffer pointer and releases it through Dispose or the finalizer. Both paths call
 * Module1.ClearByteBuffer and then Module1.delete with size 24, and both skip that work when the
 * pointer is null. Only the Dispose path nulls the field afterwards, so a repeated Dispose does
 * nothing. Each GC.KeepAlive(this) keeps the object reachable until the pointer has been read, so
 * the finalizer cannot release it in the middle of a call.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOLWrapper
{
	public class ImageBufferHandle : IDisposable
	{
		private unsafe k2.@base.Buffer* m_Instance;

		private unsafe void ReleaseInstance()
		{
			k2.@base.Buffer* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ClearByteBuffer(instance);
				Module1.delete(instance, 24UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			k2.@base.Buffer* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ClearByteBuffer(instance);
				Module1.delete(instance, 24UL);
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

		~ImageBufferHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe k2.@base.Buffer* GetInstance()
		{
			k2.@base.Buffer* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}


		/// <summary>
		/// Takes ownership of instance, which may be null; once this object exists, the caller must
		/// not release the pointer separately.
		/// </summary>
		public unsafe ImageBufferHandle(k2.@base.Buffer* instance)
		{
			this.m_Instance = instance;
		}
	}
}
