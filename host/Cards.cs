// The cards on screen, for the start's `card N` and `show`: the local player's hand and the table.
// A hand is a view script's card index -> card object map; the online DeckViewMP and CardSelectionMP
// go beside DeckView and CardSelection in Hand() and Selected().
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The cards of the first active hand that is the local player's (local) or the table's.</summary>
    static Dictionary<int, GameObject> Hand(bool local) =>
        Engine.AllObjects.Where(g => g && g.activeInHierarchy).Select(g => g.GetComponent<DeckView>())
            .FirstOrDefault(v => v && (local ? v.isPlayer : v.isGameDeck))?.currentDeck;

    public static Dictionary<int, GameObject> LocalHand() => Hand(true);

    public static int CardIndex(GameObject card) => card.GetComponent<CardModel>().cardIndex;

    static bool Selected(GameObject card) => card.GetComponent<CardSelection>() is CardSelection s && s.isSelected;

    /// <summary>Each card as its index with its value, and whether it is selected or greyed out.</summary>
    public static void ShowCards(StringBuilder sb)
    {
        foreach (var (title, cards) in new[] { ("hand", LocalHand()), ("table", Hand(false)) })
        {
            if (cards == null) continue;
            var list = cards.Values.Where(c => c).Select(c => CardIndex(c) + " (" + CardsValue.GetValueOfCard(CardIndex(c))
                + (Selected(c) ? ", selected" : "") + (c.GetComponent<Button>().interactable ? "" : ", greyed") + ")");
            sb.AppendLine(title + ": " + string.Join(", ", list));
        }
    }
}
