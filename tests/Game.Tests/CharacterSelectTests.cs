/*
 * Drives the character screen end to end against the in-process server. Each test boots, loads
 * Startup.Characters with the overviews the server should return, goes back to the title and
 * presses start. It then presses the screen's buttons and waits with Engine.RunUntil until the
 * slots, popup dialog or server-side list show the change. ShowList is PressStart plus a wait for
 * the list, and Create chains New, race choice, rename and Create. Tests that replace the server's
 * login answer or its SelectCharacter handler restore the normal answer before they end.
 */
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CharacterSelectTests
{
    /// <summary>
    /// The level is derived from the type: type 2 gives level 6, which is the "Level 6" the first
    /// test expects for Fin.
    /// </summary>
    public static CharacterOverview Overview(int type, string name, FigureId figure, long lastSelectTime)
    {
        return new CharacterOverview { characterDatabaseID = type, characterName = new DisplayName(name, 1), figureId = figure,
            hasOwner = true, isClientOwner = true, level = type + 4, lastSelectTime = lastSelectTime };
    }

    /// <summary>Back at the title with the server holding these characters, the player presses start
    /// and the character list comes up.</summary>
    public static UICharacterSelect ShowList(params CharacterOverview[] characters)
    {
        var select = PressStart(characters);
        // PressStart returns before the login completes, so the list canvas only counts as shown
        // once it becomes active.
        Assert.True(Engine.RunUntil(() => select.m_DialogCanvas.activeSelf));
        return select;
    }

    /// <summary>
    /// Returns the screen without waiting for the login, so a caller can check a failed login
    /// before the list would appear.
    /// </summary>
    static UICharacterSelect PressStart(CharacterOverview[] characters)
    {
        Engine.Boot();
        Startup.Characters.Clear();
        Startup.Characters.AddRange(characters);
        // The load count is read before QuitToTitle so that the wait below is met only by a fresh
        // title load, not by a title that is already up.
        int loads = Engine.FrontEndLoads;
        GameCoreClient.QuitToTitle();
        Assert.True(Engine.RunUntil(() => Engine.FrontEndLoads > loads && Object.FindObjectOfType<UICharacterSelect>() != null));
        Engine.Press(Object.FindObjectOfType<UIFrontend>().m_PressStartText.GetComponent<Button>());
        return Object.FindObjectOfType<UICharacterSelect>();
    }

    static UICharacterSlot Slot(UICharacterSelect select, int index)
    {
        // Slots are the children of the first content root in list order; slots beyond the
        // character count stay in the hierarchy but inactive.
        return select.m_contentroot1.transform.GetChild(index).GetComponent<UICharacterSlot>();
    }

    [Fact]
    public void StartLogsInAndListsTheCharactersWithTheNewestSelected()
    {
        var figure = FigureId.FromFusableId(new FusableId(1, 2, 3, 4));
        // Fin's lastSelectTime of 200 beats Rex's 100, so Fin is selected even though Rex fills
        // slot 0.
        var fin = Overview(2, "Fin", figure, 200);
        fin.figureBonusStat = new StatsArrayEntry(StatsComponent.Stat.Health) { m_Value = 5 };
        var select = ShowList(Overview(1, "Rex", FigureId.INVALID, 100), fin);
        EngineHost.RunFrames(1);

        Assert.False(Object.FindObjectOfType<UIFrontend>().m_LoginDialog.activeSelf);
        Assert.Equal("Rex", Slot(select, 0).m_NameText.text);
        Assert.Equal("Fin", Slot(select, 1).m_NameText.text);
        Assert.False(Slot(select, 2).gameObject.activeSelf);
        // A character with FigureId.INVALID shows a grey status circle, and Fin's linked figure
        // shows red.
        Assert.Equal(Color.grey, Slot(select, 0).m_ToyStatus.m_backgroundcircle.color);
        Assert.Equal(Color.red, Slot(select, 1).m_ToyStatus.m_backgroundcircle.color);
        Assert.True(Slot(select, 1).m_ToggleObject.isOn);
        Assert.Equal("Fin", select.m_CharacterNameText.text);
        Assert.Equal("Level 6", select.m_LevelText.text);
        Assert.Equal(GameCoreClient.TextDatabase.Text(1404), select.m_Panel1RaceText.text);
        // The bonus line is the stat's name text followed by "+" and the entry's m_Value of 5.
        Assert.Equal(GameCoreClient.TextDatabase.Text(4201) + "+5", select.m_FigureBonusText.text);
        Assert.True(select.m_PlayButton.interactable);
    }

    [Fact]
    public void AFailedLoginShowsTheServerTextAndTryAgainLogsInAgain()
    {
        Engine.Boot();
        // Every login is refused until the answer is set back after the error text shows, so the
        // character list stays closed.
        Engine.Server.OnLogin = request => LoginResultCode.FAILED_INVALID_CLIENT_VERSION;
        var select = PressStart(new[] { Overview(1, "Rex", FigureId.INVALID, 100) });
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        Assert.True(Engine.RunUntil(() => dialog.m_DialogText.text == GameCoreClient.TextDatabase.Text("LoginResultCode.FAILED_INVALID_CLIENT_VERSION")));
        Engine.Server.OnLogin = request => LoginResultCode.SUCCEEDED;

        Assert.False(select.m_DialogCanvas.activeSelf);
        // This dialog button starts a new login, which now succeeds and brings up Rex.
        Engine.Press(dialog.m_DialogCanvas, "Custom2/Custom1");
        Assert.True(Engine.RunUntil(() => select.m_DialogCanvas.activeSelf));
        Assert.Equal("Rex", Slot(select, 0).m_NameText.text);
    }

    [Fact]
    public void ThePlayerCreatesRenamesOrphansAndPlaysACharacter()
    {
        // With no characters on the server, the list opens empty and shows the create-character
        // upsell.
        var select = ShowList();
        Assert.True(select.m_CreateCharacterUpsellRoot.activeSelf);

        // With no character, back leaves for the title, logged out; start logs in again.
        Engine.Press(select.m_BackButton2);
        Assert.False(select.m_DialogCanvas.activeSelf);
        Assert.False(SystemClient.Instance.IsLoggedIn);
        Engine.Press(Object.FindObjectOfType<UIFrontend>().m_PressStartText.GetComponent<Button>());
        Assert.True(Engine.RunUntil(() => select.m_DialogCanvas.activeSelf));

        // Create: the second race, under the name that the rename dialog gives it.
        select.m_contentroot2.transform.GetChild(1).GetComponent<Toggle>().isOn = true;
        // Toggling the second race child shows that race's name text in the creation panel.
        Assert.Equal(GameCoreClient.TextDatabase.Text(5002), select.m_RaceSelectCharacterName.text);
        Engine.Press(select.m_DialogCanvas, "Rename");
        select.m_RenameDialogText.text = "Fin";
        Engine.Press(select.m_RenameDialog, "Ok");
        Engine.Press(select.m_CreateCharacterButton);
        Assert.True(Engine.RunUntil(() => Slot(select, 0).m_NameText.text == "Fin"));
        // The server now holds only the new character, with database id 2 from the second race.
        Assert.Equal(2, Startup.Characters.Single().characterDatabaseID);

        // Rename in the list, then a second character to orphan.
        Engine.Press(select.m_DialogCanvas, "Rename");
        select.m_RenameDialogText.text = "Finn";
        Engine.Press(select.m_RenameDialog, "Ok");
        Assert.True(Engine.RunUntil(() => Slot(select, 0).m_NameText.text == "Finn"));
        Engine.Press(select.m_NewCharacterButton);
        select.m_contentroot2.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
        Engine.Press(select.m_CreateCharacterButton);
        // The second character uses the first race, whose name text 5001 becomes the selected name
        // once it is listed.
        Assert.True(Engine.RunUntil(() => Startup.Characters.Count == 2 && select.m_CharacterNameText.text == GameCoreClient.TextDatabase.Text(5001)));
        Engine.Press(select.m_DialogCanvas, "Orphan");
        // Orphaning the selected new character deactivates slot 1, and the selection falls back to
        // Finn.
        Assert.True(Engine.RunUntil(() => !Slot(select, 1).gameObject.activeSelf));
        Assert.Equal("Finn", select.m_CharacterNameText.text);

        // Play: the character entity comes under the player, with the server's values.
        Engine.Press(select.m_PlayButton);
        Assert.True(Engine.RunUntil(() => GameCoreClient.UserClient.selectedCharacter != null));
        var character = GameCoreClient.CharacterClient;
        // After Play, the character entity is parented to the player's network entity.
        Assert.Same(NetworkClient.ActiveClient.PlayerNetworkEntity.transform, character.transform.parent);
        Assert.Equal("Finn", character.BaseCharacterName);
        Assert.Equal(2, character.m_CharacterDatabaseID.Value);
        // Made without a figure, the character is not figure linked.
        Assert.False(character.IsFigureLinked);
        Assert.Same(character, GameCoreClient.UserClient.selectedCharacter);
    }

    /// <summary>The user presses New, picks the first race, names it in the rename dialog and presses Create.</summary>
    static void Create(UICharacterSelect select, string name)
    {
        // Always picks the first race (child 0) and sets the name through the rename dialog before
        // creating.
        Engine.Press(select.m_NewCharacterButton);
        select.m_contentroot2.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
        Engine.Press(select.m_DialogCanvas, "Rename");
        select.m_RenameDialogText.text = name;
        Engine.Press(select.m_RenameDialog, "Ok");
        Engine.Press(select.m_CreateCharacterButton);
    }

    [Fact]
    public void AFailedCreateShowsTheErrorAndAFailedSelectEnablesPlayAgain()
    {
        var select = ShowList(Overview(1, "Rex", FigureId.INVALID, 100));
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var text = GameCoreClient.TextDatabase;

        // The server refuses a name of two letters, which the protocol's validation finds too short.
        Create(select, "Ab");
        // The create error shows its own heading, which is how this refusal is told apart from a
        // rename refusal.
        Assert.True(Engine.RunUntil(() => dialog.m_HeadingText.text == text.Text("CharacterCreate.CreateErrorTitle")));
        Assert.Equal(text.Text("CharacterCreate.FailedDefault"), dialog.m_DialogText.text);
        Engine.Press(dialog.m_DialogCanvas, "Custom1/Custom1");
        // The refused create leaves the server with only Rex.
        Assert.Single(Startup.Characters);
        Engine.Press(select.m_BackButton);

        // A SelectCharacter handler that returns null makes the selection fail; ServeCharacters
        // puts the served handler back at the end.
        Engine.Server.OnRPC("SelectCharacter", (connection, reader) => null, typeof(CharacterClient));
        Engine.Press(select.m_PlayButton);
        // Play is disabled while the selection is pending and enabled again once it has failed.
        Assert.False(select.m_PlayButton.interactable);
        Assert.True(Engine.RunUntil(() => select.m_PlayButton.interactable));
        Assert.True(dialog.m_DialogCanvas.activeSelf);
        Assert.Equal(text.Text("CharacterSelect.ErrorTitle"), dialog.m_HeadingText.text);
        Assert.Null(GameCoreClient.CharacterClient);
        Engine.Press(dialog.m_DialogCanvas, "Custom1/Custom1");
        Startup.ServeCharacters(Engine.Server);
    }

    [Fact]
    public void AnEmptyRenameIsRefusedAndACharacterMadeAfterAnOrphanTakesAnUnusedSequenceId()
    {
        // Rex (1), the newest, and Rex (2).
        var second = Overview(1, "Rex", FigureId.INVALID, 100);
        // Same name as the other Rex but with sequence id 2; its older lastSelectTime leaves Rex
        // (1) selected, so Rename and Orphan act on Rex (1).
        second.characterName = new DisplayName("Rex", 2);
        var select = ShowList(Overview(1, "Rex", FigureId.INVALID, 200), second);
        var dialog = Object.FindObjectOfType<UIPopupDialog>();
        var text = GameCoreClient.TextDatabase;

        // An empty name: the server refuses it, and the rename's refusal dialog says so.
        Engine.Press(select.m_DialogCanvas, "Rename");
        select.m_RenameDialogText.text = "";
        Engine.Press(select.m_RenameDialog, "Ok");
        Assert.True(Engine.RunUntil(() => dialog.m_HeadingText.text == text.Text("CharacterCreate.RenameErrorTitle")));
        Assert.Equal(text.Text("CharacterCreate.FailedDefault"), dialog.m_DialogText.text);
        Engine.Press(dialog.m_DialogCanvas, "Custom1/Custom1");

        // Rex (1) orphaned, a new Rex takes 3, not the id of Rex (2).
        Engine.Press(select.m_DialogCanvas, "Orphan");
        Assert.True(Engine.RunUntil(() => !Slot(select, 1).gameObject.activeSelf));
        Create(select, "Rex");
        Assert.True(Engine.RunUntil(() => Slot(select, 1).gameObject.activeSelf));
        // The remaining Rex keeps 2 and the new one gets 3, not the 1 left free by the orphan.
        Assert.Equal(new[] { 2, 3 }, Startup.Characters.Select(c => c.characterName.SequenceId));
    }
}
