/*
 * Reads the outcome of a native call: success is the first byte of the Response, and the error
 * text comes from Module1.
 */
using System.Runtime.InteropServices;
using System;
using iol;

namespace IOLWrapper
{
	public class ManagedResponse : ResponseHandle
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isSuccessful()
		{
			// Any nonzero first byte counts as success, and zero counts as failure.
			return *(byte*)this.GetInstance() != 0;
		}

		public unsafe ManagedResponse(Response* iolResponse) : base(iolResponse)
		{
		}

		public unsafe string errorMessage()
		{
			string result = Module1.GetResponseMessage(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}
	}
}
