/*
 * Turns tag names from the module database into one-bit masks held in static fields, which stay 0
 * until Initialise runs.
 */
using System;

public static class ModuleEffectTags
{
	public static int Detrimental;
	public static int Directed;

	public static int BypassDodge;

	public static int Passive;
	public static int Talent;
	public static int AutoAttack;
	public static int AoE;

	public static int Stun;
	public static int Silence;
	public static int Interrupt;
	public static int Knockback;

	public static int InterruptImmunity;
	public static int CardBuff;

	public static void Initialise(string[] tags)
	{
		var index = Array.IndexOf(tags,"Directed");
		// IndexOf needs the exact string. Position 3 gives 1 << 3 = 8, and an absent name gives 0,
		// so any mask test with it is false. Positions above 31 wrap, since an int shift uses only
		// five bits of the count.
		Directed = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Detrimental");
		Detrimental  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"BypassDodge");
		BypassDodge = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Passive");
		Passive  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Talent");
		Talent  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Auto Attack");
		AutoAttack  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"AoE");
		AoE  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Stun");
		Stun  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Silence");
		Silence  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Interrupt");
		Interrupt  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Knockback");
		Knockback  = index!=-1 ? 1 << index : 0;

		index = Array.IndexOf(tags,"Card Buff");
		CardBuff = index != -1 ? 1 << index : 0;

		// Must stay after the four lines whose masks it combines.
		InterruptImmunity = Stun | Silence | Interrupt | Knockback;
	}
}
