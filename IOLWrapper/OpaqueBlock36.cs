/*
 * Opaque 36-byte native block, marked UnsafeValueType as possibly holding an overflowable array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock36
{
	private long unnamed;
}
