using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>LAN play through the engine's networking stand-in. This test process is the first player
/// (LAN_IP 127.0.0.60, frames pumped fast); the others are starts of the built Host.dll at 127.0.0.61
/// and up (tests/Players.cs keeps their output and reads their `show`).</summary>
public class LanTests : EngineTest
{
    const string HereIp = "127.0.0.60";
    readonly string lanIp = Environment.GetEnvironmentVariable("LAN_IP");
    readonly int chips = CentralVariables.INITIAL_CHIPS_COUNT;
    readonly List<LanStart> starts = new List<LanStart>();

    public LanTests()
    {
        Environment.SetEnvironmentVariable("LAN_IP", HereIp);
        // A fresh start's shared state, which other tests in this process may have changed.
        CentralVariables.IS_GAME_STARTED = false;
        CentralVariables.H_CARDS.Clear();
        CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
        CentralVariables.PLAYER_DATA = new PlayerStats { Player_name = "Ann", Player_imageURL = string.Empty, Player_imageName = "ProfilePic" };
    }

    public override void Dispose()
    {
        foreach (var start in starts) start.Dispose();
        Network.Disconnect();
        base.Dispose();
        Environment.SetEnvironmentVariable("LAN_IP", lanIp);
        CentralVariables.INITIAL_CHIPS_COUNT = chips;
    }

    static Players Players => UnityEngine.Object.FindObjectOfType<Players>();
    static MenuMultiplayer Menu => UnityEngine.Object.FindObjectOfType<MenuMultiplayer>();

    /// <summary>Other players at 127.0.0.61 and up, each on the multiplayer screen.</summary>
    LanStart[] Start(int count, int chips = 0)
    {
        var made = Enumerable.Range(61, count).Select(i => Task.Run(() => LanStart.Run("127.0.0." + i, chips))).ToArray();
        Task.WaitAll(made);
        starts.AddRange(made.Select(t => t.Result));
        return made.Select(t => t.Result).ToArray();
    }

    /// <summary>Runs frames here, letting the network threads deliver, until the condition holds.</summary>
    static void Pump(Func<bool> done, double seconds = 20)
    {
        for (var until = DateTime.UtcNow.AddSeconds(seconds); !done(); Thread.Sleep(5))
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("not reached; screen here:\n" + Screen);
            Engine.Step(0.1f);
        }
    }

    /// <summary>Runs frames here until the other's screen meets the condition; returns that screen.</summary>
    static Screen Pump(LanStart other, Func<Screen, bool> condition, double seconds = 20)
    {
        Screen last = null;
        try { Pump(() => condition(last = other.Show()), seconds); }
        catch (TimeoutException e) { throw new TimeoutException(e.Message + "\nthe other's screen:\n" + last?.All); }
        return last;
    }

    /// <summary>This player presses LAN on the multiplayer screen; finding no server in its tries, it hosts.</summary>
    void Host()
    {
        PressLan();
        Pump(() => Network.isServer);
    }

    /// <summary>This player opens the multiplayer screen and presses LAN.</summary>
    void PressLan()
    {
        Load(Scenes.Opening);
        Load("MainMenu");
        Frames(0.2f);
        Do("call MainMenu.OpenMultiplayerSceen");
        Frames(0.2f);
        Do("call MenuMultiplayer.ConnectionLanButtonPressed");
    }

    /// <summary>The names in a lobby list ("1. Ann"), in name order.</summary>
    static List<string> Names(IEnumerable<string> list) => list.Where(t => t?.Length > 0).Select(t => Regex.Replace(t, @"^\d+\. ", "")).OrderBy(t => t).ToList();

    static List<string> Names() => Names(Menu.playerNamesUI.Select(t => t.text));

    /// <summary>The others press LAN and join this host through discovery, one after the other.</summary>
    void Join(params LanStart[] others)
    {
        foreach (var other in others)
        {
            int joined = Network.connections.Length + 1;
            other.Send("call MenuMultiplayer.ConnectionLanButtonPressed");
            Pump(() => Network.connections.Length == joined && Names().Count == joined + 1);
        }
    }

    /// <summary>Hosts, lets the others join and starts the game; returns when every seat is shown here.</summary>
    void StartGame(params LanStart[] others)
    {
        Host();
        Join(others);
        Do("call MultiplayerManager.StartGame");
        Pump(() => Players.playerUI.playerPositions_UI_Profiles.Count(p => p.profilePanel.activeSelf) == others.Length + 1);
    }

    [Fact]
    public void FirstStartHostsTheSecondFindsItBothListThePlayersAndTheHostStartsTheGame()
    {
        var other = Start(1)[0];
        Host();
        Assert.Contains("no server found", Logs);
        Assert.Equal(HereIp, Menu.playerIP.text);
        Assert.True(Menu.PanelOnline.activeSelf);
        Join(other);
        other.WaitLine("Found server : ::ffff:" + HereIp, 5);
        var both = Names(new[] { "Ann", other.Name });
        Assert.Equal(both, Names());
        var lobby = Pump(other, s => Names(new[] { s.Text("PlayerName0"), s.Text("PlayerName1"), s.Text("PlayerName2") }).SequenceEqual(both));
        Assert.True(lobby.Panel("PanelOnline"));
        Assert.True(Find("ButtonStartGame"));
        Assert.False(lobby.HasButton("ButtonStartGame"));

        Do("call MultiplayerManager.StartGame");
        var game = Pump(other, s => s.SeatChips("Ann") == "36" && s.SeatChips(other.Name) == "36" && s.Panel("PanelGamePlay"));
        Assert.Equal(other.Name, game.Text("Seat0/ProfilePanel/Name"));
        Pump(() => Find("PanelDeal") || other.Show().Panel("PanelDeal"));
        Assert.True(Find("PanelDeal") ? other.Show().Panel("PanelWaitForDeal") : Find("PanelWaitForDeal"));
        Assert.DoesNotContain(Logs, l => l.Contains("Exception"));
    }

    /// <summary>What this player does when its screen asks for something: deals, answers the exchange
    /// question with one card, gives its lowest card in the exchange, plays its lowest card.</summary>
    static string ActHere()
    {
        var players = Players;
        int lowest = players.myDeck != null && players.myDeck.currentDeck.Count > 0 ? players.myDeck.currentDeck.Keys.OrderBy(CardsValue.GetValueOfCard).First() : -1;
        if (Find("PanelWaitingForPlayers") || Find("PanelWaitForDeal")) return null;
        if (Find("PanelDeal")) Do("call Players.Deal");
        else if (Find("PanelAskForExchange")) { Do("call PlayerUI.SetNumberOfCardsToExchange 1"); Do("call Players.ExchangeReply"); }
        else if (Find("PanelExchange") && players.isMyTurn) { Do("card " + lowest); Do("call InputManagerMP.Exchange"); }
        else if (Find("PanelRedeal")) Do("call Players.RedealOrNot false");
        else if (players.PlayButton.activeInHierarchy && players.isMyTurn) { Do("card " + lowest); Do("call InputManagerMP.PlayHand"); }
        else return null;
        return "acted";
    }

    /// <summary>The same for another player, from its screen.</summary>
    static string Act(LanStart other, Screen s)
    {
        var lowest = s.Hand.OrderBy(c => c.Value).Select(c => c.Index).FirstOrDefault();
        if (s.Panel("PanelWaitingForPlayers") || s.Panel("PanelWaitForDeal")) return null;
        if (s.Panel("PanelDeal")) other.Send("call Players.Deal");
        else if (s.Panel("PanelAskForExchange")) other.Send("call PlayerUI.SetNumberOfCardsToExchange 1", "call Players.ExchangeReply");
        else if (s.Panel("PanelExchange")) other.Send("card " + lowest, "call InputManagerMP.Exchange");
        else if (s.Panel("PanelRedeal")) other.Send("call Players.RedealOrNot false");
        else if (s.Button("PlayButton")) other.Send("card " + lowest, "call InputManagerMP.PlayHand");
        else return null;
        // Lets the game take it in before the next look at the screen.
        other.Send("wait 0.2");
        return "acted";
    }

    [Fact]
    public void AWholeGameDealExchangeHandsRoundLoserGameEndAndPlayAgain()
    {
        // Each starts with one chip (the game's debug slider), so the first game's loser is out.
        Do("add DeugPanel");
        Do("call DeugPanel.UpdateChipsSliderText 1");
        var other = Start(1, chips: 1)[0];
        StartGame(other);

        // Each event (what a player did, a panel that newly showed with its message) is logged.
        var log = new List<string>();
        var shown = new Dictionary<string, bool>();
        void Note(string who, Screen s)
        {
            foreach (var panel in new[] { "PanelDeal", "PanelAskForExchange", "PanelExchange", "PanelRoundFinish", "PanelGameFinish" })
            {
                shown.TryGetValue(who + panel, out var was);
                if (s.Panel(panel) && !was) log.Add(who + ": " + panel + " " + s.Text("LoserName") + " | " + s.Text("GameLoserMessage"));
                shown[who + panel] = s.Panel(panel);
            }
        }
        // The game ends with a winner, or a draw when both are stuck on the last hand.
        Screen end = null;
        for (var until = DateTime.UtcNow.AddSeconds(60); end == null || !((Find("PanelWinLoseLAN") || Find("PanelDraw")) && Regex.IsMatch(end.Panels, "PanelWinLoseLAN|PanelDraw")); Thread.Sleep(5))
        {
            if (DateTime.UtcNow > until) throw new TimeoutException(string.Join("\n", log) + "\n" + end);
            // Three frames here for each look at the other's screen.
            for (int i = 0; i < 3; i++) Engine.Step(0.1f);
            Note("Ann", new Screen(Screen));
            if (ActHere() is string did) log.Add("Ann: " + did);
            Note(other.Name, end = other.Show());
            if (Act(other, end) is string done) log.Add(other.Name + ": " + done);
        }

        Assert.Single(log, l => l.Contains(": PanelDeal "));
        Assert.Single(log, l => l.Contains(": PanelAskForExchange "));
        Assert.Equal(2, log.Count(l => l.Contains(": PanelExchange ")));
        var round = log.First(l => l.Contains(": PanelRoundFinish ") && l.Contains("'s Lead"));
        var leader = Regex.Match(round, "PanelRoundFinish (.*)'s Lead").Groups[1].Value;
        Assert.Contains(leader, new[] { "Ann", other.Name });
        // The loser of the round leads the next: it plays first after it.
        Assert.StartsWith(leader + ": acted", log.Skip(log.IndexOf(round)).First(l => l.EndsWith(": acted")));
        var stuck = Regex.Matches(log.First(l => l.Contains(": PanelGameFinish ")), @"(\S+) got stuck for \d+, see ya next time\.").Select(m => m.Groups[1].Value).ToList();
        var here = new Screen(Screen);
        if (stuck.Count == 2)
            Assert.True(here.Panel("PanelDraw") && end.Panel("PanelDraw"));
        else
        {
            var winner = stuck.Single() == "Ann" ? other.Name : "Ann";
            Assert.Equal(winner, here.Text("PlayerNickWinLoseLAN"));
            Assert.Equal(winner, end.Text("PlayerNickWinLoseLAN"));
            Assert.Equal(winner == "Ann" ? "1" : "0", here.Text("ChipsRemainingWinLoseLAN"));
        }

        // Both press play again and see the LAN wait counter.
        var ended = DateTime.UtcNow;
        Assert.False(Find("PanelPlayAgainWaitCounterLAN"));
        Do("call MenuMultiplayer.PlayAgainClicked");
        other.Send("call MenuMultiplayer.PlayAgainClicked");
        Assert.True(Find("PanelPlayAgainWaitCounterLAN"));
        // Each player's own check, 18 s after the game's end, keeps one who pressed play again while
        // another player is there; the host's counter, at 22 s, then sets all up for a new game. The
        // other start runs in real time, so frames here keep to real time until its check has passed
        // (its counter, 20 at the game's end, shows 1).
        float stepped = 0.1f;
        for (Screen there; (there = other.Show()).Text("PlayAgainCounterTextLAN") != "1"; Thread.Sleep(50))
        {
            Assert.True(there.Panel("PanelPlayAgainWaitCounterLAN"), "the other left the wait for play again:\n" + there.Filled);
            if (DateTime.UtcNow > ended.AddSeconds(25)) throw new TimeoutException("the other's counter did not run out:\n" + there.Filled);
            for (; stepped < (DateTime.UtcNow - ended).TotalSeconds; stepped += 0.1f) Engine.Step(0.1f);
        }
        // A new game: once the cards are shuffled, the dealer is asked to deal and the other waits.
        bool Ready(Screen s) => !s.Panel("PanelWinLoseLAN") && !s.Panel("PanelPlayAgainWaitCounterLAN") && !s.Panel("PanelWaitingForPlayers") && (s.Panel("PanelDeal") || s.Panel("PanelWaitForDeal"));
        Pump(() => Ready(new Screen(Screen)), 10);
        var again = Pump(other, Ready, 10);
        Assert.True(Find("PanelDeal") ? again.Panel("PanelWaitForDeal") : again.Panel("PanelDeal") && Find("PanelWaitForDeal"));
        // The dealer deals seven cards to each; the seats show each with its starting chip again.
        if (Find("PanelDeal")) Do("call Players.Deal"); else other.Send("call Players.Deal");
        bool Fresh(Screen s) => s.Hand.Count == 7 && s.SeatChips("Ann") == "1" && s.SeatChips(other.Name) == "1";
        Pump(other, s => Fresh(s) && Fresh(new Screen(Screen)), 10);
        Assert.DoesNotContain(Logs, l => l.Contains("Exception"));
        Assert.DoesNotContain(other.Lines(), l => l.Contains("Exception") && !l.Contains("ExceptionMessage: text"));
    }

    [Fact]
    public void AStartThatHearsTwoHostsInOnePollJoinsOnlyOne()
    {
        var hosts = Start(2);
        foreach (var host in hosts) host.Send("call MultiplayerManager.HostLANServer");
        foreach (var host in hosts) host.WaitLine(">>>>> StartWaiting");
        // Frames here run slower than real time, so the first poll (one second) hears both hosts.
        PressLan();
        for (int i = 0; i < 15; i++, Thread.Sleep(150)) Engine.Step(0.1f);
        Assert.Contains(Logs, l => l.StartsWith("Found server"));
        Pump(() => Network.isClient);
        Assert.DoesNotContain(Logs, l => l.Contains("already connected"));
    }

    [Fact]
    public void OutburstsGoThroughTheLanChatAndShowOnTheSendersSeatAtTheOthers()
    {
        var other = Start(1)[0];
        StartGame(other);
        var seats = Players.playerUI.playerPositions_UI_Profiles;
        var hisSeat = seats.Single(p => p.playerchatID == other.Ip);
        other.Send("call InGameInvitesManaget.SendChatMessage Well played");
        Pump(() => hisSeat.messagePanel.activeSelf);
        Assert.Equal("Well played", hisSeat.message.text);
        Assert.All(seats.Where(p => p != hisSeat), p => Assert.False(p.messagePanel.activeSelf));

        // This player picks a smiley in its outburst panel: out of a Photon room, it goes through the
        // LAN chat, and the other shows it in this player's seat.
        var seatOfAnn = new Regex(@"^(Canvas/Seat\d+)/ProfilePanel/Name: text 'Ann'$", RegexOptions.Multiline);
        var mySeat = seatOfAnn.Match(Pump(other, s => seatOfAnn.IsMatch(s.All)).All).Groups[1].Value;
        Do("call PlayerUI.OpenOutbursts");
        Find("Smiley0").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        var there = Pump(other, s => s.Text(mySeat + "/EmojiPanel/EmojiMessage") == ":)");
        Assert.True(there.Panel(mySeat + "/EmojiPanel"));
        Assert.False(there.Panel("Canvas/Seat0/EmojiPanel"));
        // The chat server passes each outburst to every client, the sender's own seat included.
        Pump(() => seats[0].EmojiPanel.activeSelf);
        Assert.Equal(HereIp, seats[0].playerchatID);
        Assert.Equal(":)", seats[0].Emojimessage.text);
        Assert.True(seats[0].EmojiPanel.transform.Find("Emogi1").gameObject.activeSelf);
        Assert.DoesNotContain(Logs, l => l.Contains("Exception"));
    }

    [Fact]
    public void AClientLeavingAndTheHostStoppingAreReportedToTheOthers()
    {
        var (a, b) = Start(2) is var s ? (s[0], s[1]) : default;
        Host();
        Join(a, b);
        // In the lobby a leaves: the host and b list the players left.
        a.Send("call MenuMultiplayer.LeaveRoom");
        var left = Names(new[] { "Ann", b.Name });
        Pump(() => Names().SequenceEqual(left) && Network.connections.Length == 1);
        Pump(b, x => Names(new[] { x.Text("PlayerName0"), x.Text("PlayerName1"), x.Text("PlayerName2") }).SequenceEqual(left));

        // a comes back (its chat, with no Photon server here, may show the server popup over the
        // multiplayer screen); mid-game it leaves again: the host and b show that a player disconnected.
        Pump(a, x => x.Scene == "ConnectionScene" && x.Panel("PanelMultiplayer") && !x.Panel("PanelOnline"));
        Join(a);
        Do("call MultiplayerManager.StartGame");
        Pump(() => Players.playerUI.playerPositions_UI_Profiles.Count(p => p.profilePanel.activeSelf) == 3);
        a.Send("call MenuMultiplayer.LeaveRoom");
        Pump(() => Menu.PanelDisconnection.activeSelf);
        Assert.Equal("Player Disconnected", Menu.PlayerDisconnected.text);
        Assert.Equal(0, Time.timeScale);
        Pump(b, x => x.Panel("PanelDisconnection") && x.Text("PlayerDisconnected") == "Player Disconnected");

        // The host stops: b shows that the server disconnected.
        Do("call MenuMultiplayer.LeaveRoom");
        Assert.Equal(1, Time.timeScale);
        Pump(b, x => x.Text("PlayerDisconnected") == "Server Disconnected");
        Assert.True(b.Show().Panel("PanelDisconnection"));
    }

    [Fact]
    public void AClientInTheLobbyShowsTheServerDisconnectionPopupWhenItsHostsStartEnds()
    {
        // Both chat through a Photon server, as a failing chat connection shows the same popup.
        using var chat = PhotonServerStart.Run();
        var (host, client) = (LanStart.Run("127.0.0.61", photonPort: chat.Port), LanStart.Run("127.0.0.62", photonPort: chat.Port));
        starts.AddRange(new[] { host, client });
        host.Send("call MenuMultiplayer.ConnectionLanButtonPressed");
        host.WaitLine("no server found", 30);
        client.Send("call MenuMultiplayer.ConnectionLanButtonPressed");
        client.WaitLine("Chat Connected");
        Assert.False(client.Until(s => s.Text("PlayerName1")?.Length > 0, 20).Panel("ServerDisconnectionPopupOnListingLAN"));
        host.Kill();
        client.Until(s => s.Panel("ServerDisconnectionPopupOnListingLAN"), 20);
    }
}

/// <summary>A start of the game (Host.dll) at its own LAN_IP and data folder, logged in as a guest and
/// on the multiplayer screen. Photon chat points at a closed port unless a test gives a Photon server's.</summary>
sealed class LanStart : GameStart
{
    public readonly string Ip;

    LanStart(string ip, string dataDir, int photonPort) : base(dataDir, new Dictionary<string, string>
    {
        ["LAN_IP"] = ip,
        ["UNITY_DATA_DIR"] = dataDir,
        ["PHOTON_SERVER"] = "127.0.0.1:" + photonPort,
    })
    {
        Ip = ip;
    }

    /// <summary>Starts, logs in as a guest (with that many starting chips, set as the debug panel's
    /// slider does) and opens the multiplayer screen; its chat reaches a Photon server only at a given port.</summary>
    public static LanStart Run(string ip, int chips = 0, int photonPort = 9)
    {
        var start = new LanStart(ip, Path.Combine(Path.GetTempPath(), "cardgame-tests", Guid.NewGuid().ToString("N")), photonPort);
        if (chips > 0) start.Send("add DeugPanel", "call DeugPanel.UpdateChipsSliderText " + chips);
        start.Send("call SplashScreen.LoginAsGuest");
        start.Until(s => s.Scene == "MainMenu", 20);
        start.Send("call MainMenu.OpenMultiplayerSceen");
        start.Name = start.Until(s => s.Panel("PanelMultiplayer"), 10).Input("PlayerNickNameField");
        return start;
    }
}
