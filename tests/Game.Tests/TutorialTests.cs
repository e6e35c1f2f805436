/*
 * Enters a zone through ZoneTests, then drives the HUD tutorial controller by queueing tutorials
 * by id and checking the pause state, the card contents, completion and the analytics event. The
 * second test checks that a completed id and an unknown id open nothing. Each test ends by
 * quitting to the title, so the next test can start from there.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void ACardTutorialPausesWithItsCardsAndTheQueuedWalkthroughFollowsOnceItCloses()
    {
        ZoneTests.EnterZone();
        var tutorials = AchievementTests.OnHUD<UITutorialController>();
        var text = GameCoreClient.TextDatabase;
        // The walkthrough checked below is the first entry of m_Tutorials, the one opened by id 1.
        var walkthrough = tutorials.m_Tutorials[0];

        // The card tutorial 2 and the movement walkthrough (interactive, index 0) are queued in turn.
        UITutorialController.ShowTutorial(2);
        // Queued behind tutorial 2, so its canvas must stay hidden while the cards are up. The
        // assert after five more frames checks this.
        UITutorialController.ShowTutorial(1);
        Assert.True(Engine.RunUntil(() => tutorials.m_CardTutorialRoot.activeInHierarchy));
        Assert.True(GameCoreClient.IsGamePaused());
        var cards = tutorials.m_TutorialCards;
        // Titles are compared as an ordered sequence, so the card order in the layout must match
        // these three text entries.
        Assert.Equal(new[] { text.Text(4301), text.Text(4002), text.Text(4304) }, cards.Select(card => card.m_TitleText.text));
        Assert.Equal(text.Text(4303), cards[1].m_DescriptionText.text);
        // The welcome card shows its picture, the list card its two rows.
        Assert.Equal("Tutorial_Welcome(Clone)", cards[0].RootLinks[(int)UITutorialCard.RootObjects.Prefab].transform.GetChild(0).name);
        // Only rows whose parent object is active count, so hidden rows on the list card drop out
        // and exactly two must remain.
        Assert.Equal(new[] { text.Text(4201), text.Text(4207) }, cards[2].m_ListText.Where(row => row.transform.parent.gameObject.activeSelf).Select(row => row.text));
        // Tutorial 2 counts as complete while its cards are still open, before the close button is
        // pressed.
        Assert.True(Engine.RunUntil(() => UITutorialController.IsTutorialComplete(2)));
        // The analytics check reads the last event recorded by the static AppsFlyer fields.
        Assert.True(Engine.RunUntil(() => AppsFlyer.lastEventName == "af_tutorial_completion" && AppsFlyer.lastEventValues["af_content_id"] == "Abilities"));
        EngineHost.RunFrames(5);
        Assert.False(walkthrough.m_TutorialCanvas.activeSelf);

        // Closing the cards resumes play, and the walkthrough follows: it pauses again and turns its pages.
        InGame.Press(tutorials.m_CardTutorialRoot.transform, "CloseButton");
        // Checked straight after the press, with no frames run, so closing hides the root at once.
        Assert.False(tutorials.m_TutorialCanvasRoot.activeSelf);
        Assert.True(Engine.RunUntil(() => walkthrough.m_TutorialCanvas.activeSelf));
        Assert.True(GameCoreClient.IsGamePaused());
        Assert.True(walkthrough.m_TutorialAnimController.isActiveAndEnabled);
        InGame.Press(walkthrough.m_TutorialCanvas.transform, "NextButton");
        // The page state is read on animator layer 0 after one NextButton press.
        Assert.True(Engine.RunUntil(() => walkthrough.m_TutorialAnimController.GetCurrentAnimatorStateInfo(0).IsName("Page1")));
        // Tutorial 1 is marked complete while its canvas is still shown, before the close below.
        Assert.True(Engine.RunUntil(() => UITutorialController.IsTutorialComplete(1)));
        InGame.Press(walkthrough.m_TutorialCanvas.transform, "CloseButton");
        Assert.False(walkthrough.m_TutorialCanvas.activeSelf);
        Assert.False(GameCoreClient.IsGamePaused());

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void ACompletedWalkthroughAndAnUnknownTutorialAreNotQueued()
    {
        ZoneTests.EnterZone();
        var tutorials = AchievementTests.OnHUD<UITutorialController>();
        UITutorialController.ShowTutorial(1);
        Assert.True(Engine.RunUntil(() => tutorials.m_Tutorials[0].m_TutorialCanvas.activeSelf));
        InGame.Press(tutorials.m_Tutorials[0].m_TutorialCanvas.transform, "CloseButton");
        Assert.True(Engine.RunUntil(() => UITutorialController.IsTutorialComplete(1)));

        // Id 1 is already complete here, and 12345 is not a known tutorial; ten frames later
        // neither has opened a canvas or paused the game.
        UITutorialController.ShowTutorial(1);
        UITutorialController.ShowTutorial(12345);
        EngineHost.RunFrames(10);
        Assert.False(tutorials.m_Tutorials[0].m_TutorialCanvas.activeSelf);
        Assert.False(GameCoreClient.IsGamePaused());

        ZoneTests.QuitToTitle();
    }
}
