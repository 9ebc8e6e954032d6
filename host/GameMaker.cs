// The builder of "GameMaker", the card table that GameMaker drives: two hands, Player and Dealer
// (a DeckView with its Deck each, the Dealer's deck a full one), the UI_PLAYER that DeckView's Awake
// finds and the InputManager that the player's cards look up. Its buttons are typed `call`s.
using UnityEngine;

public static partial class Scenes
{
    static void BuildGameMaker()
    {
        var canvas = Make<Canvas>("Canvas").transform;
        Make<UI_Player>("UI_PLAYER", canvas);
        // The table plays no game: the input manager's controller lies on an inactive object, so it never starts.
        Make<PlayerInputManager>("InputManager", canvas).SP_gameController = Panel("SinglePlayerManager", canvas).AddComponent<SinglePlayerGameController>();
        var card = CardPrefab<CardSelection>("Card");
        var maker = Make<GameMaker>("GameMaker");
        maker.Player = TableHand("Player", card, false, canvas);
        maker.Player.GetComponent<DeckView>().isPlayer = true;
        maker.Dealer = TableHand("Dealer", card, true, canvas);
    }

    /// <summary>A hand on the table whose cards lie at its own place.</summary>
    static GameObject TableHand(string name, GameObject card, bool dealer, Transform parent)
    {
        var hand = new GameObject(name);
        hand.transform.SetParent(parent, false);
        Hand(hand, card, dealer).GetComponent<DeckView>().initPos = hand.transform;
        return hand;
    }
}
