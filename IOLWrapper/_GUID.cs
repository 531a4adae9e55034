/*
 * Opaque 16-byte block sized to match the native Windows GUID structure.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[UnsafeValueType]
[NativeCppClass]
internal struct _GUID
{
	private int unnamed;
}
