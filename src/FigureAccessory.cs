/*
 * Wraps one accessory on a figure's base: it keeps the FusionCore and Fusable it was built with
 * and hands each LED colour change to that core for that fusable.
 */
using Framework;
using UnityEngine;

/// <summary>
/// A verified accessory (weapon, shield or back piece) plugged into a figure's base.
/// </summary>
public class FigureAccessory
{
    private readonly FusionCore m_FusionCore;
    private readonly Fusable m_Fusable;

    public FigureAccessory(FusionCore fusionCore, Fusable fusable, AccessoryId accessoryId)
    {
        m_FusionCore = fusionCore;
        m_Fusable = fusable;
        AccessoryId = accessoryId;
    }

    public AccessoryId AccessoryId { get; private set; }

    public void UpdateLedState(Color32 color, float transitionSpeed)
    {
        m_FusionCore.UpdateLedState(m_Fusable, color, transitionSpeed);
    }

    /// <summary>
    /// Same as the overload above, but only the LED channels set in the mask change.
    /// </summary>
    public void UpdateLedState(Led.LedFlag ledChannelMask, Color32 color, float transitionSpeed)
    {
        m_FusionCore.UpdateLedState(m_Fusable, ledChannelMask, color, transitionSpeed);
    }
}
