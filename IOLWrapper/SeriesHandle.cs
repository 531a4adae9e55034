/*
 * Owns a native series and releases it with Module1.DestroySeries followed by Module1.delete with
 * size 208, on Dispose or finalization. Both calls are skipped for a null pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class SeriesHandle : IDisposable
	{
		private unsafe Series* m_Instance;

		/// <summary>
		/// Takes ownership of instance; series built by ManagedSeries or returned from
		/// ManagedProject are released through this handle.
		/// </summary>
		public unsafe SeriesHandle(Series* instance)
		{
			this.m_Instance = instance;
		}

		private unsafe void ReleaseInstance()
		{
			Series* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroySeries(instance);
				Module1.delete(instance, 208UL);
				// Clearing the field here makes a second Dispose do nothing.
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			Series* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroySeries(instance);
				Module1.delete(instance, 208UL);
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

		~SeriesHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe Series* GetInstance()
		{
			Series* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}
	}
}
