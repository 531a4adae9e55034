/*
 * Owns a native project through an 8-byte block that holds the project pointer. The constructor
 * moves the pointer into a newly allocated block, and GetInstance reads it back. Release passes
 * the block to Module1.DestroyProjectHandle with argument 1, and only the Dispose path then clears
 * the field.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using std;

namespace IOLWrapper
{
	public class ProjectHandle : IDisposable
	{
		private unsafe NativeProjectHandle* m_Instance;

		private unsafe void ReleaseInstance()
		{
			NativeProjectHandle* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyProjectHandle(instance, 1U);
				this.m_Instance = null;
			}
			GC.KeepAlive(this);
		}

		private unsafe void FinalizeInstance()
		{
			NativeProjectHandle* instance = this.m_Instance;
			if (instance != null)
			{
				Module1.DestroyProjectHandle(instance, 1U);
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

		~ProjectHandle()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe ProjectHandle(NativeProjectHandle* instance)
		{
			NativeProjectHandle* allocated = (NativeProjectHandle*)Module1.AllocateBlock(8UL);
			NativeProjectHandle* owner;
			if (allocated != null)
			{
				// The source slot is zeroed after its value is copied, so the caller's holder no
				// longer refers to the project.
				long project = *(long*)instance;
				*(long*)instance = 0L;
				*(long*)allocated = project;
				owner = allocated;
			}
			else
			{
				// If AllocateBlock returns null, the source is left untouched and this handle
				// holds nothing.
				owner = null;
			}
			this.m_Instance = owner;
			GC.KeepAlive(this);
		}

		public unsafe iol.ProjectInterface* GetInstance()
		{
			// Requires an undisposed handle, because release clears the field that this line reads
			// through.
			iol.ProjectInterface* result = (iol.ProjectInterface*)*(long*)this.m_Instance;
			GC.KeepAlive(this);
			return result;
		}
	}
}
