using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the single-player game rests on: card values, the deck, who loses a hand, what
/// the player may play against a pair.</summary>
public class RulesTests : GameTest
{
    public RulesTests() => CardsValue.MakeCardsValue();

    [Fact]
    public void TrumpsRankAboveJokersAboveEightsAndEveryCardHasItsSuit()
    {
        int[] values = { 1, 42, 52, 53, 6, 19, 12, 14, 16, 0 };
        Assert.Equal(new[] { 18, 17, 16, 16, 15, 15, 14, 3, 5, 2 }, values.Select(CardsValue.GetValueOfCard));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { 12, 13, 38, 39, 53 }.Select(CardsValue.GetFamilyOfCard));
    }

    [Fact]
    public void DealerDeckHoldsEachCardOnceDealsFromTheTopAndSortsHighestFirst()
    {
        var deck = new GameObject("Deck").AddComponent<Deck>();
        deck.isDealerDeck = true;
        deck.Initialize();
        Assert.Equal(Enumerable.Range(0, 54), deck.GetAllCards().OrderBy(c => c));
        // A thousand and one deals in a row come in as many orders.
        var orders = new HashSet<string>();
        for (int i = 0; i < 1001; i++) { deck.Initialize(); orders.Add(string.Join(",", deck.GetCards())); }
        Assert.Equal(1001, orders.Count);
        int top = deck.GetCard(0);
        Assert.Equal(top, deck.PopOut());
        Assert.DoesNotContain(top, deck.GetCards());

        deck.EmptyDeck();
        Assert.Equal(-1, deck.PopOut());
        foreach (int card in new[] { 26, 1, 13, 6 }) deck.PushIn(card);
        deck.SortDeck();
        Assert.Equal(new[] { 1, 6, 26, 13 }, deck.GetCards());
        Assert.Equal(13, deck.SmallestCard());
        deck.PopOut(new List<int> { 6, 40 });
        Assert.Equal(new[] { 1, 26, 13 }, deck.GetCards());
    }

    [Fact]
    public void HandLoserIsTheSeatWhoseLowestCardIsHighestTiesGoToTheLaterSeatAndALastHandListsFullTies()
    {
        var checker = new GameObject("Checker").AddComponent<Checker>();
        var seats = new[] { new[] { 10, 14 }, new[] { 23, 15 }, new[] { 36, 28 } }.Select(cards =>
        {
            var go = new GameObject("Seat");
            go.SetActive(false);
            var view = go.AddComponent<DeckView>();
            view.lastCardsPlayed.AddRange(cards);
            return view;
        }).ToList();
        // Seat 0 played 12 and 3, seats 1 and 2 each played 12 and 4; seat 0 leads.
        var turns = new List<int> { 0, 1, 2 };
        Assert.Equal(2, checker.GetHandLoser(seats, turns));
        Assert.Equal(12, checker.GetLosersCardValue());
        Assert.Equal(new List<int> { 1, 2 }, checker.GetHandLoser(seats, turns, true));
        seats[2].lastCardsPlayed[1] = 38;
        Assert.Equal(new List<int> { 2 }, checker.GetHandLoser(seats, turns, true));
        Assert.Equal(14, checker.GetLosersCardValue());
        // Only the seats in the turn list count: seat 2 sits this hand out.
        Assert.Equal(new List<int> { 1 }, checker.GetHandLoser(seats, new List<int> { 0, 1 }, true));
        Assert.Equal(1, checker.GetHandLoser(seats, new List<int> { 0, 1 }));
    }

    [Fact]
    public void AnAIAnswersTwoCardsWithTwoAsHighByValueAndWithItsOnlyCardWhenItHoldsOne()
    {
        StartGame(4);
        Deal(new[] { 5, 7, 8 }, new[] { 0 }, new[] { 3, 25, 13 }, new[] { 26 });
        Until(() => Cards(Seats()[1]).Count == 0);
        // The table as the player's answer to a pair leaves it: a king (index 12), then a 4 (index 15).
        CentralVariables.CARDS_PLAYED = new List<int> { 12, 15 };
        CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = true;
        UntilPlayersTurn();
        Assert.Equal(new[] { 13 }, Cards(Seats()[2]));
        Assert.Empty(Cards(Seats()[3]));
    }

    [Fact]
    public void APairOnTheTableIsAnsweredWithTwoCardsAsHighOrWithThePlayersTwoSmallest()
    {
        StartGame(2);
        Deal(new[] { 0, 2, 10, 11 }, new[] { 9, 22, 13, 15 });
        UntilPlayersTurn();
        // The table as the AI leaves it when it leads its pair of jacks.
        CentralVariables.CARDS_PLAYED = new List<int> { 9, 22 };
        CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = true;
        Do("card 10");
        Do("card 2");
        Do("card 0");
        Assert.DoesNotContain(0, CentralVariables.SELECTED_CARDS);
        Do("call PlayerInputManager.PlayHandInput");
        Assert.Equal("You Cannot Play Cards !", Message);
        Do("card 10");
        Do("card 0");
        Do("call PlayerInputManager.PlayHandInput");
        Assert.Equal(new[] { 10, 11 }, Cards(Seats()[0]).OrderBy(c => c));
    }
}
