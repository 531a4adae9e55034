/*
 * Opaque 47-byte native block, marked UnsafeValueType as possibly holding an overflowable array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct OpaqueBlock47
{
	private long unnamed;
}
