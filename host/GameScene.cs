// The single-player game scene's builder: the controller, the player's UI and input, ten seats with
// their profiles, and the prefabs the controller instantiates (hands, dealer, cards, chips).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public const int Seats = 10;

    static void BuildGameScene()
    {
        var canvas = Make<Canvas>("Canvas").transform;
        var ui = Make<UI_Player>("UI_PLAYER", canvas);
        // The win panel holds its texts, so `show` does not list "playerNameWinPanel" as a panel.
        ui.WinPanel = Panel("WinPanel", ui.transform);
        ui.playerNameWinPanel = Make<Text>("playerNameWinPanel", ui.WinPanel.transform);
        ui.TotalHandsPlayedWin = Make<Text>("TotalHandsPlayedWin", ui.WinPanel.transform);
        ui.GameWonWin = Make<Text>("GameWonWin", ui.WinPanel.transform);
        ui.GameLostWin = Make<Text>("GameLostWin", ui.WinPanel.transform);
        var game = Make<SinglePlayerGameController>("SinglePlayerManager");
        game.gameObject.AddComponent<Checker>();
        game.uiPlayer = ui;
        game.gameData = Make<GameDataTemp>("GameDataTemp");
        game.dealCardInput = Make<DealCardInput>("DealCardInput");
        game.dealCardInput.uiPlayer = ui;
        Make<PlayerInputManager>("InputManager", canvas).SP_gameController = game;
        Make<GamePlayMenu>("GamePlayMenu");

        var aiProfile = Panel("AIProfilePanel", canvas);
        var aiName = Make<Text>("Name", aiProfile.transform);
        var aiImage = Make<Image>("ProfileImage", aiProfile.transform);
        game.playerDeckPositions = new Transform[Seats];
        // A seat shows its name, chips and picture in its profile panel and its message in its
        // message panel, so only seats in play show them; an AI seat's panel opens its profile.
        for (int i = 0; i < Seats; i++)
        {
            var seat = Seat(i, canvas);
            seat.profileImage = Make<Image>("ProfileImage", seat.profilePanel.transform);
            if (i > 0)
            {
                var show = seat.profilePanel.AddComponent<ShowAIProfile>();
                show.ProfileObject = aiProfile;
                show.NameText = aiName;
                show.ProfileImage = aiImage;
                show.MyNameText = seat.textName;
                show.MyProfileImage = seat.profileImage;
                seat.profilePanel.AddComponent<Button>().onClick.AddListener(show.ShowProfile);
            }
            game.playerDeckPositions[i] = seat.transform;
        }
        game.playerDeckPositions[0].tag = "PlayerDeckPos0";

        // Prefabs are kept out of the scene before their scripts are added, so none of them wakes.
        var card = CardPrefab<CardSelection>("Card");
        game.playerPrefab = HandPrefab("Player", card, false);
        game.dealerPrefab = HandPrefab("Dealer", card, true);
        game.chipPrefabGreen = Engine.MakePrefab(new GameObject("GreenChip"));
        game.chipPrefabYellow = Engine.MakePrefab(new GameObject("YellowChip"));
    }

    /// <summary>A seat: its profile panel with name and chips, and its message bubble.</summary>
    static UI_Profile Seat(int i, Transform canvas)
    {
        var seat = Make<UI_Profile>("Seat" + i, canvas);
        seat.profilePanel = Panel("ProfilePanel", seat.transform);
        seat.textName = Make<Text>("Name", seat.profilePanel.transform);
        seat.textChips = Make<Text>("Chips", seat.profilePanel.transform);
        seat.messagePanel = Panel("MessagePanel", seat.transform);
        seat.message = Make<TMPro.TextMeshProUGUI>("Message", seat.messagePanel.transform);
        return seat;
    }

    /// <summary>A card, drawn face down until the code shows its face: its sprites, the touch script of
    /// its mode and the flip (a SpriteRenderer, as CardFlipper draws on one).</summary>
    public static GameObject CardPrefab<TSelection>(string name) where TSelection : Component
    {
        var card = Engine.MakePrefab(new GameObject(name));
        var back = new Sprite { name = "CardBack" };
        card.AddComponent<Image>().sprite = back;
        card.AddComponent<Button>();
        card.AddComponent<SpriteRenderer>();
        var model = card.AddComponent<CardModel>();
        model.cardFaces = Enumerable.Range(0, 54).Select(i => new Sprite { name = "Face" + i }).ToArray();
        model.cardBack = back;
        card.AddComponent<TSelection>();
        card.AddComponent<CardFlipper>().curve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        return card;
    }

    static GameObject HandPrefab(string name, GameObject card, bool dealer) => Hand(Engine.MakePrefab(new GameObject(name)), card, dealer);

    static GameObject Hand(GameObject hand, GameObject card, bool dealer)
    {
        hand.AddComponent<DeckView>().cardPrefab = card;
        hand.AddComponent<Deck>().isDealerDeck = dealer;
        return hand;
    }
}
