using UnityEngine;

namespace Framework
{
public static class IntExt
{
	// Returns the number of bits set in an int (fast code).
	public static int CountBits(this int value)
	{
		// Adds adjacent bit groups in parallel; arithmetic shift on negatives is masked off, so -1
		// gives 32.
		value = (value & 0x55555555) + ((value >> 1) & 0x55555555);
		value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
		value = (value & 0x0f0f0f0f) + ((value >> 4) & 0x0f0f0f0f);
		value = (value & 0x00ff00ff) + ((value >> 8) & 0x00ff00ff);
		value = (value & 0x0000ffff) + ((value >> 16)& 0x0000ffff);
		return value;
	}

	// Table of the value of each single bit
	public readonly static int[] bitValues = new int[] {
		1, 2, 4, 8,
		16, 32, 64, 128,
		256, 512, 1024, 2048,
		4096, 8192, 16384, 32768,
		65536, 131072, 262144, 524288,
		1048576, 2097152, 4194304, 8388608,
		16777216, 33554432, 67108864, 134217728,
		268435456, 536870912, 1073741824, unchecked((int)0x80000000)
	};

	private readonly static int[] DeBruijnBitPosMultiplier = new int[]
	{
		0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8,
		31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9
	};

	public static int LSB(this int value)
	{
		// V & -V extracts the lowest bit. Then see http://graphics.stanford.edu/~seander/bithacks.html#ZerosOnRightMultLookup for the DeBruijn magic :)
		return DeBruijnBitPosMultiplier[(uint)((value & -value) * 0x077CB531U) >> 27];
	}

	public static bool IsPowerOf2(this int value) {
		// Excludes zero; int.MinValue counts as a power of two here.
		return (value != 0) && (value & (value - 1)) == 0;
	}
}
}
