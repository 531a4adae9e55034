/*
 * Opaque 56-byte native block, marked UnsafeValueType as possibly holding an overflowable array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 56)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock56
{
	private long unnamed;
}
