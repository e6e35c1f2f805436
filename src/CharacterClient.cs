/*
 * Mirrors a character's server-synced fields on the client and pairs the character with the
 * physical figure whose id matches the synced figureId. OnEnable publishes this instance as
 * GameCoreClient.CharacterClient and hooks the sync change events. A valid figure id starts table
 * scanning, and the matching discovered figure is stored in _figure. Update then requests that
 * figure's connection and starts a coroutine that raises the availability events and reports
 * connection changes to the server by RPC. The play methods send audio or sequences only to a
 * connected figure.
 */
using Framework;

using System;
using System.Collections;
using System.Collections.Generic;

[NetworkSyncId("character")]
public class CharacterClient : NetworkBehaviour
{
    [SyncAuto]
    public SyncValueInt m_CharacterDatabaseID = new SyncValueInt();

    [SyncAuto]
    public DisplayNameRef characterName = new DisplayNameRef();

    [SyncAuto]
    public SyncRef<FigureId> figureId = new SyncRef<FigureId>();

    [SyncAuto]
    public SyncString m_CurrentZoneEntryPoint = new SyncString();

    [SyncAuto]
    public SyncValueInt selectCount = new SyncValueInt();

    /// <summary>
    /// Falls back to an empty string when no display name has been synced yet, so callers never get
    /// null.
    /// </summary>
    public string BaseCharacterName
    {
        get
        {
            if (characterName.Value == null)
            {
                return string.Empty;
            }

            return characterName.Value.BaseName;
        }
    }

    private event Action<Figure> _onFigureAvailable;

    /// <summary>
    /// A handler added while a connected figure is already held is called at once with that figure,
    /// so late subscribers do not miss an availability the coroutine already announced.
    /// </summary>
    public event Action<Figure> OnFigureAvailable
    {
        add
        {
            _onFigureAvailable += value;

            if (AvailableFigure != null)
            {
                value(AvailableFigure);
            }
        }

        remove
        {
            _onFigureAvailable -= value;
        }
    }

    public event Action OnFigureUnavailable;

    /// <summary>
    /// Hides a stored figure that is not connected, because _figure can stay set after a
    /// disconnect; every play method checks this property rather than _figure.
    /// </summary>
    public Figure AvailableFigure
    {
        get
        {
            if (_figure == null || !_figure.IsConnected)
            {
                return null;
            }

            return _figure;
        }
    }

    public bool IsFigureLinked
    {
        get
        {
            return figureId != FigureId.INVALID;
        }
    }

    /// <summary>
    /// Plain client-side value, not synced, and not set anywhere in this class.
    /// </summary>
    public int CurrentMapID
    {
        get;
        set;
    }

    public void TransitionToZone(int desiredZone)
    {
        // The server replies with the zone it allows. A reply of -1 means refused and nothing
        // loads; any other reply is the zone that gets loaded, which need not equal desiredZone.
        NetworkRPCWithReply<int>("TransitionToZone", desiredZone).HandleReply(
			delegate (int allowedZone)
		{
			if (allowedZone != -1)
			{
                GameCoreClient.LoadMap(allowedZone);
			}
		});
    }

    void OnEnable()
    {
        GameCoreClient.CharacterClient = this;
        // FigureIdChanged, OnDisable and the play methods use these cached lookups, so they must
        // be set before the sync handlers below can fire.
        figureTable = MonoSingleton<FigureTable>.Instance;
        figureAudioDb = JsonConfigSingleton<FigureAudioDatabase, Newtonsoft.Json.Linq.JObject>.Instance;

        m_CharacterDatabaseID.OnSyncValueChanged += CharacterDatabaseIDChanged;
        figureId.OnSyncValueChanged += FigureIdChanged;
    }

    private void CharacterDatabaseIDChanged(int newCharacterDatabaseId)
    {
        CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(newCharacterDatabaseId);

        // The localized player-facing name becomes the voice key that PlayFigureAudio(string)
        // passes to GetVoiceClipId.
        figureAudioVoice = GameCoreClient.TextDatabase.Text(character.playerFacingName);
    }

    private void FigureIdChanged(FigureId newFigureId)
    {
        // A valid id starts scanning and listens for discoveries and losses; INVALID stops
        // scanning and removes both handlers.
        if (newFigureId != FigureId.INVALID)
        {
            MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.StartScanning();

            figureTable.OnFigureDiscovered += FigureDiscovered;
            figureTable.OnFigureLost += FigureLost;
        }
        else
        {
            MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.StopScanning();

            figureTable.OnFigureDiscovered -= FigureDiscovered;
            figureTable.OnFigureLost -= FigureLost;
        }
    }

    void OnDisable()
    {
        GameCoreClient.CharacterClient = null;
        m_CharacterDatabaseID.OnSyncValueChanged -= CharacterDatabaseIDChanged;
        figureId.OnSyncValueChanged -= FigureIdChanged;

        // Listeners hear OnFigureUnavailable only if the figure was connected; the connection
        // request is then dropped and the reference cleared.
        if (_figure != null)
        {
            if (_figure.IsConnected)
            {
                if (OnFigureUnavailable != null)
                {
                    OnFigureUnavailable();
                }
            }

            _figure.WantsConnection = false;
            _figure = null;
        }

        MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.StartScanning();

        figureTable.OnFigureDiscovered -= FigureDiscovered;
        figureTable.OnFigureLost -= FigureLost;
    }

    private void FigureDiscovered(Figure figure)
    {
        // A discovered figure whose id is INVALID is treated as an error and throws.
        if (figure.FigureId == FigureId.INVALID)
        {
            throw new InvalidOperationException();
        }

        // Only the figure matching this character's synced id is kept, and scanning stops once it
        // is found.
        if (figure.FigureId == figureId)
        {
            MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.StopScanning();

            _figure = figure;
        }
    }

    private void FigureLost(Figure figure)
    {
        if (figure.FigureId == FigureId.INVALID)
        {
            throw new InvalidOperationException();
        }

        if (figure.FigureId == figureId)
        {
            // Scanning restarts so the same figure can be found again.
            MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.StartScanning();

            _figure = null;
        }
    }

    public void PlayFigureAudio(string category)
    {
        if (AvailableFigure != null)
        {
            int clipID = figureAudioDb.GetVoiceClipId(figureAudioVoice, category);

            // A result of -1 means the voice has no clip in that category, so the miss is logged
            // and nothing plays.
            if (clipID == -1)
            {
                UnityEngine.Debug.LogError("CharacterClient: Could not find FigureAudio clip with category " + category);
                return;
            }

            AvailableFigure.PlayAudioClip(Framework.FusionCore.AudioChannel.Channel1, clipID, Framework.FusionCore.AudioCommandFlags.None, -1f);
        }
    }

    /// <summary>
    /// Plays a known clip id directly, with no database lookup.
    /// </summary>
    public void PlayFigureAudio(int clipId)
    {
        if (AvailableFigure != null)
        {
            AvailableFigure.PlayAudioClip(Framework.FusionCore.AudioChannel.Channel1, clipId, Framework.FusionCore.AudioCommandFlags.None, -1f);
        }
    }

    public void PlayFigureSfx(string category)
    {
        if (AvailableFigure != null)
        {
            int clipID = figureAudioDb.GetSfxClipId(category);

            if (clipID == -1)
            {
                UnityEngine.Debug.LogError("CharacterClient: Could not find FigureAudio SFX clip with category " + category);
                return;
            }

            AvailableFigure.PlayAudioClip(Framework.FusionCore.AudioChannel.Channel1, clipID, Framework.FusionCore.AudioCommandFlags.None, -1f);
        }
    }

    public void PlayFigureBinarySequence(string category)
    {
        if (AvailableFigure != null)
        {
            int sequenceId = figureAudioDb.GetBinarySequenceId(category);

            if (sequenceId == -1)
            {
                UnityEngine.Debug.LogError("CharacterClient: Could not find FigureAudio binary sequence with category " + category);
                return;
            }

            AvailableFigure.PlayBinarySequence(sequenceId);
        }
    }

    void Update()
    {
        if (_figure != null)
        {
            // A stored figure with WantsConnection false gets a connection request and one monitor
            // coroutine. Setting the flag stops later frames from starting another monitor.
            if (!_figure.WantsConnection)
            {
                _figure.WantsConnection = true;

                StartCoroutine(MonitorFigureConnectionState());
            }
        }
    }

    IEnumerator MonitorFigureConnectionState()
    {
        // The figure starts out counted as disconnected, so on the first frame it reports
        // connected the coroutine raises OnFigureAvailable and sends true to the server.
        Figure figureToMonitor = _figure;
        bool figureDisconnected = true;

        while (true)
        {
            // If _figure was replaced or cleared, the captured figure counts as gone. A connection
            // that was already announced is then reported lost, and the loop ends at the null
            // check below.
            if (figureToMonitor != _figure)
            {
                // Figure object has been replaced
                figureToMonitor = null;
            }

            // Example: if the figure connects on frame 3, frame 3 raises the available event and
            // sends true. A later drop raises the unavailable event and sends false, and the loop
            // keeps waiting for a reconnect.
            if (figureDisconnected)
            {
                if (figureToMonitor != null)
                {
                    if (figureToMonitor.IsConnected)
                    {
                        // Figure previously did not exist or was disconnected and is now connected
                        figureDisconnected = false;

                        if (_onFigureAvailable != null)
                        {
                            _onFigureAvailable(figureToMonitor);
                        }

                        NetworkRPC("UpdateFigureConnectionStatus", true);
                    }
                }
            }
            else
            {
                if (figureToMonitor == null || !figureToMonitor.IsConnected)
                {
                    // Figure was disconected
                    figureDisconnected = true;

                    if (OnFigureUnavailable != null)
                    {
                        OnFigureUnavailable();
                    }

                    NetworkRPC("UpdateFigureConnectionStatus", false);
                }
            }

            if (figureToMonitor == null)
            {
                yield break;
            }
            else
            {
                // Checks again once per frame.
                yield return null;
            }
        }
    }

    public void SetCurrentZoneEntryPoint(string Name) {
        // Sends the entry point name to the server; nothing changes locally here.
        NetworkRPC ("SetCurrentZoneEntryPoint", Name);
    }

    private FigureAudioDatabase figureAudioDb;
    /// <summary>
    /// Voice key set by CharacterDatabaseIDChanged and read by PlayFigureAudio(string).
    /// </summary>
    public string figureAudioVoice;

    /// <summary>
    /// Set by FigureDiscovered and cleared by FigureLost and OnDisable; Update and the monitor
    /// coroutine watch it.
    /// </summary>
    private Figure _figure;
    private FigureTable figureTable;
}
