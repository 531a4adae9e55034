using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct CppBlock24
	{
		private long unnamed;

		[SpecialName]
		public unsafe static void CopyAssign(CppBlock24* A_0, CppBlock24* A_1)
		{
			if (A_0 != (CppBlock24*)null)
			{
				Module1.qv(A_0, A_1);
			}
		}

		[SpecialName]
		public unsafe static void Destroy(CppBlock24* A_0)
		{
			Module1.gj(A_0);
		}
	}
}
