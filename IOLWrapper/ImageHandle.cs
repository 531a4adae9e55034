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
				Module1.gb(instance);
				Module1.delete((void*)instance, 120UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			Image* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.gb(instance);
				Module1.delete((void*)instance, 120UL);
			}
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
