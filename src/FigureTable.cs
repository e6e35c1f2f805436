using System;
using System.Collections.Generic;
using System.Linq;
using Framework;

/// <summary>
/// The figures on the FusionCore bases that the FusionCoreTable knows about, one for each base
/// that reports a valid figure id. Off a device nothing is discovered, so the table stays empty.
/// </summary>
public class FigureTable : MonoSingleton<FigureTable>
{
    private readonly List<Figure> m_Figures = new List<Figure>();

    private FusionCoreTable m_FusionCoreTable;

    private event Action<Figure> m_OnFigureDiscovered;

    /// <summary>
    /// A handler added while figures are known is called straight away for each of them, as well
    /// as on later discoveries.
    /// </summary>
    public event Action<Figure> OnFigureDiscovered
    {
        add
        {
            m_OnFigureDiscovered += value;

            foreach (Figure figure in m_Figures)
            {
                value(figure);
            }
        }

        remove
        {
            m_OnFigureDiscovered -= value;
        }
    }

    public event Action<Figure> OnFigureLost;

    public IEnumerable<Figure> DiscoveredFigures
    {
        get { return m_Figures; }
    }

    public IEnumerable<Figure> ConnectedFigures
    {
        get { return m_Figures.Where(figure => figure.IsConnected); }
    }

    public bool TryGetFigure(FigureId figureId, out Figure figure)
    {
        figure = m_Figures.FirstOrDefault(f => f.FigureId == figureId);
        return figure != null;
    }

    public void DisconnectAllFigures()
    {
        foreach (Figure figure in m_Figures)
        {
            figure.WantsConnection = false;
        }
    }

    void OnEnable()
    {
        // The table is null while FusionCore support is switched off.
        m_FusionCoreTable = MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable;

        if (m_FusionCoreTable != null)
        {
            m_FusionCoreTable.OnFusionCoreDiscovered += FusionCoreDiscovered;
            m_FusionCoreTable.OnFusionCoreLost += FusionCoreLost;
        }
    }

    void OnDisable()
    {
        if (m_FusionCoreTable != null)
        {
            m_FusionCoreTable.OnFusionCoreDiscovered -= FusionCoreDiscovered;
            m_FusionCoreTable.OnFusionCoreLost -= FusionCoreLost;
        }
    }

    void Update()
    {
        foreach (Figure figure in m_Figures)
        {
            figure.ConnectIfWanted();
        }
    }

    private void FusionCoreDiscovered(FusionCore fusionCore)
    {
        FusableId fusableId;

        // A base without a figure on it reports the invalid id and gives no figure.
        if (!fusionCore.TryGetFusableId(FusableSlot.Figure, out fusableId) || fusableId == FusableId.INVALID)
        {
            return;
        }

        if (m_Figures.Any(f => f.FusionCore == fusionCore))
        {
            return;
        }

        Figure figure = new Figure(fusionCore, FigureId.FromFusableId(fusableId));
        m_Figures.Add(figure);

        if (m_OnFigureDiscovered != null)
        {
            m_OnFigureDiscovered(figure);
        }
    }

    private void FusionCoreLost(FusionCore fusionCore)
    {
        Figure figure = m_Figures.FirstOrDefault(f => f.FusionCore == fusionCore);

        if (figure != null)
        {
            m_Figures.Remove(figure);

            if (OnFigureLost != null)
            {
                OnFigureLost(figure);
            }
        }
    }
}
