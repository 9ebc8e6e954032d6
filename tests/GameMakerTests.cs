/*
 * Opens the GameMaker scene and checks its deal, flip, shuffle and give-back commands through the
 * text of `show`. Hand takes the line named "hand" or "dealer" and turns each "index (value…)"
 * entry into an index, a value and a face-down flag, so every assertion compares parsed screen
 * text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The GameMaker card table, opened as its own scene.</summary>
public class GameMakerTests : EngineTest
{
    /// <summary>A hand as `show` lists it: each card's index and value, and whether it is face down.</summary>
    static (int index, int value, bool faceDown)[] Hand(string which) =>
        Regex.Matches(Regex.Match(Screen, "^" + which + ": (.*)$", RegexOptions.Multiline).Groups[1].Value, @"(\d+) \((\d+)([^)]*)\)")
            .Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), m.Groups[3].Value.Contains("face down"))).ToArray();

    [Fact]
    public void TheTableMovesFlipsAndShufflesCardsBetweenTheHands()
    {
        Load("GameMaker");
        Frames(0.2f);
        // Five cards dealt leave 49 with the dealer; the hand is listed by descending value, and
        // no index is in both hands.
        Do("call GameMaker.MakeDeckToPlayerDeck 5");
        var player = Hand("hand");
        Assert.Equal(5, player.Length);
        Assert.Equal(player.Select(c => c.value).OrderByDescending(v => v), player.Select(c => c.value));
        Assert.Contains(player[0].value + " " + player[0].value, Logs);
        Assert.Equal(49, Hand("dealer").Length);
        Assert.Empty(player.Select(c => c.index).Intersect(Hand("dealer").Select(c => c.index)));

        Assert.All(Hand("hand"), c => Assert.True(c.faceDown));
        Do("call GameMaker.ShowPlayerDeck");
        Frames(1);
        Assert.All(Hand("hand"), c => Assert.False(c.faceDown));
        Do("call GameMaker.ShowPlayerDeck");
        Frames(1);
        Assert.All(Hand("hand"), c => Assert.True(c.faceDown));

        var dealer = Hand("dealer");
        // Ordering by index makes the second check ignore order: the same cards remain, in a new
        // sequence.
        Do("call GameMaker.ShuffleDealerDeck");
        Assert.NotEqual(dealer, Hand("dealer"));
        Assert.Equal(dealer.OrderBy(c => c.index), Hand("dealer").OrderBy(c => c.index));

        Do("call GameMaker.MakeDeckToDealerDeck 2");
        // Two are given back, so 5 − 2 = 3 stay in the hand and 49 + 2 = 51 go to the dealer;
        // asking for 4 with 3 left must then log the message.
        Assert.Equal((3, 51), (Hand("hand").Length, Hand("dealer").Length));
        Do("call GameMaker.MakeDeckToDealerDeck 4");
        Assert.Contains("[ Message ]: First Make Deck For Dealer", Logs);
    }
}
