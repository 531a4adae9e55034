/*
 * Owns a native label pointer and releases it with Module1.DestroyLabel followed by Module1.delete
 * with size 8. Dispose and the finalizer both go through ReleaseInstance, which clears the field
 * so any later release call does nothing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class LabelHandle : IDisposable
	{
		private unsafe Label* m_Instance;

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

		private unsafe void ReleaseInstance()
		{
			Label* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyLabel(instance);
				Module1.delete(instance, 8UL);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private void FinalizeInstance()
		{
			this.ReleaseInstance();
		}

		/// <summary>
		/// Takes ownership of instance; labels returned by ManagedProject.getSeriesLabels are
		/// wrapped here and released by this handle.
		/// </summary>
		public unsafe LabelHandle(Label* instance)
		{
			this.m_Instance = instance;
		}
	}
}
