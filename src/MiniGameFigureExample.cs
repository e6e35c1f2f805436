using UnityEngine;
using UnityEngine.UI;
using System.Collections.ObjectModel;

/// <summary>
/// Sample loop that pairs a set number of figures, then shows each figure's race and tilt.
/// </summary>
public class MiniGameFigureExample : MonoBehaviour
{
    public MiniGameFigureConnector connector;
    public Text[] accelerometerText;
    public int figuresRequired = 2;
    bool startedGame;

    void Update()
    {
        ReadOnlyCollection<MiniGameFigure> figures = connector.GetConnectedFigures();
        if (startedGame)
        {
            //checks if the requirements are still met to play this game
            if (figures.Count < figuresRequired)
            {
                Debug.LogError("Paused game - searching for players");
                startedGame = false;
            }
            for(int i = 0; i < figures.Count && i < accelerometerText.Length; ++i)
            {
                // Shows at most one figure per text entry.
                accelerometerText[i].text = figures[i].Race.ToString() + "\n" + figures[i].AccelerometerJoystickXY.ToString();
            }
        }
        // A requirement of 0 never starts and never searches.
        if (!startedGame && figuresRequired != 0)
        {
            //check if we conditions to play this game are met, if so start playing
            if (figures.Count >= figuresRequired)
            {
                Debug.LogError("Starting game with " + figures.Count + " figures");
                startedGame = true;
            }
            else
            {
                //if we are still searching, try and autoconnect to number of figures required
                //and populate the ui text
                connector.AutoConnectFigures(figuresRequired);
                for (int i = 0; i < accelerometerText.Length; ++i)
                {
                    if (i < figures.Count)
                    {
                        accelerometerText[i].text = figures[i].Race.ToString();
                    }
                    else
                    {
                        accelerometerText[i].text = "Waiting for Player " + (i + 1);
                    }
                }
            }
        }
    }
}
