using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public partial class ImageMediaHandle : IDisposable
	{
		private unsafe ImageMedia* m_Instance;

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				this.nu();
			}
			else
			{
				this.nv();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe ImageMedia* GetInstance()
		{
			ImageMedia* result = this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}
	}
}
