using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public partial class ResponseHandle : IDisposable
	{
		private unsafe Response* m_Instance;

		public unsafe Response* GetInstance()
		{
			Response* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				this.oa();
			}
			else
			{
				this.ob();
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

		private unsafe void oa()
		{
			Response* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyResponse(instance);
				Module1.delete((void*)instance, 16UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private void ob()
		{
			this.oa();
		}

		public unsafe ResponseHandle(Response* instance)
		{
			this.m_Instance = instance;
		}
	}
}
