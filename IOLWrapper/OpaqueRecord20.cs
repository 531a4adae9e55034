/*
 * Opaque 20-byte sequential block sized to match a native C++ record.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct OpaqueRecord20
{
	private int unnamed;
}
