using System;

namespace IOLWrapper
{
	public class ManagedImageBuffer : ImageBufferHandle
	{
		public unsafe ManagedImageBuffer(k2.@base.Buffer* iolImageBuffer) : base(iolImageBuffer)
		{
		}
	}
}
