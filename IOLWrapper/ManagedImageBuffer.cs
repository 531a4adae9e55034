/*
 * Moves byte arrays into and out of a native buffer owned by ImageBufferHandle. The size
 * constructor allocates a new buffer through Module1.NewByteBuffer.
 */
using System;

namespace IOLWrapper
{
	public class ManagedImageBuffer : ImageBufferHandle
	{
		public unsafe ManagedImageBuffer(k2.@base.Buffer* iolImageBuffer) : base(iolImageBuffer)
		{
		}

		public unsafe ManagedImageBuffer(ulong size) : base(Module1.NewByteBuffer(size))
		{
		}

		public unsafe void setData(byte[] data)
		{
			Module1.SetByteBufferData(this.GetInstance(), data);
			GC.KeepAlive(this);
		}

		public unsafe byte[] getData()
		{
			byte[] result = Module1.GetByteBufferData(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}
	}
}
