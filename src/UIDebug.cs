using UnityEngine;

#if DEVELOPMENT_BUILD || UNITY_EDITOR // strip out lines of code within this ifdev sequence for any release build below...

using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class UIDebug : MonoBehaviour
{
    private static UIDebug m_Instance;

    private static bool _WeaponEquipForSpectralWeapons = false;
    [Expose("UI")]
    public static bool WeaponEquipForSpectralWeapons
    {
        get { return _WeaponEquipForSpectralWeapons; }
        set
        {
            _WeaponEquipForSpectralWeapons = value;
        }
    }

    private static bool _HudEnabled = true;
    [Expose("UI")]
    public static bool HudEnabled
    {
        get { return _HudEnabled; }
        set
        {
            _HudEnabled = value;
            DebugEnableHUD(_HudEnabled);
        }
    }

    private static void DebugEnableHUD(bool bFlag)
    {
        if (m_Instance != null)
        {
            UIHelpers.ShowGameObject(m_Instance.gameObject.transform.GetChild(0).gameObject, bFlag);
        }
    }

    public void _CardPopupTest()
    {
        CardPopup();
    }


    public void PlayMinigame()
    {
        if (PlayerBase.Player != null)
        {
            GameCoreClient.LoadMinigame(minigamemapid);
        }
    }
    [Map]
    public int minigamemapid = 0;

    [Expose("Levels")]
    public static void UIGameScene()
    {
        TransitionToZone("UIGameScene");
    }

    [Expose("Levels")]
    public static void SlimeAttack()
    {
        GameCoreClient.LoadMinigame("WhackAMole");
    }

    [Expose("Levels")]
    public static void FlightForceJungle()
    {
        GameCoreClient.LoadMinigame("Flight Force - Jungle");
    }

    [Expose("Levels")]
    public static void ShowdownJungle()
    {
        GameCoreClient.LoadMinigame("Showdown - Jungle");
    }

    [Expose("Levels")]
    public static void CoinChaseForest()
    {
        GameCoreClient.LoadMinigame("Coin Chase - Forest");
    }

    [Expose("Levels")]
    public static void MomentumJungle()
    {
        GameCoreClient.LoadMinigame("Momentum - Jungle");
    }

    [Expose("Levels")]
    public static void MomentumForest()
    {
        GameCoreClient.LoadMinigame("Momentum - Forest");
    }

    [Expose("Levels")]
    public static void Z00_Tyrax()
    {
        TransitionToZone("Z00-Tyrax");
    }

    [Expose("Levels")]
    public static void Z00_Mari()
    {
        TransitionToZone("Z00-Mari");
    }

    [Expose("Levels")]
    public static void Z00_Funnel()
    {
        TransitionToZone("Z00-Funnel");
    }

    [Expose("Levels")]
    public static void Z01_A01_Forest()
    {
        TransitionToZone("Z01-A01");
    }

    [Expose("Levels")]
    public static void Z01_A02_Forest()
    {
        TransitionToZone("Z01-A02");
    }

    [Expose("Levels")]
    public static void Z01_D01()
    {
        TransitionToZone("Z01-D01");
    }

    [Expose("Levels")]
    public static void Z01_D02()
    {
        TransitionToZone("Z01-D02");
    }

    [Expose("Levels")]
    public static void Z02_A01_Desert()
    {
        TransitionToZone("Z02-A01");
    }

    [Expose("Levels")]
    public static void Z02_A02()
    {
        TransitionToZone("Z02-A02");
    }

    [Expose("Levels")]
    public static void Z02_A03()
    {
        TransitionToZone("Z02-A03");
    }

    [Expose("Levels")]
    public static void Z02_D01()
    {
        TransitionToZone("Z02-D01");
    }
    [Expose("Levels")]
    public static void Z02_D02()
    {
        TransitionToZone("Z02-D02");
    }
    [Expose("Levels")]
    public static void Z02_D04()
    {
        TransitionToZone("Z02-D04");
    }
    [Expose("Levels")]
    public static void Z01_D03()
    {
        TransitionToZone("Z01-D03");
    }
    [Expose("Levels")]
    public static void B01()
    {
        TransitionToZone("B01");
    }
    [Expose("Levels")]
    public static void Z02_D03()
    {
        TransitionToZone("Z02-D03");
    }
    [Expose("Levels")]
    public static void FrontendScene()
    {
        GameCoreClient.QuitToTitle();
    }

    static void TransitionToZone(string mapName)
    {
        GameCoreClient.TransitionToZone(GameCore.MapDatabase.GetMapID(mapName));
    }

    [Expose("UI", autoClose = true)]
    public static void CardPopup()
    {
        int CardID = 51189338;
        string buttontext = "Something Unlocked! Congratulations!";

        UICardPopup.ShowCardPopup(CardID, buttontext);
    }

    [Expose("UI", autoClose = true)]
    public static void QuestRewards()
    {
        int questid = 1461688714;

        List<int> RewardCardIDs = new List<int>() { 6, 8 };
        UIQuestRewards.ShowQuestRewardDialog(questid, "Debug testing rewards dialog...", RewardCardIDs, null);
    }


    [Expose("UI", autoClose = false)]
    public static void Quest1Incomplete()
    {
        UIQuestTab.SetQuest(1, "Title", false, "This is Quest testing #1", false);
    }
    [Expose("UI", autoClose = false)]
    public static void Quest1Complete()
    {
        UIQuestTab.SetQuest(1, "Title", false, "This is Quest testing #1", true);
    }

    [Expose("UI", autoClose = false)]
    public static void Quest2Pending()
    {
        UIQuestTab.SetQuestPending(2, "Title", false, "Omg! You made it to quest #2! congrats!", false);
    }

    [Expose("UI", autoClose = false)]
    public static void RegisterAutoNavCallback()
    {
        UIQuestTab.RegisterNavbuttonCallback(AutoNavCallback);
    }

    [Expose("UI", autoClose = false)]
    public static void ShowAutoNavCallback()
    {
        UIQuestTab.ShowAutoNavButton(true);
    }

    [Expose("UI", autoClose = false)]
    public static void HideAutoNavCallback()
    {
        UIQuestTab.ShowAutoNavButton(false);
    }

    [Expose("UI", autoClose = true)]
    public static void Crafting()
    {
        UIProxy._ShowCraftingMenu(true);
    }
    [Expose("UI", autoClose = true)]
    public static void ExitDungeon()
    {
        UIDungeonDialog.ShowDungeonExitDialog(ExitDungeonCallback);
    }
    public void _DungeonTokensUI()
    {
        if (PlayerBase.Player != null)
        {
            DungeonTokensUI();
        }
    }

    [Expose("UI", autoClose = true)]
    public static void DungeonTokensUI()
    {
        UIDungeonDialog.ShowDungeonTokensDialog(null);
    }


    public static void AutoNavCallback()
    {
        Debug.Log("AutoNavButtonClicked!");
    }
    public static void ExitDungeonCallback(bool bFlag)
    {
        Debug.Log("ExitDungeon... whatever.");
    }

    //=======================================
    // Drag Threshold Code
    //=======================================
    private static int _DragThreshhold = 10;

    [Expose("UI")]
    public static int DragThreshhold
    {
        get { return _DragThreshhold; }

        set
        {
            _DragThreshhold = value;
            SetDragThreshold(_DragThreshhold);
        }
    }

    private static void SetDragThreshold(int val)
    {
        EventSystem eventsys = EventSystem.current;
        if (eventsys != null)
        {
            eventsys.pixelDragThreshold = val;
        }
    }
    //=======================================
    // Flourish Code
    //=======================================
    [Expose("UI", autoClose = true)]
    public static void LevelupFlourish()
    {
        if (m_Instance != null)
        {
            UIFlourishPopup.ShowLevelupFlourish(18);
        }
    }

    [Expose("UI", autoClose = true)]
    public static void QuestCompleteFlourish()
    {
        if (m_Instance != null)
        {
            UIFlourishPopup.ShowQuestCompleteFlourish("Quest Complete! grats bro...");
        }
    }

    //=======================================
    // Popup Area for UI scene...
    //=======================================
    [Expose("UI", autoClose = true)]
    public static void CardTutorial1()
    {
        DebugShowTutorial(61573561);
    }
    [Expose("UI", autoClose = true)]
    public static void CardTutorial2()
    {
        DebugShowTutorial(60557276);
    }
    [Expose("UI", autoClose = true)]
    public static void CardTutorial3()
    {
        DebugShowTutorial(58920617);
    }
    [Expose("UI", autoClose = true)]
    public static void ComboTutorial()
    {
        DebugShowTutorial(10230938);
    }
    [Expose("UI", autoClose = true)]
    public static void CorestoneTutorial()
    {
        DebugShowTutorial(11222403);
    }
    [Expose("UI", autoClose = true)]
    public static void FragmentTutorial()
    {
        DebugShowTutorial(9153259);
    }

    [Expose("UI", autoClose = true)]
    public static void GearTutorial()
    {
        DebugShowTutorial(10091783);
    }

    static void DebugShowTutorial(int TutorialID)
    {
        UITutorialController.DebugShowTutorial(TutorialID);
    }

    //================================================
 

    [Expose("UI", autoClose = true)]
    public static void Dialog1()
    {
        UIPopupDialog.ShowDialog("Dialog 1", "All your base are belong to us...\nDialog 1 test!",
            UIPopupDialog.DialogMode.Ok, DialogCallback);
    }

    [Expose("UI", autoClose = true)]
    public static void Dialog2()
    {
        UIPopupDialog.ShowDialog("Dialog 2", "All your base are belong to us...\nDialog 2 test!",
            UIPopupDialog.DialogMode.CancelOk, DialogCallback);
    }

    [Expose("UI", autoClose = true)]
    public static void Dialog3()
    {
        UIPopupDialog.ShowDialog("Dialog 3", "All your base are belong to us...\nDialog 3 test!",
            UIPopupDialog.DialogMode.NoYes, DialogCallback);
    }

    [Expose("UI", autoClose = true)]
    public static void Dialog4()
    {
        UIPopupDialog.ShowDialogOneButton("Dialog 4", "All your base are belong to us...\nDialog 4 test!",
            "Custom#1", DialogCallback);
    }

    [Expose("UI", autoClose = true)]
    public static void Dialog5()
    {
        UIPopupDialog.ShowDialogTwoButton("Dialog 5", "All your base are belong to us...\nDialog 5 test!",
            "Custom#1", "Custom#2", DialogCallback);
    }

    public static void DialogCallback(UIPopupDialog.DialogResponse response)
    {
        Debug.Log(response.ToString());
    }



    //=======================================

    void Start()
    {
        m_Instance = this;
    }

    void OnEnable()
    {
        if (HudEnabled == false)
        {
            DebugEnableHUD(false);
        }
        DragThreshhold = _DragThreshhold;
    }


}
#endif
