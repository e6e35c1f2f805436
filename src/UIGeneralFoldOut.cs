using UnityEngine;
using UnityEngine.UI;

public class UIGeneralFoldOut : MonoBehaviour
{

    public float                m_AnimSpeedMultiplier = 1;      // Divides the finish time of the animation
    public LayoutElement        m_LayoutElement;                // Our Layout element where we control our height from
    public AnimationCurve       m_FolderHeightMultiplier;       // Controls the height of the folder based on the time given in the animation
    public bool                 m_DoPositionChecks = true;      // Should we move the scroll panel downwards if the menu is too far up
    public Toggle               m_Toggle;                       // Toggle we use to check if the folder is open or not
    public RectTransform        m_ObjectToCheck;                // Used for multi content wraps
    public bool                 m_CloseInstantly;               // Should we close the fold out instantly when closing the folder?

    public float                m_ItemHeight;                   // Height of the items we are expanding - based on the current prefabs
    public float                m_HeightPadding;                // Extra height on end for padding

    public int                  m_NumberOfItemsPerRow = 1;      // How many items share one row


    public GameObject           m_ListItemsParent;              // The parent that holds all the objects we need to count to count up the size needed for the pop up

    private RectTransform       m_ContentVertical;              // The object we check to see if its too far above the parent
    private int                 m_NumberOfItems;                // How many objects we are exapnding
    private float               m_PreferredHeight = 0;          // The height this pop up will be overall when its open
    private bool                m_IsFoldedOut;                  // Whether we are currently folded out
    private float               m_CurveTime;                    // How far thtough the lerp we are (mult the height by this)

    private bool                m_UpdatePosCheck = false;       // Are we checking if the pop up needs re-positioning
    private int                 m_UpdateCount = 0;

    void Start()
    {
        if( m_DoPositionChecks == true )
        {
            if (m_ObjectToCheck == null)
                m_ContentVertical = gameObject.transform.parent.parent.gameObject.GetComponent<RectTransform>();
            else
                m_ContentVertical = m_ObjectToCheck;
        }
        CountItems();
    }

    void Update()
    {
        if( m_IsFoldedOut == true )
        {
            if (m_CurveTime < 1)
            {
                // Counted every frame while opening, so children that turn on mid-animation change
                // the target height.
                CountItems();
                AnimateFolderOpening();
            }
        }
        else
        {
            if( m_CurveTime > 0 )
            {
                AnimateFolderClosing();
            }
        }

        if (m_UpdatePosCheck && m_DoPositionChecks)
        {
            CheckContentPosition();
        }
    }

    public void ResizeWindow(bool expand)
    {
        if (expand)
        {
            m_IsFoldedOut = true;
        }
        else
        {
            m_IsFoldedOut = false;
        }
    }

    void AnimateFolderOpening()
    {
        bool wantsinteractable = false;

        if (m_CurveTime <= 1.0f )
        {
            // Time is split by rows+1: with speed 1 and 3 rows, opening takes 4 s; with 0 rows the
            // +1 avoids dividing by zero.
            m_CurveTime += Time.deltaTime * (m_AnimSpeedMultiplier / (m_NumberOfItems + 1)); //< added 1 due to layout errors when closing, doesnt need more complex calulations doe to small amounts aniamted

            float newheight = m_FolderHeightMultiplier.Evaluate(m_CurveTime) * m_PreferredHeight;
            if (m_LayoutElement.preferredHeight != newheight)
            {
                m_LayoutElement.preferredHeight = newheight; //< dont set if unessacary
            }

        }

        // Clamped at 1, and the toggle is locked until the fold is fully open, so a tap can't
        // reverse it halfway.
        if (m_CurveTime >= 1.0f)
        {
            m_CurveTime = 1.0f;
            wantsinteractable = true;
        }

        if (m_Toggle.interactable != wantsinteractable) //< dont set if unessacary
            m_Toggle.interactable = wantsinteractable;
    }

    void AnimateFolderClosing()
    {
        // Closing shrinks the content, so the scroll position is checked over the next frames.
        m_UpdatePosCheck = true;
        m_UpdateCount = 0;

        bool wantsinteractable = false;

        // Instant close goes straight to height 0 and skips the curve.
        if (m_CloseInstantly)
        {
            m_LayoutElement.preferredHeight = 0;
            m_CurveTime = 0.0f;
            wantsinteractable = true;
        }
        else
        {
            if (m_CurveTime >= 0.0f)
            {
                m_CurveTime -= Time.deltaTime * (m_AnimSpeedMultiplier / (m_NumberOfItems + 1)); //< added 1 due to layout errors when closing, doesnt need more complex calulations doe to small amounts aniamted
                m_LayoutElement.preferredHeight = m_FolderHeightMultiplier.Evaluate(m_CurveTime) * m_PreferredHeight;
            }

            if (m_CurveTime <= 0.0f)
            {
                m_CurveTime = 0.0f;
                wantsinteractable = true;
            }
        }

        if (m_Toggle.interactable != wantsinteractable)
            m_Toggle.interactable = wantsinteractable;
    }

    void CheckContentPosition()
    {
        float newheight = m_ContentVertical.offsetMax.y;
        float oldheight = m_ContentVertical.sizeDelta.y;

        // Content pulled past its bound is moved back; a negative size is clamped to 0 so it can't
        // creep a little at a time.
        if (newheight > oldheight)
        {
            // Stop small scrolling
            if (oldheight < 0)
            {
                oldheight = 0;
            }

            // Set to closest bound
            m_ContentVertical.offsetMax = new Vector2(m_ContentVertical.offsetMax.x, oldheight );

            // The check keeps running for a couple of frames so the layout can settle after
            // resizing.
            if ( m_UpdateCount > 1 )
            {
                m_UpdatePosCheck = false;
            }

        }

        m_UpdateCount++;

    }

    public void CountItems()
    {
        m_NumberOfItems = CountActiveChildren(m_ListItemsParent.transform);
        // Item count becomes rows: 5 items at 2 per row gives 3 rows.
        m_NumberOfItems = Mathf.CeilToInt((float)m_NumberOfItems/m_NumberOfItemsPerRow);
        // Example: 3 rows of height 40 with padding 10 gives 130.
        m_PreferredHeight = (m_NumberOfItems * m_ItemHeight) + m_HeightPadding;

        // With no rows, only padding would be left, so the height is 0 and nothing shows.
        if( m_PreferredHeight <= m_HeightPadding )
        {
            m_PreferredHeight = 0;
        }
    }

    public int CountActiveChildren(Transform t)
    {
        int count = 0;

        for (int i = 0; i < t.childCount; ++i)
        {
            if (t.GetChild(i).gameObject.activeSelf)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Sets height and curve to zero without changing m_IsFoldedOut, so an open fold will grow
    /// again on the next Update.
    /// </summary>
    public void _ForceClosed()
    {
        m_LayoutElement.preferredHeight = 0;
        m_CurveTime = 0.0f;
    }

    public void UpdatePreferredHeight()
    {
        if (m_IsFoldedOut)
        {
            CountItems();
            AnimateFolderOpening();
            m_UpdatePosCheck = true;
            m_UpdateCount = 0;
        }
    }
}
