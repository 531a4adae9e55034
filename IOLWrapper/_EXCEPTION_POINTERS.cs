/*
 * Opaque 16-byte block sized to match the native Windows EXCEPTION_POINTERS structure.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
	private long unnamed;
}
