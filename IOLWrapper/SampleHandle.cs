/*
 * Owns a native sample and releases it with Module1.DestroySample and then Module1.delete with
 * size 8. Dispose and the finalizer both run ReleaseInstance, which clears the field so later
 * release attempts do nothing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class SampleHandle : IDisposable
	{
		private unsafe Sample* m_Instance;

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

		~SampleHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Takes ownership of instance; ManagedProject.getSample wraps its out pointer here.
		/// </summary>
		public unsafe SampleHandle(Sample* instance)
		{
			this.m_Instance = instance;
		}

		public unsafe Sample* GetInstance()
		{
			Sample* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}

		private unsafe void ReleaseInstance()
		{
			Sample* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroySample(instance);
				Module1.delete(instance, 8UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private void FinalizeInstance()
		{
			this.ReleaseInstance();
		}
	}
}
