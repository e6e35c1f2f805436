/*
 * Overlays a float, uint, double and ulong at offset 0, so a value's bits are reinterpreted
 * without numeric conversion. For example, writing floatValue and then reading intValue yields the
 * float's IEEE 754 bit pattern.
 */
using System.Runtime.InteropServices;

namespace Framework.UnityPort
{
	//--------------------------------------------------------------------------------------------------
	[StructLayout(LayoutKind.Explicit)]
	struct UIntFloat
	{
		//------------------------------------------------------------------------------------------------
		[FieldOffset(0)]public float floatValue;
		[FieldOffset(0)]public uint intValue;
		[FieldOffset(0)]public double doubleValue;
		[FieldOffset(0)]public ulong longValue;
	}
}
