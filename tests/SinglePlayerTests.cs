using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The single-player game from the main menu. The deal is random, so tests choose the hands
/// after it through the game's own Deck lists (the dealer's pile takes the rest).</summary>
public abstract class GameTest : EngineTest
{
    protected SinglePlayerGameController Game => UnityEngine.Object.FindObjectOfType<SinglePlayerGameController>();

    /// <summary>Leaving the table resets the game's shared state, as going back to the menu does.</summary>
    public override void Dispose()
    {
        if (Game) Game.ResetAllVariables();
        base.Dispose();
    }

    /// <summary>From the main menu into GameScene with that many players; the player deals first.</summary>
    protected void StartGame(int players)
    {
        CentralVariables.PLAYER_DATA = new PlayerStats { Player_name = "Ann" };
        CentralVariables.PLAYER_LOGGED_IN = true;
        Load(Scenes.Opening);
        Load("MainMenu");
        Frames(0.2f);
        Do("call MainMenu.GetNumberOfPlayers " + players);
        Do("call MainMenu.StartSinglePlayerGame");
        Frames(0.2f);
    }

    /// <summary>The hands of the seats still at the table, the player's first. A seat taken over after a
    /// bust holds the later hand of the two with its name label.</summary>
    protected List<DeckView> Seats() => Game.playerDeckPositions.Select(p => p.GetComponent<UI_Profile>()).Where(p => p.profilePanel.activeSelf)
        .Select(p => Engine.AllObjects.Select(g => g.GetComponent<DeckView>()).Last(v => v && v.text_Name == p.textName)).ToList();

    protected static List<int> Cards(DeckView view) => view.GetComponent<Deck>().GetAllCards();

    /// <summary>Gives each seat its cards and the dealer's pile the rest (or nothing).</summary>
    protected void Hold(bool pile, params int[][] hands)
    {
        var views = Seats().Append(Game.GetDealerDeck()).ToList();
        var all = hands.Append(pile ? Enumerable.Range(0, 54).Except(hands.SelectMany(h => h)).ToArray() : new int[0]).ToArray();
        for (int i = 0; i < views.Count; i++)
        {
            Cards(views[i]).Clear();
            Cards(views[i]).AddRange(all[i]);
            views[i].MakeDeck();
        }
    }

    /// <summary>The player deals hands of that size, then each seat holds the given cards and the pile is empty.</summary>
    protected void Deal(params int[][] hands)
    {
        CentralVariables.HAND_LOSER_CARD_VALUE = hands[0].Length;
        Do("call DealCardInput.DealCards");
        Until(() => Cards(Seats()[0]).Count > 0);
        Hold(false, hands);
    }

    /// <summary>Runs frames until the condition holds, at most a minute of game time.</summary>
    protected static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 600 && !condition(); i++) Engine.Step(0.1f);
        Assert.True(condition());
    }

    protected void UntilPlayersTurn() => Until(() => Game.isPlayersTurn);

    protected static string Message => Find("ExceptionMessage").GetComponent<Text>().text;

    /// <summary>Plays a one-card game: the AI seats lead, the player answers with its only card.</summary>
    protected void PlayOneCardGame(params int[][] hands)
    {
        Deal(hands);
        UntilPlayersTurn();
        Do("card " + hands[0][0]);
        Do("call PlayerInputManager.PlayHandInput");
    }
}

public class SinglePlayerTests : GameTest
{
    [Fact]
    public void ThreePlayersSitDownAndThePlayerDealsSevenCardsEach()
    {
        StartGame(3);
        Assert.NotNull(Find("DealPanel"));
        Do("call DealCardInput.DealCards");
        Frames(0.2f);
        var screen = Screen;
        var names = Seats().Select(s => s.playerName).ToList();
        Assert.Equal("You", names[0]);
        Assert.Subset(CentralVariables.GetAI_PlayerNames().ToHashSet(), names.Skip(1).ToHashSet());
        Assert.All(names, n => Assert.Contains("ProfilePanel/Name: text '" + n + "'", screen));
        Assert.Equal(3, Regex.Matches(screen, @"ProfilePanel/Chips: text '36'").Count);
        Assert.Matches(@"\nhand: \d+ \(\d+\)(, \d+ \(\d+\)){6}\n", screen);
        Assert.All(Seats(), s => Assert.Equal(7, Cards(s).Count));

        // Tapping the second AI seat opens the AI profile with that seat's name.
        var seat = Regex.Match(screen, @"^(\S*)/ProfilePanel/Name: text '" + Regex.Escape(names[2]) + "'$", RegexOptions.Multiline).Groups[1].Value;
        Do("tap " + seat + "/ProfilePanel");
        Assert.Contains("AIProfilePanel/Name: text '" + names[2] + "'", Screen);
    }

    [Fact]
    public void LoserDealsTheNextGameWhereThePlayerChoosesTheExchangeAndSwapsTappedCardsWithThePile()
    {
        StartGame(2);
        PlayOneCardGame(new[] { 0 }, new[] { 10 });
        Until(() => Find("ContinuePanel"));
        Do("call SinglePlayerGameController.ContinueForNextGame");
        // The AI lost with a 12: it deals 12 cards each at once, and the player, sitting before the
        // dealer, chooses how many cards are exchanged. A hand with the 3 of hearts and the 5 of
        // spades may be dealt again when nothing is exchanged.
        Until(() => Find("ExchangePanel"));
        Assert.Null(Find("DealPanel"));
        Assert.Contains("NumberOfExchange: text '12'", Screen);
        Hold(true, new[] { 40, 3, 4, 5, 6, 7, 8, 9, 11, 12, 13, 14 }, new[] { 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26 });
        Do("call SinglePlayerGameController.SetNumberOfCardsToExchange 0");
        Assert.NotNull(Find("RedealPanel"));
        Do("call PlayerInputManager.ReDeal true");
        Assert.Null(Find("RedealPanel"));
        Until(() => Find("ExchangePanel"));

        for (int i = 0; i < 12; i++) Do("call SinglePlayerGameController.DecreaseCardsForExchange");
        Do("call SinglePlayerGameController.IncreaseCardsForExchange");
        Do("call SinglePlayerGameController.IncreaseCardsForExchange");
        Assert.Contains("NumberOfExchange: text '3'", Screen);
        Do("call SinglePlayerGameController.SetExchange");
        Assert.Contains("ExchangeButton: button (off)", Screen);
        var given = Scenes.LocalHand().Keys.Take(3).ToList();
        var pile = Cards(Game.GetDealerDeck());
        var drawn = pile.Take(3).ToList();
        foreach (var card in given) Do("card " + card);
        Assert.Contains("ExchangeButton: button\n", Screen);
        Do("call PlayerInputManager.Exchange");
        Assert.Equal(12, Cards(Seats()[0]).Count);
        Assert.Empty(Cards(Seats()[0]).Intersect(given));
        Assert.Subset(Cards(Seats()[0]).ToHashSet(), drawn.ToHashSet());
        Assert.Equal(given, pile.TakeLast(3));

        // Then the AI exchanges three times in five: its three lowest cards go to the pile, face down.
        var ai = Seats()[1];
        var before = Cards(ai).ToList();
        Until(() => Find("Seat5/MessagePanel"));
        bool exchanging = Find("Seat5/MessagePanel/Message").GetComponent<TMPro.TextMeshProUGUI>().text == "Exchanging";
        Until(() => !Find("Seat5/MessagePanel"));
        var lowest = before.OrderBy(CardsValue.GetValueOfCard).Take(3).ToList();
        Assert.Equal(exchanging ? lowest : given, pile.TakeLast(3));
        Assert.Equal(exchanging ? 3 : 0, before.Except(Cards(ai)).Count());
        Assert.All(ai.currentDeck.Values, card => Assert.False(card.GetComponent<Image>().enabled));

        // After the redeal each seat plays once in the first round: the player leads, the AI answers.
        UntilPlayersTurn();
        Do("card " + Cards(Seats()[0]).OrderBy(CardsValue.GetValueOfCard).First());
        Do("call PlayerInputManager.PlayHandInput");
        Until(() => Find("HandMessagePanel"));
    }

    [Fact]
    public void WrongTapsAreRefusedWithMessagesAndTheRoundLoserLeadsTheNextRound()
    {
        StartGame(2);
        // The player holds 2, 4, 12, 12 and the AI 11, 2, 4, 6; the AI, after the dealer, leads.
        Deal(new[] { 0, 2, 10, 23 }, new[] { 9, 13, 15, 17 });
        Do("card 0");
        Assert.Equal("Not Your Turn !", Message);
        UntilPlayersTurn();
        Assert.Contains("table: 9 (11)", Screen);
        Do("call PlayerInputManager.PlayHandInput");
        Assert.Equal("Card Not Selected", Message);
        Do("card 2");
        Assert.Equal("You Should Play Greater Hand or the Smallest card in your Deck!", Message);
        Do("card 0");
        Do("card 10");
        Assert.Equal("You Cannot Play Multiple Cards !", Message);
        Do("card 0");
        Do("card 10");
        Assert.Contains("10 (12, selected", Screen);
        Do("call PlayerInputManager.PlayHandInput");
        Assert.Equal(new[] { 0, 2, 23 }, Cards(Seats()[0]).OrderBy(c => c));

        // The player's 12 beat the AI's 11, so the player lost the round and leads the next one.
        Until(() => Find("HandMessagePanel"));
        Assert.Contains("HandMessageText: text 'YOUR LEAD '", Screen);
        UntilPlayersTurn();
        Assert.Contains("\ntable: \n", Screen);
        Do("card 0");
        Do("card 2");
        Assert.Equal("Multiple cards should have the same value !", Message);
        Do("call PlayerInputManager.PlayHandInput");
        Until(() => Find("HandMessagePanel"));
        Assert.Contains("HandMessageText: text '" + Seats()[1].playerName + "'s LEAD '", Screen);
    }

    [Fact]
    public void LastHandLosersPayChipsBustedSeatsLeaveAndTheLastSeatStandingWins()
    {
        StartGame(3);
        // Both AIs lose the last hand with a 12; the second has only 5 chips left.
        var (first, second) = (Seats()[1], Seats()[2]);
        second.chipsCount = 5;
        PlayOneCardGame(new[] { 0 }, new[] { 10 }, new[] { 23 });
        Until(() => Find("ContinuePanel"));
        Assert.Equal(24, PlayerPrefs.GetInt("chipsCount_" + first.playerName));
        Assert.Equal(-7, PlayerPrefs.GetInt("chipsCount_" + second.playerName));
        Assert.Equal((4, 4), (first.GreenChipsInt, first.YellowChipsInt));
        Assert.Contains("NextRoundMessage: text '" + first.playerName + " got stuck for 12\nRemaining 24\n"
            + second.playerName + " see ya next time. \n'", Screen);

        // The busted seat leaves; the loser's place falls back to the player, who deals.
        Do("call SinglePlayerGameController.ContinueForNextGame");
        Assert.Equal(new[] { "You", first.playerName }, Seats().Select(s => s.playerName));
        Assert.NotNull(Find("DealPanel"));
        first.chipsCount = 1;
        PlayOneCardGame(new[] { 0 }, new[] { 10 });
        Until(() => Find("WinPanel"));
        Assert.Equal(1, CentralVariables.GAMES_WON_SINGLE);
        Do("call ShowAIProfile.ShowProfile");
        Assert.Contains("AIProfilePanel/Name: text '" + first.playerName + "'", Screen);

        Do("call PlayerInputManager.PlayAgain");
        Frames(0.2f);
        Assert.NotNull(Find("DealPanel"));
        Do("call PlayerInputManager.NewGame");
        Assert.NotNull(Find("QuitScreen"));
        Do("call PlayerInputManager.Back");
        Assert.Null(Find("QuitScreen"));
        Do("call PlayerInputManager.GoToMainMenu");
        Frames(0.2f);
        Assert.Contains("PlayerWinCount: text '1'", Screen);
    }

    [Fact]
    public void ALeadOfSeveralCardsTakesOnlyTheValueOfItsFirstPickNotOfAnEarlierLead()
    {
        StartGame(2);
        // The AI leads its jack and the player's queen loses the round; the player then leads a king
        // that the AI cannot beat, and leads again.
        Deal(new[] { 10, 11, 24, 0, 2 }, new[] { 9, 13, 15, 16, 17 });
        UntilPlayersTurn();
        Do("card 10");
        Do("call PlayerInputManager.PlayHandInput");
        Until(() => Find("HandMessagePanel"));
        UntilPlayersTurn();
        Do("card 11");
        Do("call PlayerInputManager.PlayHandInput");
        Until(() => Find("HandMessagePanel"));
        UntilPlayersTurn();
        Do("card 0");
        Do("card 24");
        Assert.Equal("Multiple cards should have the same value !", Message);
        Assert.Equal(new[] { 0 }, CentralVariables.SELECTED_CARDS);
    }

    [Fact]
    public void AHandSmallerThanTheTableKeepsItsCardsPlayable()
    {
        StartGame(2);
        Deal(new[] { 0 }, new[] { 13, 15 });
        UntilPlayersTurn();
        // The table as an AI leaves it when it leads its pair of jacks.
        CentralVariables.CARDS_PLAYED = new List<int> { 9, 22 };
        CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = true;
        var card = Scenes.LocalHand()[0].transform;
        float y = card.position.y;
        Do("card 0");
        Assert.Contains("\nhand: 0 (2, selected, face down)\n", Screen);
        Assert.Equal(y + 0.15f, card.position.y, 3);
    }

    [Fact]
    public void TheLastLoserStillSeatedDealsTheNextGameAndWhenEveryoneLeftBustsItIsADraw()
    {
        StartGame(3);
        // Both AIs lose the last hand with a 12; the first, who busts, sits before the second.
        var (first, second) = (Seats()[1], Seats()[2]);
        first.chipsCount = 5;
        PlayOneCardGame(new[] { 0 }, new[] { 10 }, new[] { 23 });
        Until(() => Find("ContinuePanel"));
        CentralVariables.HAND_LOSER_CARD_VALUE = 1;
        Do("call SinglePlayerGameController.ContinueForNextGame");
        Assert.Equal(new[] { "You", second.playerName }, Seats().Select(s => s.playerName));
        Assert.True(second.isDealer);
        Assert.Null(Find("DealPanel"));

        // The player and the AI tie with a 12 on the last hand and both bust.
        Until(() => Find("ExchangePanel"));
        Hold(false, new[] { 10 }, new[] { 23 });
        (Seats()[0].chipsCount, second.chipsCount) = (5, 5);
        int ties = CentralVariables.TOTAL_TIES, lost = CentralVariables.GAMES_LOST_SINGLE;
        Do("call SinglePlayerGameController.SetNumberOfCardsToExchange 0");
        UntilPlayersTurn();
        Do("card 10");
        Do("call PlayerInputManager.PlayHandInput");
        Until(() => Find("EliminationPanel"));
        Assert.Equal((ties + 1, lost), (CentralVariables.TOTAL_TIES, CentralVariables.GAMES_LOST_SINGLE));
    }
}
