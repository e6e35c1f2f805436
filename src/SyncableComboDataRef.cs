/*
 * A SyncRef that holds one SyncableComboData, used as the type of PlayerState's m_ComboData field.
 */
using UnityEngine;
using System;

[Serializable]
public class SyncableComboDataRef : Framework.SyncRef<SyncableComboData>
{
	public	SyncableComboDataRef( )
	{
	}
}
