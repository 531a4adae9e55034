/*
 * Opaque 64-byte sequential block sized to match a native exception record.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct EHExceptionRecord
{
	private long unnamed;
}
