/*
 * Opaque 28-byte sequential block sized to match a native C++ record.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct OpaqueRecord28
{
	private int unnamed;
}
