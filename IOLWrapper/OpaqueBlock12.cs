/*
 * Opaque 12-byte sequential block sized to match a native C++ class.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct OpaqueBlock12
{
	private int unnamed;
}
