// Stands in for the native IOL library: the iol, k2::base and std structs that IOLWrapper keeps pointers to.
using System;

namespace iol
{
	// the data of a struct lives in a managed record held by a GCHandle (see Module1)
	public struct Series { internal IntPtr record; }
	public struct Image { internal IntPtr record; }
	public struct ImageMedia { internal IntPtr record; }
	public struct Sample { internal IntPtr record; }
	public struct Label { internal IntPtr record; }
	public struct ProjectInterface { internal IntPtr record; }
	public struct Response { internal byte successful; internal IntPtr message; }

	public struct GuidValue { internal IntPtr value; }
	public struct ImageUUID { internal IntPtr value; }
	public struct ImageMediaUUID { internal IntPtr value; }
	public struct SampleUUID { internal IntPtr value; }
	public struct SeriesUUID { internal IntPtr value; }

	public struct DateTime
	{
		public int Year, Month, Day, Hour, Minute, Second;
	}

	namespace details
	{
		public struct ProjectSynchronizationHandlerImpl { internal IntPtr handler; }
	}
}

namespace k2.@base
{
	public unsafe struct Buffer
	{
		internal byte* data;
		internal ulong size;
		internal ulong capacity;
	}

	public struct PrimType { internal long value; }
}

namespace std
{
	public unsafe struct NativeProjectHandle { internal iol.ProjectInterface* pointer; }
	public unsafe struct NativeSynchronizationHandle { internal iol.details.ProjectSynchronizationHandlerImpl* pointer; }
}
