// The online scene's builder ("ConnectionScene", loaded by MainMenu.OpenMultiplayerSceen): the
// "Manager" object with the multiplayer scripts (Photon and LAN), the seat UI, the panels that carry
// their own scripts, a NetworkDiscovery, a Canvas, and the prefabs Players instantiates (hands,
// dealer, cards). Every other panel, text and button is a blank from the scene data stand-in.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Seats of the online table; rooms take up to 10 players (MenuMultiplayer.CreatePrivateRoom).</summary>
    public const int OnlineSeats = 10;

    static void BuildConnectionScene()
    {
        var canvas = Make<Canvas>("Canvas").transform;
        new GameObject("NetworkDiscovery").AddComponent<NetworkDiscovery>();
        // CardSelectionMP finds this object by the name "Manager".
        var manager = new GameObject("Manager");
        manager.AddComponent<PhotonView>();
        var networkView = manager.AddComponent<NetworkView>();
        var game = manager.AddComponent<MultiplayerManager>();
        var menu = manager.AddComponent<MenuMultiplayer>();
        var players = manager.AddComponent<Players>();
        var ui = manager.AddComponent<PlayerUI>();
        manager.AddComponent<InputManagerMP>();
        var highlight = manager.AddComponent<HighlightCards>();
        manager.AddComponent<InternetConnectivity>();
        manager.AddComponent<photonMultiplayer>();
        manager.AddComponent<LANMultiplayer>();
        manager.AddComponent<ConnectManagerPhoton>();
        manager.AddComponent<PickleFBManagerMP>();
        // References to the scripts beside them, which a blank would replace with a second copy.
        game.menuMultiplayer = menu;
        game.myPhotonView = manager.GetComponent<PhotonView>();
        game.myNetworkView = networkView;
        players.playerUI = ui;
        players.highlightCards = highlight;
        ui.menuMultiplayer = menu;

        // Objects the code calls GetComponent on.
        menu.ButtonStartGame = Panel("ButtonStartGame", manager.transform);
        menu.ButtonStartGame.AddComponent<Button>();
        // The play button (InputManagerMP.PlayHand), turned on for the local player's turn.
        players.PlayButton = Panel("PlayButton", manager.transform);
        players.PlayButton.AddComponent<Button>();
        menu.RedealButton = ImageButton("RedealButton", manager.transform);
        menu.RedealButtonFB = ImageButton("RedealButtonFB", manager.transform);
        menu.RedealButtonLAN = ImageButton("RedealButtonLAN", manager.transform);
        menu.OutburstButton = ImageButton("OutburstButton", manager.transform);
        menu.OutburstButtonFB = ImageButton("OutburstButtonFB", manager.transform);
        menu.OutburstButtonLAN = ImageButton("OutburstButtonLAN", manager.transform);

        // Panels that carry scripts of their own.
        menu.PanelMultiplayer = Panel("PanelMultiplayer", manager.transform);
        menu.PanelMultiplayer.AddComponent<NetworkStatusTest>();
        menu.PanelMultiplayerOptions = Panel("PanelMultiplayerOptions", manager.transform);
        menu.PanelMultiplayerOptions.AddComponent<OnlinePlayersStatus>();
        menu.PanelWaitingForPlayers = Panel("PanelWaitingForPlayers", manager.transform);
        menu.waitingForPlayersText = Make<Text>("waitingForPlayersText", menu.PanelWaitingForPlayers.transform);
        menu.PanelWaitingForPlayers.AddComponent<PlayShuffleSound>().messageText = menu.waitingForPlayersText;
        menu.PanelPleaseWait = Panel("PanelPleaseWait", manager.transform);
        menu.PanelPleaseWait.AddComponent<PleaseWaitResolver>();

        // The lobby list and the table's seats; seat 0 is the local player's.
        menu.playerNamesUI = Enumerable.Range(0, OnlineSeats).Select(i => Make<Text>("PlayerName" + i, manager.transform)).ToArray();
        ui.playerPositions_UI_Profiles = new UI_Profile[OnlineSeats];
        for (int i = 0; i < OnlineSeats; i++)
        {
            var seat = Seat(i, canvas);
            seat.MuteIcon = new GameObject("MuteIcon");
            seat.MuteIcon.transform.SetParent(seat.transform, false);
            seat.MuteIcon.AddComponent<Image>();
            seat.MuteIcon.AddComponent<Button>().onClick.AddListener(seat.TogglePlayerMute);
            // The emoji bubble beside the chat bubble (PlayerUI.OutBurstMessage); a serialized string is "" in Unity, never null.
            seat.playerchatID = string.Empty;
            seat.EmojiPanel = Panel("EmojiPanel", seat.transform);
            seat.Emojimessage = Make<TMPro.TextMeshProUGUI>("EmojiMessage", seat.EmojiPanel.transform);
            foreach (var n in Enumerable.Range(1, Smileys.Length)) Make<Image>("Emogi" + n, seat.EmojiPanel.transform).gameObject.SetActive(false);
            ui.playerPositions_UI_Profiles[i] = seat;
        }
        // The local hand lies at seat 0, on an object of its own: DeckViewMP.DeleteCards destroys
        // every child of the place its cards lie.
        var hand = new GameObject("Hand");
        hand.transform.SetParent(ui.playerPositions_UI_Profiles[0].transform, false);
        hand.tag = "PlayerDeckPos0";

        // The outburst menu (PlayerUI.OpenOutbursts): a button per word and smiley, each with its label.
        ui.PanelOutburst = Panel("PanelOutburst", canvas);
        var outbursts = ui.PanelOutburst.AddComponent<OutBustMessagesManager>();
        outbursts.SMILEYS = Smileys.ToList();
        outbursts.NiceWordsButtons = Enumerable.Range(0, 10).Select(i => LabelledButton("NiceWord" + i, ui.PanelOutburst.transform)).ToList();
        outbursts.NotNiceWordsButtons = Enumerable.Range(0, 10).Select(i => LabelledButton("NotNiceWord" + i, ui.PanelOutburst.transform)).ToList();
        outbursts.SmileysButtons = Enumerable.Range(0, Smileys.Length).Select(i => LabelledButton("Smiley" + i, ui.PanelOutburst.transform)).ToList();
        // The chat connection light (green or red).
        Make<Image>("PhotonConnectionStatus", canvas).gameObject.AddComponent<PhotonConnectionStatus>();

        // Prefabs are kept out of the scene before their scripts are added, so none of them wakes.
        var card = CardPrefab<CardSelectionMP>("CardMP");
        players.playerPrefab = OnlineHandPrefab("PlayerMP", card, false);
        players.dealerPrefab = OnlineHandPrefab("DealerMP", card, true);

    }

    static readonly string[] Smileys = { ":)", ":D", ";)", ":(", ":O", ":P" };

    static Button LabelledButton(string name, Transform parent)
    {
        var button = Make<Button>(name, parent);
        Make<Text>("Text", button.transform);
        return button;
    }

    static GameObject OnlineHandPrefab(string name, GameObject card, bool dealer)
    {
        var hand = Engine.MakePrefab(new GameObject(name));
        hand.AddComponent<DeckViewMP>().cardPrefab = card;
        hand.AddComponent<Deck>().isDealerDeck = dealer;
        return hand;
    }
}
