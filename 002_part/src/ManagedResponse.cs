using System.Runtime.InteropServices;

namespace IOLWrapper
{
	public partial class ManagedResponse : ResponseHandle
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isSuccessful()
		{
			return *(byte*)this.GetInstance() != 0;
		}
	}
}
