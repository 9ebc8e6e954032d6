// The start's scene builders: each makes the objects and components that a scene of the game holds
// and that the code looks up. Still-null inspector fields are filled by the scene data stand-in
// (UnityEngine.SceneData) after the builder runs; what is set here is what the code needs beyond blanks.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string Opening = "SplashScreen";

    public static void Register()
    {
        Engine.SceneBuilders[Opening] = BuildOpening;
        Engine.SceneBuilders["MainMenu"] = BuildMainMenu;
        Engine.SceneBuilders["GameScene"] = BuildGameScene;
        Engine.SceneBuilders["ConnectionScene"] = BuildConnectionScene;
        Engine.SceneBuilders["AcceptingGame"] = BuildAcceptingGame;
        Engine.SceneBuilders["GameMaker"] = BuildGameMaker;
    }

    /// <summary>A new active object carrying the component, under the parent if one is given.</summary>
    public static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>A new inactive object, as a panel the code turns on.</summary>
    public static GameObject Panel(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A button with the Image that the code reads its sprite from.</summary>
    public static Button ImageButton(string name, Transform parent)
    {
        var button = Make<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        return button;
    }

    static void BuildOpening()
    {
        Make<GlobalExceptionCatcher>("GlobalExceptionCatcher");
        var sound = new GameObject("SoundManager");
        sound.AddComponent<AudioSource>();
        sound.AddComponent<SoundManager>();
        var invites = Make<InGameInvitesManaget>("InGameInvitesManaget");
        invites.gameObject.AddComponent<LanChatServer>();
        invites.gameObject.AddComponent<LanChatClient>();
        var popup = new GameObject("InvitePopup");
        var invitePopup = popup.AddComponent<InvitePopup>();
        invitePopup.invitationText = Make<Text>("invitationText", popup.transform);
        invites.InvitePopup = Engine.MakePrefab(popup);
        var canvas = Make<Canvas>("Canvas").transform;
        Make<SplashScreen>("SplashScreen", canvas);
        Make<DebugConsole>("DebugConsole", canvas);
    }

    static void BuildMainMenu()
    {
        var canvas = Make<Canvas>("Canvas").transform;
        var menu = Make<MainMenu>("MainMenu", canvas);
        menu.AndroidShareLink = "http://www.cardgame.example";
        menu.ShareTitle = "Card game";
        menu.MainMenuPanel = Panel("MainMenuPanel", canvas);
        menu.SinglePlayerPanel = Panel("SinglePlayerPanel", canvas);
        menu.MultiplayerPanel = Panel("MultiplayerPanel", canvas);
        menu.TutorialPanel = Panel("TutorialPanel", canvas);
        menu.StatsPanel = Panel("StatsPanel", canvas);
        foreach (var panel in new[] { menu.MainMenuPanel, menu.SinglePlayerPanel, menu.MultiplayerPanel, menu.TutorialPanel, menu.StatsPanel })
            panel.AddComponent<PanelAnimation>();
        menu.SoundButton = ImageButton("SoundButton", menu.MainMenuPanel.transform);
        menu.RedealButton = ImageButton("RedealButton", menu.SinglePlayerPanel.transform);
        menu.Stats_PlayerName = Make<Text>("Stats_PlayerName", menu.StatsPanel.transform);
        menu.EditName = Make<Toggle>("EditName", menu.StatsPanel.transform);
        var nameField = new GameObject("NameInputField");
        nameField.transform.SetParent(menu.StatsPanel.transform, false);
        nameField.AddComponent<InputField>();
        nameField.AddComponent<SetProfileName>().profilenameText = menu.Stats_PlayerName;
    }
}
