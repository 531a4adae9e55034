/*
 * Owns a native Response and releases it with Module1.DestroyResponse and then Module1.delete with
 * size 16. FinalizeInstance reuses ReleaseInstance, so both paths clear the field and a second
 * release does nothing. ManagedProject uses using blocks to release each response promptly.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class ResponseHandle : IDisposable
	{
		private unsafe Response* m_Instance;

		public unsafe Response* GetInstance()
		{
			Response* result = this.m_Instance;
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

		~ResponseHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private unsafe void ReleaseInstance()
		{
			Response* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyResponse(instance);
				Module1.delete(instance, 16UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private void FinalizeInstance()
		{
			this.ReleaseInstance();
		}

		/// <summary>
		/// Takes ownership of the response returned by a native call.
		/// </summary>
		public unsafe ResponseHandle(Response* instance)
		{
			this.m_Instance = instance;
		}
	}
}
