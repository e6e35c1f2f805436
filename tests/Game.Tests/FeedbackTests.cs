using System.Collections.Generic;
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class FeedbackTests
{
    /// <summary>The dialogs and the HUD's feedback in a zone: conversation options and dismissal,
    /// popup answers, flourishes in turn, hit numbers, game-log lines, fades, the loading screen and
    /// the player's bar.</summary>
    [Fact]
    public void DialogsAnswerAndTheHudShowsHitsLogLinesFadesAndThePlayersBar()
    {
        ZoneTests.EnterZone();
        var proxy = InGame.Screen<UIProxy>();
        try
        {
            // The elder offers two options: the HUD hides and the game pauses until one is chosen.
            var conversation = InGame.Screen<UIConversationDialog>();
            int chosen = -1;
            UIConversationDialog.ShowConversationDialogOptions(102, false, new List<string> { "Yes", "No" }, i => chosen = i);
            Assert.True(conversation.m_DialogCanvas.activeSelf);
            Assert.False(proxy.m_HUDRoot.activeSelf);
            Assert.True(GameCoreClient.IsGamePaused());
            Assert.Equal("Elder", conversation.m_CharacterNameText.text);
            Assert.Equal(new[] { true, true, false, false }, conversation.m_OptionObjects.Select(o => o.activeSelf));
            Assert.Equal("No", conversation.m_OptionObjects[1].GetComponentInChildren<UIGameText>().text);
            conversation.m_OptionObjects[1].GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, chosen);
            Assert.False(conversation.m_DialogCanvas.activeSelf);
            Assert.True(proxy.m_HUDRoot.activeSelf);
            Assert.False(GameCoreClient.IsGamePaused());

            // The player speaks, by name, and dismisses.
            bool dismissed = false;
            UIConversationDialog.ShowConversationDialog(1, true, "Hello", () => dismissed = true);
            Assert.Equal("Hero", conversation.m_CharacterNameText.text);
            Assert.Equal("Hello", conversation.m_ConversationText.text);
            conversation.m_DismissButton.onClick.Invoke();
            Assert.True(dismissed);
            Assert.False(GameCoreClient.IsGamePaused());

            // A popup gives its answer once and closes.
            var popup = Object.FindObjectOfType<UIPopupDialog>();
            var answers = new List<UIPopupDialog.DialogResponse>();
            UIPopupDialog.ShowDialog("Heading", "Text", UIPopupDialog.DialogMode.NoYes, answers.Add);
            Assert.True(popup.m_DialogCanvas.activeSelf);
            Assert.Equal("Text", popup.m_DialogText.text);
            Engine.Answer(popup, UIPopupDialog.DialogResponse.No);
            Assert.Equal(new[] { UIPopupDialog.DialogResponse.No }, answers);
            Assert.False(popup.m_DialogCanvas.activeSelf);

            // Flourishes show one at a time, in turn.
            var flourish = InGame.Screen<UIFlourishPopup>();
            UIFlourishPopup.ShowLevelupFlourish(7);
            UIFlourishPopup.ShowQuestCompleteFlourish("Quest done");
            Assert.True(flourish.m_rootcanvas.activeSelf);
            Assert.True(flourish.m_canvases[0].activeSelf);
            Assert.Equal("7", flourish.m_levelnum.text);
            UIFlourishPopup.ShowNextFlourish();
            Assert.True(flourish.m_canvases[1].activeSelf);
            Assert.False(flourish.m_canvases[0].activeSelf);
            Assert.Equal("Quest done", flourish.m_questcompletetxt.text);
            UIFlourishPopup.ShowNextFlourish();
            Assert.False(flourish.m_rootcanvas.activeSelf);

            // A hit number floats for its lifetime and is gone.
            var hitMarks = InGame.Screen<UIHitMarkManager>();
            UIHitMarkManager.CreateHitMark(PlayerBase.Player.transform.position, Vector3.up, UIHitMarkManager.HitmarkType.XP, 0.5f, 50);
            var mark = hitMarks.GetComponentInChildren<UIHitmark>();
            Assert.Equal("+50 xp", mark.m_Text.text);
            Assert.True(Engine.RunUntil(() => mark == null));

            // Game-log lines show, a duplicate is dropped, and they go after their time.
            var log = InGame.Screen<UIGameLog>();
            UIGameLog.AddMessage("Found a key", true);
            UIGameLog.AddMessage("Found a key", true);
            Assert.Single(log.m_TextLines, t => t.gameObject.activeSelf && t.text == "Found a key");
            Assert.True(Engine.RunUntil(() => log.m_TextLines.All(t => !t.gameObject.activeSelf)));

            // A fade calls back once black, then once clear.
            var fader = Object.FindObjectOfType<UIFader>();
            var faded = new List<string>();
            UIFader.FadeToBlack(UIFader.FadeType.Basic, () => faded.Add("black"));
            Assert.True(fader.m_FadeCanvas.activeSelf);
            Assert.True(Engine.RunUntil(() => faded.Count == 1));
            UIFader.FadeFromBlack(UIFader.FadeType.Basic, () => faded.Add("clear"));
            Assert.True(Engine.RunUntil(() => faded.Count == 2 && !fader.m_FadeCanvas.activeSelf));
            Assert.Equal(new[] { "black", "clear" }, faded);

            // The loading screen shows, and hides after its delay.
            var loading = GameCoreClient.LoadingScreen();
            loading.Show(true);
            Assert.True(loading.m_canvas.activeSelf);
            loading.HideLoadingScreenDelayed();
            Assert.True(loading.m_canvas.activeSelf);
            Assert.True(Engine.RunUntil(() => !loading.m_canvas.activeSelf));

            // The player's panel: the name, the mugshot and a full health bar. The target window gives
            // each of its panels (the current target, four aggro slots) its own bar.
            var windows = proxy.m_GameHudRoot.GetComponentsInChildren<UITargetWindow>();
            var panel = windows[0].GetComponentsInChildren<UITarget>().Single();
            Assert.Equal("Hero", panel.m_Text.text);
            Assert.Same(RuntimeCharacterIcons.GetSprite(1), windows[0].m_charactericon.sprite);
            Assert.NotNull(windows[0].m_charactericon.sprite);
            Assert.Equal(1f, panel.m_Health.windowX);
            Assert.Equal(6, windows[1].GetComponentsInChildren<UITarget>(true).Distinct().Count());
            Assert.True(windows[1].m_FindTargetButton.activeSelf);
        }
        finally
        {
            InGame.Leave();
        }
    }

    /// <summary>The settings' joystick toggle shows the thumb pad; a finger on it at the lower left,
    /// dragged to the right: the pad sends its direction to the input hub while the touch lasts, and
    /// the player walks that way. The group's other toggle turns the joystick off.</summary>
    [Fact]
    public void TheThumbPadMovesThePlayerThroughTheInputHub()
    {
        ZoneTests.EnterZone();
        var pad = InGame.Screen<UIThumbPad>();
        try
        {
            var settings = SettingsTests.OpenSettings();
            InGame.Tap(settings.OptionsJoystickToggleOn);
            InGame.Press(settings, "CloseButton");
            Assert.True(InputHub.IsJoystickEnabled);
            Assert.True(pad.gameObject.activeInHierarchy);
            var start = PlayerBase.Player.transform.position;

            // The HUD's raycaster finds the pad under the finger, which the world does not take.
            var down = new PointerEventData(EventSystem.current) { pointerId = 0, position = new Vector2(100f, 100f) };
            Input.touches = new[] { new Touch { fingerId = 3, phase = TouchPhase.Stationary, position = down.position } };
            Assert.True(GameCoreClient.InputHub.IsTouchOverUI());
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(down, hits);
            Assert.Same(pad.gameObject, hits[0].gameObject);
            pad.OnPointerDown(down);
            pad.OnDrag(new PointerEventData(EventSystem.current) { pointerId = 0, position = new Vector2(140f, 100f) });
            Assert.True(GameCoreClient.InputHub.GetVirtualJoystickActive(0));
            Assert.Equal(3, GameCoreClient.InputHub.GetVirtualJoystickFingerID(0));
            Assert.True(GameCoreClient.InputHub.GetLeftPad().x > 0f);
            Assert.Equal(0f, GameCoreClient.InputHub.GetLeftPad().y);
            Assert.True(pad.joyimage2.gameObject.activeSelf);
            EngineHost.RunFrames(30);
            var moved = PlayerBase.Player.transform.position - start;
            Assert.True(moved.x > 1f && moved.x > moved.z);

            // The finger lifts: the pad is idle and sends nothing.
            Input.touches = null;
            pad.OnPointerUp(new PointerEventData(EventSystem.current) { pointerId = 0, position = new Vector2(140f, 100f) });
            Assert.False(GameCoreClient.InputHub.GetVirtualJoystickActive(0));
            Assert.Equal(Vector2.zero, GameCoreClient.InputHub.GetLeftPad());
            EngineHost.RunFrames(1);
            Assert.True(pad.joyimage3.gameObject.activeSelf);
            Assert.False(pad.joyimage2.gameObject.activeSelf);

            SettingsTests.OpenSettings();
            InGame.Tap(settings.GetComponentsInChildren<Toggle>().Single(toggle => toggle.name == "OptionsJoystickToggleOff"));
            InGame.Press(settings, "CloseButton");
            Assert.False(InputHub.IsJoystickEnabled);
            Assert.False(pad.gameObject.activeInHierarchy);
        }
        finally
        {
            Input.touches = null;
            InputHub.IsJoystickEnabled = false;
            InGame.Leave();
        }
    }
}
