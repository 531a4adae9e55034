using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public partial class LabelHandle : IDisposable
	{
		private unsafe Label* m_Instance;

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				this.nw();
			}
			else
			{
				this.nx();
			}
		}

		~LabelHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe Label* GetInstance()
		{
			Label* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}

		private unsafe void nw()
		{
			Label* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyLabel(instance);
				Module1.delete((void*)instance, 8UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private void nx()
		{
			this.nw();
		}

		public unsafe LabelHandle(Label* instance)
		{
			this.m_Instance = instance;
		}
	}
}
