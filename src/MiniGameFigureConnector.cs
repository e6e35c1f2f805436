/*
 * Tracks which toy figures a mini-game uses, with one list of figures asked to connect and one of
 * connected figures wrapped as MiniGameFigure. OnEnable adopts figures the figure table already
 * reports as connected. AutoConnectFigures and AutoReconnectFigure request connections, and Update
 * moves figures between the lists as their connection state changes. Without a connected network
 * client, enabling makes fusion verification always succeed and disabling disconnects all figures.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Framework;

public class MiniGameFigureConnector : MonoBehaviour
{
    FigureTable figureTable;

    List<Figure> connectingFigures = new List<Figure>();
    List<MiniGameFigure> connectedFigures = new List<MiniGameFigure>();

    void OnEnable()
    {
        if (NetworkClient.ActiveClient == null || !NetworkClient.ActiveClient.IsConnected)
        {
            //set the fusion verification mode to auto success
            FusionCoreBootStrap.Instance.FusionCoreTable.FusableVerificationAction = delegate (Fusable fusable, System.Action<FusableVerificationState> verificationResult)
            {
                verificationResult(FusableVerificationState.VerifiedSuccess);
            };
        }

        figureTable = FigureTable.Instance;
        // Removing each adopted figure from the pending list keeps Update from wrapping it a
        // second time.
        foreach (Figure figure in figureTable.ConnectedFigures)
        {
            figure.EnableAccelerometer();
            if (!connectedFigures.Exists(mFigure => mFigure.figure == figure))
            {
                connectedFigures.Add(new MiniGameFigure(figure));
            }
            connectingFigures.Remove(figure);
        }
    }

    public void AutoConnectFigures(int requiredFigures)
    {
        // Counts the slots still to fill. For example, 2 required with 1 connected and none
        // pending leaves 1, so at most one more figure is requested.
        int connectingTarget = requiredFigures - connectingFigures.Count - connectedFigures.Count;
        if (connectingTarget > 0)
        {
            foreach (Figure figure in figureTable.DiscoveredFigures)
            {
                // Only a figure that is not connected, not already pending and has a button held
                // is picked, so a player claims a slot by pressing a button.
                if (!figure.IsConnected && !connectingFigures.Contains(figure) && figure.IsAnyButtonPressed())
                {
                    --connectingTarget;
                    connectingFigures.Add(figure);
                    figure.WantsConnection = true;
                    if(connectingTarget == 0)
                    {
                        break;
                    }
                }
            }
        }
    }

    public void AutoReconnectFigure(ulong figureId)
    {
        foreach (Figure figure in figureTable.DiscoveredFigures)
        {
            // Unlike AutoConnectFigures, this needs no button press and no slot count; it matches
            // on the figure id alone.
            if (!figure.IsConnected
                && !connectingFigures.Contains(figure)
                && figure.FigureId.Id == figureId)
            {
                connectingFigures.Add(figure);
                figure.WantsConnection = true;
            }
        }
    }

    void Update()
    {
        // Pending figures that have finished connecting are wrapped, get their accelerometer
        // enabled and leave the pending list.
        connectingFigures.RemoveAll(figure =>
        {
            if (figure.IsConnected)
            {
                connectedFigures.Add(new MiniGameFigure(figure));
                figure.EnableAccelerometer();
                return true;
            }
            return false;
        });

        // Figures that lost their connection get their accelerometer disabled and are announced
        // through OnMinigameFigureDisconnected before removal.
        connectedFigures.RemoveAll(mFigure =>
        {
            if (!mFigure.figure.IsConnected)
            {
                mFigure.figure.DisableAccelerometer();
                GameEventManager.OnMinigameFigureDisconnected.Invoke(mFigure);
                return true;
            }
            return false;
        });
    }

    public ReadOnlyCollection<MiniGameFigure> GetConnectedFigures()
    {
        return connectedFigures.AsReadOnly();
    }

    void OnDisable()
    {
        if(NetworkClient.ActiveClient == null || !NetworkClient.ActiveClient.IsConnected)
        {
            //Disconnect any figures left connect by the last flight mini game
            figureTable.DisconnectAllFigures();
        }
    }
}
