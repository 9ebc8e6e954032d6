/*
 * Exercises the menu screens through the engine harness: each test loads scenes, advances
 * simulated time with Frames, calls menu handlers with Do("call Class.Method args"), and checks
 * found objects, the Screen text dump, Logs, PlayerPrefs and CentralVariables. StartAtMainMenu
 * sets a logged-in player named Ann in CentralVariables before loading the opening and main menu
 * scenes, so the tests that use it skip the login step. The guest test relies on the login being
 * remembered across Engine.Reset.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : EngineTest
{
    [Fact]
    public void GuestLoginShowsPanelThenReachesMainMenuAndIsRememberedOnTheNextStart()
    {
        Load(Scenes.Opening);
        // The login panel must be absent at 0.5 s and present by 1.2 s into the opening scene,
        // which pins its appearance to that window.
        Frames(0.5f);
        Assert.Null(Find("LoginPanel"));
        Frames(0.7f);
        Assert.NotNull(Find("LoginPanel"));

        Do("call SplashScreen.LoginAsGuest");
        Frames(0.1f);
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.True(CentralVariables.PLAYER_LOGGED_IN);
        // A guest name is "Guest_" followed by exactly five digits, for example Guest_04821.
        Assert.Matches(@"^Guest_\d{5}$", CentralVariables.PLAYER_DATA.Player_name);
        var screen = Screen;
        // A new guest starts with zero wins and zero losses.
        Assert.Contains("PlayerName: text '" + CentralVariables.PLAYER_DATA.Player_name + "'", screen);
        Assert.Contains("PlayerWinCount: text '0'", screen);
        Assert.Contains("PlayerLostCount: text '0'", screen);

        // After a reset, the remembered login means no panel appears and the opening scene hands
        // over to MainMenu between 2.8 s and 3.2 s.
        Engine.Reset();
        Load(Scenes.Opening);
        Frames(2.8f);
        Assert.Equal(Scenes.Opening, Engine.SceneName);
        Assert.Null(Find("LoginPanel"));
        Frames(0.4f);
        Assert.Equal("MainMenu", Engine.SceneName);
    }

    void StartAtMainMenu()
    {
        CentralVariables.PLAYER_DATA = new PlayerStats { Player_name = "Ann" };
        CentralVariables.PLAYER_LOGGED_IN = true;
        Load(Scenes.Opening);
        Load("MainMenu");
        Frames(0.2f);
    }

    [Fact]
    public void SoundAndRedealTogglesFlipTheirPrefsAndSprites()
    {
        StartAtMainMenu();
        var music = Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        var soundImage = Find("SoundButton").GetComponent<Image>();
        // Sound starts on: the SoundManager's AudioSource is playing and the button shows the on
        // sprite.
        Assert.Equal("SoundOnSprite", soundImage.sprite.name);

        Do("call MainMenu.SoundOnOff");
        // Each SoundOnOff toggles the isSoundOn pref between 0 and 1, stops or starts the music,
        // and swaps the button sprite.
        Assert.Equal(0, PlayerPrefs.GetInt("isSoundOn"));
        Assert.False(music.isPlaying);
        Assert.Equal("SoundOFFSprite", soundImage.sprite.name);
        Do("call MainMenu.SoundOnOff");
        Assert.Equal(1, PlayerPrefs.GetInt("isSoundOn"));
        Assert.True(music.isPlaying);

        Do("call MainMenu.OpenSinglePlayerScreen");
        Do("call MainMenu.ToggleRedealOnOff");
        Assert.False(CentralVariables.ALLOW_REDEAL);
        Assert.Equal("RedealNotAllowSprite", Find("RedealButton").GetComponent<Image>().sprite.name);
        Do("call MainMenu.ToggleRedealOnOff");
        Assert.True(CentralVariables.ALLOW_REDEAL);
    }

    [Fact]
    public void PanelsOpenAndCloseInStackOrder()
    {
        StartAtMainMenu();
        Assert.NotNull(Find("MainMenuPanel"));
        Do("call MainMenu.OpenStatsPanel");
        Assert.NotNull(Find("StatsPanel"));
        // The EditName toggle is expected to be off when the stats panel opens.
        Assert.False(Object.FindObjectOfType<MainMenu>().EditName.isOn);
        Do("call MainMenu.OpenTutorialPanel");
        Assert.NotNull(Find("TutorialPanel"));
        // Back closes the most recently opened panel first, so panels unwind in reverse order of
        // opening.
        Do("call MainMenu.Back");
        Assert.Null(Find("TutorialPanel"));
        Assert.NotNull(Find("StatsPanel"));
        Do("call MainMenu.Back");
        Assert.Null(Find("StatsPanel"));
        Assert.NotNull(Find("MainMenuPanel"));
    }

    [Fact]
    public void PlayerCountIsCheckedBeforeTheGameSceneLoads()
    {
        StartAtMainMenu();
        Do("call MainMenu.OpenSinglePlayerScreen");
        // Twelve presses in each direction go past both ends, so the count is expected to stop at
        // 10 and at 2.
        for (int i = 0; i < 12; i++) Do("call MainMenu.IncreaseNumberOfPlayers");
        Assert.Contains("MaxPlayers: text '10'", Screen);
        for (int i = 0; i < 12; i++) Do("call MainMenu.DecreaseNumberOfPlayers");
        Assert.Contains("MaxPlayers: text '2'", Screen);

        // Non-numeric input gives the "enter" message, which is cleared within 2 s; 11 is outside
        // the 2 to 10 range and gives the "Incorrect" message.
        Do("call MainMenu.GetNumberOfPlayers abc");
        Do("call MainMenu.StartSinglePlayerGame");
        Assert.Contains("ExceptionMessage: text 'Please enter Number of Players.'", Screen);
        Frames(2f);
        Assert.Contains("ExceptionMessage: text ''", Screen);
        Do("call MainMenu.GetNumberOfPlayers 11");
        Do("call MainMenu.StartSinglePlayerGame");
        Assert.Contains("ExceptionMessage: text 'You have entered Incorrect Number of Players.'", Screen);

        Do("call MainMenu.GetNumberOfPlayers 3");
        Do("call MainMenu.StartSinglePlayerGame");
        Assert.Equal(3, CentralVariables.NUMBER_OF_PLAYERS_SINGLEPLAYER);
        Assert.Equal("GameScene", Engine.SceneName);
    }

    [Fact]
    public void ProfileNameIsKeptAndSharingOpensEscapedUrls()
    {
        StartAtMainMenu();
        // The new profile name must survive a reload of MainMenu.
        Do("call MainMenu.OnProfileNameChanged Bea Lu");
        Load("MainMenu");
        Frames(0.2f);
        Assert.Contains("PlayerName: text 'Bea Lu'", Screen);

        var menu = Object.FindObjectOfType<MainMenu>();
        menu.ShareTitle = "Cards & chips";
        menu.AndroidShareLink = "http://cards.example/?a=1";
        Do("call MainMenu.TwitterShare");
        // Either + or %20 is accepted for a space, since both are valid encodings; the & becomes
        // %26 and the share link is fully percent-encoded.
        Assert.Contains(Logs, l => Regex.IsMatch(l, @"^OpenURL: http://twitter\.com/intent/tweet\?text=Cards(\+|%20)%26(\+|%20)chips&url=http%3A%2F%2Fcards\.example%2F%3Fa%3D1$"));

        Load(Scenes.Opening);
        Do("call SplashScreen.Link");
        Assert.Contains("OpenURL: http://www.cardgame.example", Logs);
    }
}
