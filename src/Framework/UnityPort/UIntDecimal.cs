/*
 * Overlays a decimal on two ulongs at offsets 0 and 8, so its 16 bytes can be read or written as
 * raw integers.
 */
using System.Runtime.InteropServices;

namespace Framework.UnityPort
{
	//--------------------------------------------------------------------------------------------------
	[StructLayout(LayoutKind.Explicit)]
	internal struct UIntDecimal
	{
		[FieldOffset(0)] public ulong longValue1;
		[FieldOffset(8)] public ulong longValue2;
		[FieldOffset(0)] public decimal decimalValue;
	}
}
