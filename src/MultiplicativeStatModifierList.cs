/************************************************************************************

	List of the current set of active ability effects that have been added to the
	multiplicative StatModifierArray.

*************************************************************************************/

using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Holds the ability effects currently applied to a multiplicative stat modifier array; the 16 is
/// only an initial capacity.
/// </summary>
public class MultiplicativeStatModifierList
{
	public List<AbilityEffect>			m_AbilityEffects;

	//================================
	public MultiplicativeStatModifierList()
	{
		m_AbilityEffects = new List<AbilityEffect>(16);
	}

}
