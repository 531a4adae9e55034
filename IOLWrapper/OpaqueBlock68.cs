/*
 * Opaque 68-byte native block, marked UnsafeValueType as possibly holding an overflowable array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 68)]
[NativeCppClass]
[UnsafeValueType]
internal struct OpaqueBlock68
{
	private long unnamed;
}
