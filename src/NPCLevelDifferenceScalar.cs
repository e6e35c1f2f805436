/*
 * Spreadsheet-bound values for the increase in damage an NPC deals and the reduction in damage it
 * receives.
 */
using Framework;
using System;

[SpreadsheetBindable, Serializable]
public class NPCLevelDifferenceScalar
{
    public float damageDealtIncrease;
    public float damageReceivedReduction;
}
