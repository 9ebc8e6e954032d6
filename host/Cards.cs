// The cards on screen, for the start's `card N` and `show`: the local player's hand and the table
// (and on the GameMaker table, the Dealer's hand).
// A hand is a view script's card index -> card object map: DeckView and CardSelection single
// player, DeckViewMP (held by Players) and CardSelectionMP online.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The cards of the newest active hand that is the local player's (local) or the table's.</summary>
    static Dictionary<int, GameObject> Hand(bool local) =>
        Engine.AllObjects.Where(g => g && g.activeInHierarchy).Select(g => g.GetComponent<DeckView>())
            .LastOrDefault(v => v && (local ? v.isPlayer : v.isGameDeck))?.currentDeck ?? OnlineHand(local);

    /// <summary>Online, Players holds the hand and the table; the table's view object may already be
    /// destroyed (Players.GetCardsForDeck destroys "PlayerMP" by name) while its cards stay on screen.</summary>
    static Dictionary<int, GameObject> OnlineHand(bool local)
    {
        var players = Object.FindObjectOfType<Players>();
        var view = players == null ? null : local ? players.myDeck : players.GameDeck;
        return view is object && (local ? view.isPlayer : view.isGameDeck) ? view.currentDeck : null;
    }

    public static Dictionary<int, GameObject> LocalHand() => Hand(true);

    public static int CardIndex(GameObject card) => card.GetComponent<CardModel>().cardIndex;

    static bool Selected(GameObject card) => card.GetComponent<CardSelection>() is CardSelection s ? s.isSelected
        : card.GetComponent<CardSelectionMP>() is CardSelectionMP m && m.isSelected;

    static bool FaceDown(GameObject card) => card.GetComponent<Image>().sprite == card.GetComponent<CardModel>().cardBack;

    /// <summary>Each card as its index with its value, and whether it is selected or greyed out.</summary>
    public static void ShowCards(StringBuilder sb)
    {
        var maker = Object.FindObjectOfType<GameMaker>();
        foreach (var (title, cards) in new[] { ("hand", LocalHand()), ("table", Hand(false)), ("dealer", maker ? maker.Dealer.GetComponent<DeckView>().currentDeck : null) })
        {
            if (cards == null) continue;
            var list = cards.Values.Where(c => c).Select(c => CardIndex(c) + " (" + CardsValue.GetValueOfCard(CardIndex(c))
                + (Selected(c) ? ", selected" : "") + (c.GetComponent<Button>().interactable ? "" : ", greyed") + (FaceDown(c) ? ", face down" : "") + ")");
            sb.AppendLine(title + ": " + string.Join(", ", list));
        }
    }
}
