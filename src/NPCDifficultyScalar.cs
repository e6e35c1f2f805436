/*
 * Spreadsheet-bound pair of multipliers for NPC damage and health.
 */
using Framework;
using System;

[SpreadsheetBindable, Serializable]
public class NPCDifficultyScalar
{
    public float damageScaler;
    public float healthScaler;
}
