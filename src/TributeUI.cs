/*
 * Drives a tribute dialog in two modes: a scan-progress view or a donation view. ShowDialogScan or
 * ShowDialogContribute stores the mode-specific values, and ShowDialogCommon stores the shared
 * ones, shows DialogRoot and fills the text. In donation mode the amount buttons build up a
 * contribution that is clamped to the milestone's remaining score and to the available amount.
 * Exit, cancel and donate report back to the CameraUI passed in, which must be set before those
 * buttons are used.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TributeUI : MonoBehaviour {
	public GameObject DialogRoot;

    /// <summary>
    /// Index 0 is the scans panel and index 1 is the donation panel.
    /// </summary>
    public GameObject[] m_roots;

    public UIGameText perkTypeText;
    /// <summary>
    /// Needs at least five entries: owner name, scan count, perk points, total points, and modifier
    /// percentage.
    /// </summary>
    public Text[] m_textobjs;
    public Button m_ExitButton;

    public Text[] m_ScansRemainingText;
    public UISplineSprite m_ScansRemainingBar;

    public Text[] m_DonationChartText;
    /// <summary>
    /// Needs six buttons in this order: +100, +1000, +5000, +50000, cancel, donate.
    /// </summary>
    public Button[] DonationButtons;
    public Text DonationAmountText;
    public UISplineSprite m_DonationBar;

    private CameraUI parentUI;
	
	public enum TributeMode {
		ScansRemaining,
		DonationChart
	};

	private TributeMode m_mode;
	private string      ownerDisplayName;
	private int         scanCount;
	private TributeCardPerkType   perkType;		// the type of ability that can be unlocked by scanning a certain number of times
	private int			perkPoints;		// the number of ability points awarded per card scanned towards this particular perk
	private long		totalPerkPoints;// the cumulative points earned towards this particular perk
	private float		perkModifier;	// when tribute is awarded in bonusGame, this much bonus is added

    // valid in mode==ScansRemaining
    private int         scansUntilNextMilestone;
    private int         nextMilestonePerkPointsBonus;
    private float       scanMilestoneCompletion;

    // valid in mode==DonationChart
    private long        scoreContributedForNextMilestone;
    private long        scoreTotalForNextMilestone;
    private float       scoreMilestoneCompletion;
    private int         availableContribution;
    /// <summary>
    /// The amount picked so far with the buttons. ShowDialogContribute resets it to zero.
    /// </summary>
    private long        contributionAmount;

    private string[]    perkTypeTextTypes;

	public void Awake()
	{
        // Caches localized labels for keys TributeCardPerkTypes.Type0 to Type9, so (int)perkType
        // must be 0 to 9 when the dialog is populated.
        perkTypeTextTypes = new string[10];
        for (int i = 0; i < perkTypeTextTypes.Length; i++)
        {
            perkTypeTextTypes[i] = GameCoreClient.TextDatabase.Text("TributeCardPerkTypes.Type" + (i));
        }

	}
    public void Start()
    {
        // Clearing first means a second Start, or listeners set in the inspector, cannot make a
        // button fire twice.
        RemoveButtonListeners();
        m_ExitButton.onClick.AddListener(OnExitClicked);
        DonationButtons[0].onClick.AddListener(OnClick100);
        DonationButtons[1].onClick.AddListener(OnClick1000);
        DonationButtons[2].onClick.AddListener(OnClick5000);
        DonationButtons[3].onClick.AddListener(OnClick50000);
        DonationButtons[4].onClick.AddListener(OnClickCancel);
        DonationButtons[5].onClick.AddListener(OnClickDonate);
    }

    public void RemoveButtonListeners()
    {
        foreach (var button in DonationButtons)
        {
            button.onClick.RemoveAllListeners();
        }
        m_ExitButton.onClick.RemoveAllListeners();
    }

	public void ShowDialogScan( CameraUI parentUI, 
                                string  ownerDisplayName, 
                                int     scanCount, 
	                            TributeCardPerkType perkType,
	                            int 	perkPoints, 
                                long 	totalPerkPoints,
	                            float	perkModifier,
                                int     scansUntilNextMilestone,
        						int		nextMilestonePerkPointsBonus,
        						float   scanMilestoneCompletion )
	{
		m_mode = TributeMode.ScansRemaining;
		
        this.scansUntilNextMilestone = scansUntilNextMilestone;
        this.nextMilestonePerkPointsBonus = nextMilestonePerkPointsBonus;
        this.scanMilestoneCompletion = scanMilestoneCompletion;
		
        // The mode fields are set before the common call because it ends by refreshing the text,
        // which reads them.
        ShowDialogCommon( parentUI, ownerDisplayName, scanCount, perkType, perkPoints, totalPerkPoints, perkModifier );
	}

	public void ShowDialogContribute( 	CameraUI parentUI, 
                                       	string  ownerDisplayName, 
                                      	int     scanCount, 
	                            		TributeCardPerkType perkType,
	                            		int 	perkPoints, 
                                     	long 	totalPerkPoints,
	                            		float	perkModifier,
                                     	long 	scoreContributedForNextMilestone,
	                                 	long 	scoreTotalForNextMilestone,
	                                 	float 	scoreMilestoneCompletion,
	                                 	int 	availableContribution )
	{
		m_mode = TributeMode.DonationChart;
		
        this.scoreContributedForNextMilestone = scoreContributedForNextMilestone;
        this.scoreTotalForNextMilestone = scoreTotalForNextMilestone;
        this.scoreMilestoneCompletion = scoreMilestoneCompletion;
        this.availableContribution = availableContribution;
        this.contributionAmount = 0;
		
        ShowDialogCommon( parentUI, ownerDisplayName, scanCount, perkType, perkPoints, totalPerkPoints, perkModifier );
	}

	private void ShowDialogCommon( 	CameraUI parentUI, 
										string  ownerDisplayName, 
                                		int     scanCount, 
	                           			TributeCardPerkType perkType,
	                           			int 	perkPoints, 
                                   		long 	totalPerkPoints,
	                            		float	perkModifier )
	{
        this.parentUI = parentUI;
        this.ownerDisplayName = ownerDisplayName;
        this.scanCount = scanCount;
        this.perkType = perkType;
		this.perkPoints = perkPoints;
		this.totalPerkPoints = totalPerkPoints;
		this.perkModifier = perkModifier;
        // The dialog is shown before its text is filled. RefreshDialogText can also be called
        // again later to redraw with the stored values.
        UIHelpers.ShowGameObject( DialogRoot, true );	
        RefreshDialogText();
	}

    public void RefreshDialogText()
    {
        PopulateGenericInfo();
        if (m_mode == TributeMode.ScansRemaining)
        {
            // Flag 1 (bit 0) shows m_roots[0], the scans panel; flag 2 (bit 1) shows m_roots[1], the
            // donation panel.
            UIHelpers.ShowObjects(m_roots, 1);
            PopulateScansRemainingInfo();
        }
        else if (m_mode == TributeMode.DonationChart)
        {
            UIHelpers.ShowObjects(m_roots, 2);
            PopulateDonationChartInfo();
        }
    }

    public void PopulateGenericInfo()
    {
        perkTypeText.text = perkTypeTextTypes[(int)(perkType)];

        m_textobjs[0].text = ownerDisplayName;
        // The "n0" format adds group separators and no decimals, so 12345 shows as 12,345 in an
        // en-US culture.
        m_textobjs[1].text = scanCount.ToString("n0");
        m_textobjs[2].text = perkPoints.ToString("n0");
        m_textobjs[3].text = totalPerkPoints.ToString("n0");
        // The modifier is a fraction, so 0.25 displays as "+25.0%".
        m_textobjs[4].text = "+" + (perkModifier * 100).ToString("n1") + "%";
    }

    public void PopulateScansRemainingInfo()
    {
        m_ScansRemainingText[0].text = scansUntilNextMilestone.ToString("n0");
        m_ScansRemainingText[1].text = "+" + nextMilestonePerkPointsBonus.ToString("n0") + " POWER";
        // The scan completion value is applied directly as the bar's windowX.
        m_ScansRemainingBar.windowX = scanMilestoneCompletion;
    }

    public void PopulateDonationChartInfo()
    {
        // Shows contributed-so-far against the milestone total, for example "9,500 / 10,000".
        m_DonationChartText[0].text = scoreContributedForNextMilestone.ToString("n0") + " / " + scoreTotalForNextMilestone.ToString("n0");
        DonationAmountText.text = contributionAmount.ToString("n0");
        m_DonationBar.windowX = scoreMilestoneCompletion;
    }

	public void OnExitClicked()
	{
		UIHelpers.ShowGameObject( DialogRoot, false );
        // The parent is notified after the dialog is hidden.
        parentUI.onTributeCardClose();
	}

    /// <summary>
    /// The milestone clamp comes first, then the available clamp. For example, with 9,500 of 10,000
    /// contributed and 2,000 available, +1000 gives 1,000, which is cut to 500. A later +5000 gives
    /// 5,500, which is cut back to 500.
    /// </summary>
    private void addContribution(int amount)
    {
        contributionAmount += amount;
        if(scoreContributedForNextMilestone + contributionAmount > scoreTotalForNextMilestone)
        {
            contributionAmount = scoreTotalForNextMilestone - scoreContributedForNextMilestone;
        }
        if(contributionAmount > availableContribution) {
            contributionAmount = availableContribution;
        }
        DonationAmountText.text = contributionAmount.ToString("n0");
    }

    public void OnClick100()
    { addContribution(100); }
    
    public void OnClick1000()
    { addContribution(1000); }

    public void OnClick5000()
    { addContribution(5000); }
    
    public void OnClick50000()
    { addContribution(50000); }
    
    /// <summary>
    /// Unlike OnExitClicked, this does not hide DialogRoot itself.
    /// </summary>
    public void OnClickCancel()
    { parentUI.onTributeCardClose(); }
    
    /// <summary>
    /// Passes the current amount as is, which is zero if no amount button was pressed.
    /// </summary>
    public void OnClickDonate()
    { parentUI.onTributeCardContribute(contributionAmount); }
}
