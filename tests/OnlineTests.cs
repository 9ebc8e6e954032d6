using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>Online play through the Photon stand-in. Each test starts stubs/PhotonServer and a web
/// server (for the game's internet check) on free ports, and plays starts of the built Host.dll
/// through their standard input and `show`; the status test and the exchange and leader test play
/// one player in this process.</summary>
public class OnlineTests : EngineTest
{
    readonly PhotonServerStart server = PhotonServerStart.Run();
    readonly WebServer web = new WebServer();
    readonly List<PlayerStart> starts = new List<PlayerStart>();

    public override void Dispose()
    {
        foreach (var start in starts) start.Dispose();
        PhotonNetwork.Disconnect();
        CentralVariables.PING_LIMIT = 350;
        base.Dispose();
        web.Dispose();
        server.Dispose();
    }

    PlayerStart[] Start(int count, int chips = 0)
    {
        var made = Enumerable.Range(0, count).Select(_ => Task.Run(() => PlayerStart.Run(server.Port, web.Base, chips))).ToArray();
        Task.WaitAll(made);
        starts.AddRange(made.Select(t => t.Result));
        return made.Select(t => t.Result).ToArray();
    }

    /// <summary>Quick match, one after the other, for the players from the first given on (the ones
    /// before are in the room); returns when each lists all who joined so far.</summary>
    static void QuickMatch(PlayerStart[] players, int first = 0)
    {
        for (int i = first; i < players.Length; i++)
        {
            players[i].Send("call MenuMultiplayer.OnlineButtonPressed true", "call MenuMultiplayer.QuickplayPressed");
            foreach (var p in players.Take(i + 1)) p.Until(s => s.Panel("PanelOnline") && Listed(s, players.Take(i + 1)), 20);
        }
    }

    /// <summary>Whether the lobby list shows these players, in join order.</summary>
    static bool Listed(Screen s, IEnumerable<PlayerStart> players) =>
        players.Select((p, i) => s.Text("PlayerName" + i)?.EndsWith(". " + p.Name) == true).All(x => x)
        && s.Text("PlayerName" + players.Count()) == string.Empty;

    [Fact]
    public void QuickMatchMakesATableForTheFirstAndOnlyItsMasterStartsWithTwo()
    {
        var (a, b) = Start(2) is var s ? (s[0], s[1]) : default;
        QuickMatch(new[] { a });
        server.WaitLine("created room 'Table ");
        a.Send("call MultiplayerManager.StartGame");
        var alone = a.Show();
        Assert.False(alone.Panel("PanelGamePlay"));
        Assert.DoesNotContain(a.Lines(), l => l.Contains("InitializeGame"));

        QuickMatch(new[] { a, b }, 1);
        Assert.Contains(server.Lines(), l => Regex.IsMatch(l, "joined room 'Table [^']*' as actor 2 \\('" + b.Name + "'\\), 2 in room, master 1"));
        Assert.True(a.Show().Button("ButtonStartGame"));
        Assert.False(b.Show().HasButton("ButtonStartGame"));
        a.Send("call MultiplayerManager.StartGame");
        foreach (var p in new[] { a, b })
            p.Until(x => x.Panel("PanelGamePlay") && !x.Panel("PanelOnline") && x.SeatChips(a.Name) == "36" && x.SeatChips(b.Name) == "36", 20);
    }

    [Fact]
    public void PrivateRoomTakesTwoToTenPlayersAndIsJoinedByItsName()
    {
        var (a, b) = Start(2) is var s ? (s[0], s[1]) : default;
        string room = "room-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        foreach (var p in new[] { a, b })
        {
            // Nothing on the screen tells that the connection stands (the players-online count may be
            // left from the main menu's connection); the server's log does, and half a second of the
            // player's frames lets its answer in.
            p.Send("call MenuMultiplayer.OnlineButtonPressed true");
            server.WaitLine("hello: nick '" + p.Name + "'", 20);
            p.Send("wait 0.5");
        }

        a.Send("call MenuMultiplayer.CreatePrivateRoomOption", "call MenuMultiplayer.GetRoomName " + room);
        foreach (var count in new[] { 11, 1 })
        {
            a.Send("call MenuMultiplayer.GetMaxPlayer " + count, "call MenuMultiplayer.CreatePrivateRoom");
            var refused = a.Show();
            Assert.Equal("Invalid Input", refused.Text("ErrorMessageMenu"));
            Assert.True(refused.Panel("PanelCreatePrivateRoom"));
        }
        a.Send("call MenuMultiplayer.GetMaxPlayer 6");
        for (int i = 0; i < 2; i++) a.Send("call MenuMultiplayer.IncreaseNumberOfPlayers");
        Assert.Equal("6", a.Show().Text("MaxPlayers"));
        for (int i = 0; i < 6; i++) a.Send("call MenuMultiplayer.DecreaseNumberOfPlayers");
        Assert.Equal("2", a.Show().Text("MaxPlayers"));
        a.Send("call MenuMultiplayer.IncreaseNumberOfPlayers", "call MenuMultiplayer.CreatePrivateRoom");
        a.Until(x => x.Panel("PanelOnline") && Listed(x, new[] { a }), 20);
        server.WaitLine("created room '" + room + "' (max 3, visible)");

        b.Send("call MenuMultiplayer.JoinPrivateRoomOption", "call MenuMultiplayer.JoinPrivateRoomWithName no-such-room");
        var failed = b.Until(x => x.Panel("PanelError"), 20);
        Assert.Equal("Sorry, Room join failed", failed.Text("ErrorMessageText"));
        Assert.False(failed.Panel("PanelOnline"));
        b.Send("call MenuMultiplayer.JoinPrivateRoomWithName " + room);
        foreach (var p in new[] { a, b }) p.Until(x => x.Panel("PanelOnline") && Listed(x, new[] { a, b }), 20);
    }

    /// <summary>What a player does when its screen asks for something: deals, answers the exchange
    /// question with one card, gives its lowest card(s) in the exchange, and plays its lowest card
    /// that is not greyed out. Returns what it did, or null.</summary>
    static string Act(PlayerStart p, Screen s)
    {
        string did;
        if (s.Panel("PanelWaitingForPlayers") || s.Panel("PanelPleaseWait")) return null;
        if (s.Panel("PanelDeal") && s.Button("DealButton"))
        {
            p.Send("call Players.Deal");
            did = "deal";
        }
        else if (s.Panel("PanelAskForExchange"))
        {
            p.Send("call PlayerUI.SetNumberOfCardsToExchange 1", "call Players.ExchangeReply");
            did = "exchange 1";
        }
        else if (s.Panel("PanelExchange") && Regex.Match(s.Text("NumberOfExchange") ?? "", @"Select (\d+) Cards") is var ask && ask.Success)
        {
            int count = int.Parse(ask.Groups[1].Value);
            foreach (var card in s.Hand.Where(c => !c.Selected).OrderBy(c => c.Value).Take(count - s.Hand.Count(c => c.Selected)))
                p.Send("card " + card.Index);
            p.Send("call InputManagerMP.Exchange");
            did = "exchanged";
        }
        else if (s.Button("PlayButton") && s.Hand.Count > 0)
        {
            if (!s.Hand.Any(c => c.Selected))
                p.Send("card " + s.Hand.OrderBy(c => c.Greyed).ThenBy(c => c.Value).First().Index);
            p.Send("call InputManagerMP.PlayHand");
            did = "play";
        }
        else return null;
        // Lets the game take it in before the next look at the screen.
        p.Send("wait 0.3");
        return did;
    }

    /// <summary>Plays for these players until the condition holds on their screens (checked before
    /// anyone acts on them); each event (what a player did, or a panel that newly showed) goes to
    /// the log as "name: event".</summary>
    static Screen[] Drive(PlayerStart[] players, Func<Screen[], bool> done, double seconds, List<string> log)
    {
        var screens = new Screen[players.Length];
        var seen = players.Select(_ => new HashSet<string>()).ToArray();
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            for (int i = 0; i < players.Length; i++)
            {
                screens[i] = players[i].Show();
                foreach (var panel in new[] { "PanelRoundFinish", "PanelGameFinish", "PanelWinLoseOnline", "EliminationPanel", "PanelWinLoserOnlineLastPlayer" })
                    if (screens[i].Panel(panel) ? seen[i].Add(panel) : seen[i].Remove(panel))
                        if (screens[i].Panel(panel)) log.Add(players[i].Name + ": " + panel + " " + screens[i].Text("LoserName") + " | " + screens[i].Text("GameLoserMessage"));
            }
            if (done(screens)) return screens;
            for (int i = 0; i < players.Length; i++)
                if (Act(players[i], screens[i]) is string did) log.Add(players[i].Name + ": " + did);
            if (DateTime.UtcNow > until)
                throw new TimeoutException("the game did not get there:\n" + string.Join("\n", log) + "\n" + string.Join("\n----\n", screens.Select(s => s.Filled))
                    + "\n" + string.Join("\n----\n", players.Select(p => p.Log(150))));
            Thread.Sleep(200);
        }
    }

    [Fact]
    public void TwoPlayGameToItsEndAndPlayAgain()
    {
        var (a, b) = Start(2, chips: 1) is var s ? (s[0], s[1]) : default;
        var both = new[] { a, b };
        QuickMatch(new[] { a, b });
        a.Send("call MultiplayerManager.StartGame");
        var log = new List<string>();

        // Deal: one deals, the other waits for the deal; then the exchange: the player before the
        // dealer decides, and each gives a card for a new one.
        Drive(both, x => x.Count(y => y.Panel("PanelDeal")) == 1 && x.Count(y => y.Panel("PanelWaitForDeal")) == 1, 30, log);
        Drive(both, x => x.Any(y => y.Panel("PanelExchange")), 30, log);
        Assert.Single(log, l => l.EndsWith(": deal"));
        Assert.Single(log, l => l.EndsWith(": exchange 1"));

        // Hands until the game ends: the loser of each round leads the next; at the end the last
        // leader loses chips (one chip each, so that player is out) and the game-end screen shows.
        var end = Drive(both, x => x.All(y => y.Panel("PanelWinLoseOnline") || y.Panel("PanelDraw")), 90, log);
        Assert.Equal(2, log.Count(l => l.EndsWith(": exchanged")));
        var leader = Regex.Match(log.First(l => l.Contains(": PanelRoundFinish ")), "PanelRoundFinish (.*)'s Lead \\|").Groups[1].Value;
        int roundEnd = log.FindIndex(l => l.Contains(": PanelRoundFinish "));
        Assert.Equal(leader + ": play", log.Skip(roundEnd).First(l => l.EndsWith(": play")));
        var finish = log.First(l => l.Contains(": PanelGameFinish"));
        var losers = Regex.Matches(finish, @"(\S+) got stuck for \d+, see ya next time\.").Select(m => m.Groups[1].Value).ToList();
        Assert.NotEmpty(losers);
        Assert.All(losers, l => Assert.Contains(l, new[] { a.Name, b.Name }));
        if (losers.Count == 1)
        {
            // The one who leads at the end pays the last card's value in chips and is out.
            var winner = losers[0] == a.Name ? b.Name : a.Name;
            foreach (var screen in end) Assert.Equal(winner, screen.Text("PlayerNickWinLoseOnline"));
            Assert.Equal("0", end[losers[0] == a.Name ? 0 : 1].Text("ChipsRemainingWinLoseOnline"));
            Assert.Equal("1", end[losers[0] == a.Name ? 1 : 0].Text("ChipsRemainingWinLoseOnline"));
        }
        else Assert.All(end, screen => Assert.True(screen.Panel("PanelDraw")));

        // Both play again: the master starts a new game when the wait is over, with the chips reset.
        foreach (var p in both) p.Send("call MenuMultiplayer.PlayAgainClicked");
        Assert.All(both, p => Assert.True(p.Show().Panel("PanelPlayAgainWaitCounter")));
        foreach (var p in both)
            p.Until(x => !x.Panel("PanelWinLoseOnline") && (x.Panel("PanelDeal") || x.Panel("PanelWaitForDeal") || x.Hand.Count > 0)
                && x.SeatChips(a.Name) == "1" && x.SeatChips(b.Name) == "1", 40);
    }

    [Fact]
    public void LeavingTheRoomAndLeavingMidGameWhereTheMasterPassesOn()
    {
        var (a, b, c) = Start(3, chips: 1) is var s ? (s[0], s[1], s[2]) : default;
        QuickMatch(new[] { a, b, c });
        c.Send("call MenuMultiplayer.ShowLeaveRoomWarning");
        Assert.True(c.Show().Panel("PanelLeaveRoomWarning"));
        c.Send("call MenuMultiplayer.CancelLeaveRoom");
        Assert.False(c.Show().Panel("PanelLeaveRoomWarning"));
        c.Send("call MenuMultiplayer.ShowLeaveRoomWarning", "call MenuMultiplayer.LeaveRoomNew false");
        c.Until(x => x.Scene == "ConnectionScene" && x.Panels == "Manager/PanelMultiplayer, Manager/OutburstSprite", 20);
        foreach (var p in new[] { a, b }) p.Until(x => Listed(x, new[] { a, b }), 20);
        QuickMatch(new[] { a, b, c }, 2);

        // Mid-game the master's process ends: b, next in the room, becomes master and the game goes
        // on between b and c to its end.
        a.Send("call MultiplayerManager.StartGame");
        var log = new List<string>();
        var players = new[] { a, b, c };
        Drive(players, x => x.Skip(1).Any(y => y.Button("PlayButton")), 60, log);
        // The master sends the turn and then the turn's room property in one frame; reading its
        // screen once more lets that frame's messages out before the process ends.
        a.Show();
        int bFrom = b.LineCount, cFrom = c.LineCount;
        a.Kill();
        b.WaitLine("New Master Client: " + b.Name, 15, bFrom);
        c.WaitLine("New Master Client: " + b.Name, 15, cFrom);
        foreach (var p in new[] { b, c }) p.Until(x => x.SeatChips(a.Name) == "0", 15);
        var end = Drive(new[] { b, c }, x => x.All(y => y.Panel("PanelWinLoseOnline") || y.Panel("PanelDraw")), 90, log);
        Assert.Contains(log, l => l.Contains(": PanelGameFinish"));
        // Both show one winner; GameEndUI reads the master's player info by the room's player count,
        // so a departed player still listed there with chips can be the one named.
        if (end.All(x => x.Panel("PanelWinLoseOnline")))
            Assert.Equal(end[0].Text("PlayerNickWinLoseOnline"), end[1].Text("PlayerNickWinLoseOnline"));
    }

    /// <summary>Plays in this process against the test's Photon and web servers; their settings are put back after.</summary>
    void HereOnline(Action play)
    {
        var photon = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        var www = Environment.GetEnvironmentVariable("UNITY_WWW_BASE");
        try
        {
            Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + server.Port);
            Environment.SetEnvironmentVariable("UNITY_WWW_BASE", web.Base);
            play();
        }
        finally
        {
            Environment.SetEnvironmentVariable("PHOTON_SERVER", photon);
            Environment.SetEnvironmentVariable("UNITY_WWW_BASE", www);
        }
    }

    /// <summary>Runs frames of 0.1 s, letting the network threads deliver, until the condition holds.</summary>
    static void Pump(Func<bool> done, double seconds)
    {
        for (var until = DateTime.UtcNow.AddSeconds(seconds); !done(); Thread.Sleep(1))
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("not reached; screen:\n" + new global::Screen(Screen).Filled);
            Engine.Step(0.1f);
        }
    }

    [Fact]
    public void ExchangeDrawsOnceAndTheLeaderRecordAndSearchHoldInTheRoom()
    {
        HereOnline(() =>
        {
            CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
            Load(Scenes.Opening);
            Do("call SplashScreen.LoginAsGuest");
            Frames(0.2f);
            Do("call MainMenu.OpenMultiplayerSceen");
            Frames(0.2f);
            var players = UnityEngine.Object.FindObjectOfType<Players>();
            int Card(int value) => Enumerable.Range(0, 54).First(c => CardsValue.GetValueOfCard(c) == value);
            string Json(params int[] values) => UtilsScript.GetJSONFromObject(new CardsJson { cards = values.Select(Card).ToList() });

            // At a table of two, seven cards dealt; one exchanged while no master acknowledges it:
            // the retries draw no more cards, and a restarted round rebuilds the whole hand.
            players.playerUI.totalNumberOfPlayers = 2;
            players.MakeDealerDeck();
            players.GetCardsForDeck(Json(2, 4, 6, 7, 9, 10, 11));
            players.Dealer.PopOutCardsFromDeck(players.myDeck.GetAllCards());
            Frames(0.2f);
            players.DoExchange(new List<int> { Card(2) });
            Frames(3.5f);
            var hand = players.myDeck.GetAllCards().OrderBy(c => c).ToList();
            Assert.Equal(7, hand.Count);
            Assert.Equal(54 - 8, players.Dealer.GetAllCards().Count);
            players.SetPlayerAfterRestartRound(1, new string[0]);
            players.RemakeDeckAfterRestartingRound();
            Frames(0.2f);
            Assert.Equal(hand, players.myDeck.GetAllCards().OrderBy(c => c));

            Do("call MenuMultiplayer.OnlineButtonPressed true");
            Pump(() => PhotonNetwork.connectedAndReady, 20);
            Do("call MenuMultiplayer.CreatePrivateRoomOption");
            Do("call MenuMultiplayer.GetRoomName room-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Do("call MenuMultiplayer.CreatePrivateRoom");
            Pump(() => PhotonNetwork.room != null, 20);

            // The first hand of a round, seen by a player who did not play it after its player
            // recorded itself as leader: the record stays.
            players.SetLastLeaderPlayerIndexInRoom(1);
            players.MakeGameDeckAndCheckForLead(Json(9));
            Assert.Equal(1, Players.GetCountForLeadersIndexes());

            // The leader search among players' published cards takes a player only with a whole
            // hand that beats each played hand: none without cards, none with a card below.
            players.SetAllPlayersInfo(new AllPlayersInfo { count = 1, AllPlayersList = { new PlayerInfo { playerID = PhotonNetwork.player.ID } } });
            var hands = new[] { new[] { 6, 7, 9 }, new[] { 6, 7, 10 } }.Select(h => new CardsPlayedSoFar { cardsPlayed = h.Select(Card).ToList() }).ToList();
            Assert.Equal(-1, players.CheckIfCardsAreGreaterBelongsToAnyConnectedPlayer(hands));
            players.SetCardsInPlayerCustomProperties(new[] { 5, 12, 13 }.Select(Card).ToList());
            Assert.Equal(-1, players.CheckIfCardsAreGreaterBelongsToAnyConnectedPlayer(hands));
            players.SetCardsInPlayerCustomProperties(new[] { 10, 12, 13 }.Select(Card).ToList());
            Assert.Equal(0, players.CheckIfCardsAreGreaterBelongsToAnyConnectedPlayer(hands));
        });
    }

    [Fact]
    public void StatusShowsPlayersOnlineAndSlowPingAndNoInternet()
    {
        HereOnline(() =>
        {
            CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.None;
            CentralVariables.NUMBER_OF_PLAYERS_SINGLEPLAYER = 0;
            CentralVariables.PING_LIMIT = 350;
            Load(Scenes.Opening);
            Do("call SplashScreen.LoginAsGuest");
            Frames(0.2f);
            Do("call MainMenu.OpenMultiplayerSceen");
            Frames(0.2f);
            var menu = UnityEngine.Object.FindObjectOfType<MenuMultiplayer>();
            Do("call MenuMultiplayer.OnlineButtonPressed true");
            var stats = Find("statsText").GetComponent<UnityEngine.UI.Text>();
            Pump(() => PhotonNetwork.connectedAndReady && stats.text == "Players Online: 1", 20);
            var other = Start(1)[0];
            other.Send("call MenuMultiplayer.OnlineButtonPressed true");
            Pump(() => stats.text == "Players Online: 2", 20);

            // The ping limit moves in tens; one batch of eight pings to the server's host averages
            // well under 350, so nothing shows until the limit is below that average.
            Do("call MenuMultiplayer.OnClickIncreasePingLimit");
            Assert.Equal("360", menu.pingLbl.text);
            Do("call MenuMultiplayer.OnClickDecreasePingLimit");
            var status = UnityEngine.Object.FindObjectOfType<NetworkStatusTest>();
            var pings = typeof(NetworkStatusTest).GetField("pingEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Pump(() => (int)pings.GetValue(status) == 8, 30);
            Assert.False(menu.PanelNoOrSlowInternet.activeSelf);
            for (int i = 0; i < 36; i++) Do("call MenuMultiplayer.OnClickDecreasePingLimit");
            Assert.Equal("-10", menu.pingLbl.text);
            Pump(() => menu.PanelNoOrSlowInternet.activeSelf, 30);
            Assert.Contains(Logs, l => Regex.IsMatch(l, @"^Slow or No connection, ping: \d+$"));

            // Alone in a room: a second player-state reply finds the list full and empties it with
            // its count, so a loop over the count stays in the list.
            Do("call MenuMultiplayer.QuickplayPressed");
            Pump(() => PhotonNetwork.room != null, 20);
            var view = PhotonView.Get(UnityEngine.Object.FindObjectOfType<MultiplayerManager>());
            for (int i = 0; i < 2; i++) view.RPC("GetPlayer", PhotonTargets.All);
            view.RPC("RPC_UpdatePlayerChips", PhotonTargets.All, PhotonNetwork.player.ID, 5);
            Assert.DoesNotContain(Logs, l => l.Contains("OutOfRange"));

            // A socket error that the engine logs as an exception leaves to the main menu, as a round
            // cannot restart without the connection.
            Debug.LogException(new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.TimedOut));
            Frames(0.2f);
            Assert.Contains("GlobalExcptionCatcher : ExcptionOccured : Leaving Game", Logs);
            Assert.Equal("MainMenu", Engine.SceneName);
            Do("call MainMenu.OpenMultiplayerSceen");
            Frames(0.2f);
            menu = UnityEngine.Object.FindObjectOfType<MenuMultiplayer>();

            // Without a web server the internet check fails: no connection, the no-internet panel.
            Environment.SetEnvironmentVariable("UNITY_WWW_BASE", "http://127.0.0.1:" + Built.FreePort());
            Do("call MenuMultiplayer.OnlineButtonPressed true");
            Pump(() => menu.PanelNoInternet.activeSelf, 20);
            Assert.False(PhotonNetwork.connected);
        });
    }
}
