/*
 * Opaque 24-byte native C++ value type whose copy-assignment and destruction forward to Module1.
 * CopyAssign does nothing when target is null, while Destroy forwards any pointer it is given.
 */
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
		public unsafe static void CopyAssign(CppBlock24* target, CppBlock24* source)
		{
			if (target != null)
			{
				Module1.AssignCppBlock24(target, source);
			}
		}

		[SpecialName]
		public unsafe static void Destroy(CppBlock24* block)
		{
			Module1.DestroyCppBlock24(block);
		}
	}
}
