/*
 * Runs the flight mini-game's player-connect screen. Each frame it ties every connected toy figure
 * to a player slot by its last figure id, or spawns a new player for it. It also counts how many
 * expected slots have a figure or play on the device. Once all are found it starts the game and
 * hides itself; until then it shows per-slot connect or waiting prompts and keeps the manager's
 * ArePlayersConnecting flag set.
 */
using UnityEngine;
using Framework;
using System.Collections.ObjectModel;

public class UIFlightMiniGamePlayerConnect : MonoBehaviour
{
    public GameObject m_Background;

    MiniGameFigureConnector m_FigureConnector;
    
    [System.Serializable]
    public struct PlayerConnectInfo {
        public GameObject m_Waiting;
        public GameObject m_Connect;
    }

    /// <summary>
    /// Holds one prompt pair per player slot, indexed like the manager's player targets.
    /// </summary>
    public PlayerConnectInfo[] m_PlayerConnectInfo = new PlayerConnectInfo[MiniGameManager.MaxPlayers];

    void Awake()
    {
        m_FigureConnector = MiniGameManager.Instance.FigureConnector();
    }

    public void OnEnable()
    {  
        // Setting the flag on enable lets Update start the game once all players are present.
        MiniGameManager.Instance.ArePlayersConnecting = true;
        for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
        {
            UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Waiting, false);
            UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Connect, false);
        }
    }

    /// <summary>
    /// Returns the slot whose player last used this figure's id, or -1 when none did, so a
    /// reconnected figure returns to its old player.
    /// </summary>
    int FigureMatchesPlayer(MiniGameFigure _Figure)
    {
        FlightMiniGamePlayerControl[] PlayerTargets = MiniGameManager.Instance.PlayerTargets();
        for (int PlayerIndex = 0; PlayerIndex < MiniGameManager.MaxPlayers; ++PlayerIndex)
        {
            if (PlayerTargets[PlayerIndex] != null)
            {
                if (PlayerTargets[PlayerIndex].LastFigureID == _Figure.figure.FigureId)
                {
                    return PlayerIndex;
                }
            }
        }
        return -1;
    }

    public void Update()
    {
        FlightMiniGamePlayerControl[] PlayerTargets = MiniGameManager.Instance.PlayerTargets();
        if (!MiniGameManager.Instance.PlayingOnDevice)
        {
            // Toy figures are only sought when not playing on the device.
            m_FigureConnector.AutoConnectFigures(MiniGameManager.Instance.PlayersInGame);

            ReadOnlyCollection<MiniGameFigure> ConnectedFigures = m_FigureConnector.GetConnectedFigures();

            int NumFigures = ConnectedFigures.Count;
            for (int Index = 0; Index < NumFigures; ++Index)
            {
                // See if there was already a player with this compatible ID
                int FigureMatch = FigureMatchesPlayer(ConnectedFigures[Index]);
                // If not...
                if (FigureMatch == -1)
                {
                    // Create a player for this figure
                    int PlayerCount = MiniGameManager.Instance.NumRegisteredPlayers();
                    // New figures fill slot 0, then slot 1, chosen by the number of registered
                    // players. With two or more registered, a new figure gets no player.
                    if (PlayerCount == 0)
                    {
                        MiniGameManager.Instance.ActivateSpawner(0, ConnectedFigures[Index], -1);
                    }
                    else if (PlayerCount == 1)
                    {
                        MiniGameManager.Instance.ActivateSpawner(1, ConnectedFigures[Index], -1);
                    }
                }
                else
                {
                    // Setup the associated info
                    if (PlayerTargets[FigureMatch].Figure == null)
                    {
                        PlayerTargets[FigureMatch].Figure = ConnectedFigures[Index];
                    }
                }
            }
        }
        int PlayressExpected = MiniGameManager.Instance.PlayersInGame;

        int PlayersFound = 0;

        // Only the first PlayressExpected slots count. A slot counts as found if it has a figure
        // or plays on the device.
        for (int PlayerIndex = 0; PlayerIndex < PlayressExpected; ++PlayerIndex)
        {
            if(PlayerTargets[PlayerIndex] != null)
            {
                if (PlayerTargets[PlayerIndex].Figure != null || PlayerTargets[PlayerIndex].PlayingOnDevice)
                {
                    ++PlayersFound;
                }
            }
        }
        if (PlayersFound >= PlayressExpected)
        {
            // Clearing the flag before StartGame means the game starts once per connect phase, not
            // on every frame.
            if (MiniGameManager.Instance.ArePlayersConnecting)
            {
                MiniGameManager.Instance.ArePlayersConnecting = false;
                MiniGameManager.Instance.StartGame();
                HideAll();
            }
        }
        else
        {
            // Falling short sets the flag again, so StartGame runs again the next time every
            // player is found.
            MiniGameManager.Instance.ArePlayersConnecting = true;
            UIHelpers.ShowGameObject(m_Background, true);
            for (int Index = 0; Index < PlayressExpected; ++Index)
            {
                // Slots without a player or figure show the connect prompt, and the others show
                // the waiting prompt.
                if(PlayerTargets[Index] == null || PlayerTargets[Index].Figure == null )
                {
                    UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Waiting, false);
                    UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Connect, true);
                }
                else
                {
                    UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Waiting, true);
                    UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Connect, false);
                }
            }
        }
    }

    void HideAll()
    {
        UIHelpers.ShowGameObject(m_Background, false);
        for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
        {
            UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Waiting, false);
            UIHelpers.ShowGameObject(m_PlayerConnectInfo[Index].m_Connect, false);
        }
    }

}
