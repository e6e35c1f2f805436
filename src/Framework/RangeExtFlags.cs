/*
 * Bit flags that modify range behaviour. None is 0, and each single option has its own bit.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	[System.Flags]
	public enum RangeExtFlags
	{
		None 						= 0,
		NonStrict 					= 1 << 0,
		Exponential 				= 1 << 1,
		ExponentialWithZero			= 1 << 2,
		ExponentialWithNegative		= 1 << 3,
		/// <summary>
		/// Combines bits 4 and 8, giving 12.
		/// </summary>
		ExponentialWithZeroAndNegative = ExponentialWithZero|ExponentialWithNegative
	}
}
