using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

/// <summary>
/// A toy figure seated on a FusionCore base: its id, buttons, accelerometer, audio, LEDs and
/// accessories, and whether the game wants its base connected.
/// </summary>
public class Figure
{
    private readonly Dictionary<AccessorySlot, FigureAccessory> m_Accessories = new Dictionary<AccessorySlot, FigureAccessory>();

    private bool m_WantsConnection;

    private event Action<AccessorySlot, FigureAccessory> m_OnAccessoryAttached;

    public Figure(FusionCore fusionCore, FigureId figureId)
    {
        FusionCore = fusionCore;
        FigureId = figureId;

        FusionCore.OnFusableAttached += FusableAttached;
        FusionCore.OnFusableDetached += FusableDetached;
    }

    public FusionCore FusionCore { get; private set; }

    public FigureId FigureId { get; private set; }

    public bool IsConnected
    {
        get { return FusionCore.IsConnected; }
    }

    /// <summary>
    /// Setting true connects the base, and FigureTable connects it again if it drops; setting
    /// false disconnects it.
    /// </summary>
    public bool WantsConnection
    {
        get { return m_WantsConnection; }
        set
        {
            m_WantsConnection = value;

            if (m_WantsConnection)
            {
                ConnectIfWanted();
            }
            else if (FusionCore.ConnectionState == FusionCore.FusionCoreConnectionState.Connecting
                || FusionCore.ConnectionState == FusionCore.FusionCoreConnectionState.WaitingForNotificationsEnabled
                || FusionCore.ConnectionState == FusionCore.FusionCoreConnectionState.Connected)
            {
                FusionCore.Disconnect();
            }
        }
    }

    /// <summary>
    /// Called by FigureTable each frame, so a wanted figure whose base fell back to Discovered is
    /// connected again.
    /// </summary>
    public void ConnectIfWanted()
    {
        if (m_WantsConnection && FusionCore.ConnectionState == FusionCore.FusionCoreConnectionState.Discovered)
        {
            FusionCore.Connect(null);
        }
    }

    /// <summary>
    /// The signature read from the figure's EEPROM once connected; null before that.
    /// </summary>
    public byte[] EcdsaSignature
    {
        get
        {
            Fusable fusable;
            if (FusionCore.TryGetFusable(FusableSlot.Figure, out fusable))
            {
                return fusable.EcdsaSignature;
            }
            return null;
        }
    }

    public void RequestClaimCode(int claimAttemptDurationSeconds, Action<bool, uint> onGotCode)
    {
        FusionCore.GetClaimCode(FusableSlot.Figure, claimAttemptDurationSeconds, onGotCode);
    }

    #region Buttons and accelerometer

    public bool IsButtonPressed(int index)
    {
        return FusionCore.IsButtonPressed(index);
    }

    public bool IsButtonPressed(FigureButton button)
    {
        return FusionCore.IsButtonPressed((int)button);
    }

    public bool IsButtonDown(int index)
    {
        return FusionCore.IsButtonDown(index);
    }

    public bool IsButtonUp(int index)
    {
        return FusionCore.IsButtonUp(index);
    }

    /// <summary>
    /// Also works before the base is connected, from the button flags it advertises.
    /// </summary>
    public bool IsAnyButtonPressed()
    {
        for (int i = 0; i < FusionCore.NUM_BUTTONS; i++)
        {
            if (FusionCore.IsButtonPressed(i))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAccelerometer
    {
        get { return FusionCore.HasAccelerometer; }
    }

    public Vector3 AccelerometerValue
    {
        get { return FusionCore.RawAccelerometerValue; }
    }

    public void EnableAccelerometer()
    {
        FusionCore.EnableAccelerometer();
    }

    public void DisableAccelerometer()
    {
        FusionCore.DisableAccelerometer();
    }

    #endregion

    #region Audio

    public void PlayAudioClip(FusionCore.AudioChannel audioChannel, int audioClipId, FusionCore.AudioCommandFlags commandFlags = FusionCore.AudioCommandFlags.None, float volume = -1f)
    {
        FusionCore.PlayAudioClip(audioChannel, audioClipId, commandFlags, volume);
    }

    public void PlayBinarySequence(int sequenceId)
    {
        FusionCore.PlayBinarySequence(sequenceId);
    }

    /// <summary>
    /// The master volume (0 to 1) from the base's config. The config is read on the first request,
    /// so this is false until the base has answered.
    /// </summary>
    public bool TryGetMasterVolume(out float volume)
    {
        FusionCoreConfig config = FusionCore.FusionCoreConfig;

        if (config != null && config.IsReadable)
        {
            volume = config.VolumeControl / 255f;
            return true;
        }

        if (config != null && config.CurrentState == FusionCoreConfig.FusionCoreConfigState.UNLOADED)
        {
            config.ReadFusionCoreConfig();
        }

        volume = -1f;
        return false;
    }

    /// <summary>
    /// Sends the master volume (0 to 1) to the base and stores it there. A change made while an
    /// earlier one is being sent goes out with the next call.
    /// </summary>
    public void SetMasterVolume(float volume)
    {
        FusionCoreConfig config = FusionCore.FusionCoreConfig;

        if (config == null || !config.IsEditable)
        {
            return;
        }

        config.VolumeControl = (byte)(Mathf.Clamp01(volume) * 255f);

        if (config.CurrentState == FusionCoreConfig.FusionCoreConfigState.LOADED)
        {
            config.SetFusionCoreConfig(result =>
            {
                if (result == FusionCoreMessage.Result.Success)
                {
                    // The config is back in LOADED before this callback, unless another set has
                    // started since.
                    Async.Instance.Wait(() => config.CurrentState != FusionCoreConfig.FusionCoreConfigState.SETTING, () =>
                    {
                        config.StoreFusionCoreConfig();
                    });
                }
            });
        }
    }

    #endregion

    #region LEDs

    public void UpdateFigureLedState(Color32 color, float transitionSpeed)
    {
        Fusable fusable;
        if (FusionCore.TryGetFusable(FusableSlot.Figure, out fusable))
        {
            FusionCore.UpdateLedState(fusable, color, transitionSpeed);
        }
    }

    public void UpdateFigureLedState(Led.LedFlag ledChannelMask, Color32 color, float transitionSpeed)
    {
        Fusable fusable;
        if (FusionCore.TryGetFusable(FusableSlot.Figure, out fusable))
        {
            FusionCore.UpdateLedState(fusable, ledChannelMask, color, transitionSpeed);
        }
    }

    public void UpdateAccessoryLedState(AccessorySlot slot, Color32 color, float transitionSpeed)
    {
        FigureAccessory accessory;
        if (m_Accessories.TryGetValue(slot, out accessory))
        {
            accessory.UpdateLedState(color, transitionSpeed);
        }
    }

    public void UpdateAccessoryLedState(AccessorySlot slot, Led.LedFlag ledChannelMask, Color32 color, float transitionSpeed)
    {
        FigureAccessory accessory;
        if (m_Accessories.TryGetValue(slot, out accessory))
        {
            accessory.UpdateLedState(ledChannelMask, color, transitionSpeed);
        }
    }

    #endregion

    #region Accessories

    /// <summary>
    /// A handler added while accessories are attached is called straight away for each of them,
    /// as well as on later attachments.
    /// </summary>
    public event Action<AccessorySlot, FigureAccessory> OnAccessoryAttached
    {
        add
        {
            m_OnAccessoryAttached += value;

            foreach (KeyValuePair<AccessorySlot, FigureAccessory> accessory in m_Accessories)
            {
                value(accessory.Key, accessory.Value);
            }
        }

        remove
        {
            m_OnAccessoryAttached -= value;
        }
    }

    public event Action<AccessorySlot, FigureAccessory> OnAccessoryDetached;

    public bool TryGetAccessory(AccessoryId accessoryId, out FigureAccessory accessory)
    {
        foreach (FigureAccessory attached in m_Accessories.Values)
        {
            if (attached.AccessoryId == accessoryId)
            {
                accessory = attached;
                return true;
            }
        }

        accessory = null;
        return false;
    }

    private void FusableAttached(int slot, Fusable fusable)
    {
        // Slots below LeftHand hold the base and the figure itself.
        if (slot < (int)FusableSlot.LeftHand)
        {
            return;
        }

        AccessoryId accessoryId = AccessoryId.FromFusableId(fusable.Id);
        if (accessoryId == null || accessoryId == AccessoryId.INVALID)
        {
            return;
        }

        AccessorySlot accessorySlot = (AccessorySlot)(slot - (int)FusableSlot.LeftHand);
        FigureAccessory accessory = new FigureAccessory(FusionCore, fusable, accessoryId);
        m_Accessories[accessorySlot] = accessory;

        if (m_OnAccessoryAttached != null)
        {
            m_OnAccessoryAttached(accessorySlot, accessory);
        }
    }

    private void FusableDetached(int slot, Fusable fusable)
    {
        if (slot < (int)FusableSlot.LeftHand)
        {
            return;
        }

        AccessorySlot accessorySlot = (AccessorySlot)(slot - (int)FusableSlot.LeftHand);
        FigureAccessory accessory;

        if (m_Accessories.TryGetValue(accessorySlot, out accessory))
        {
            m_Accessories.Remove(accessorySlot);

            if (OnAccessoryDetached != null)
            {
                OnAccessoryDetached(accessorySlot, accessory);
            }
        }
    }

    #endregion
}
