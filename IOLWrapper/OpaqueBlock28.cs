/*
 * Opaque 28-byte sequential block sized to match a native C++ class.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct OpaqueBlock28
{
	private int unnamed;
}
