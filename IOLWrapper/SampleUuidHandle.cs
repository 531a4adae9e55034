/*
 * Holds a native sample UUID pointer. When the pointer is non-null, Dispose calls
 * Module1.ResetSampleId and then Module1.delete with size 8. No finalizer is declared, so this
 * native memory is released only through Dispose. GetInstance hands out the raw pointer without
 * giving up ownership.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class SampleUuidHandle : IDisposable
	{
		private unsafe SampleUUID* m_Instance;

		private unsafe void ReleaseInstance()
		{
			SampleUUID* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ResetSampleId(instance);
				Module1.delete(instance, 8UL);
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			SampleUUID* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.ResetSampleId(instance);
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

		public unsafe SampleUUID* GetInstance()
		{
			SampleUUID* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}
	}
}
