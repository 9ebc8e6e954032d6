using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One player in this process beside starts of Host.dll (tests/Players.cs), with
/// stubs/PhotonServer and a web server (the internet check, pictures) on free ports; this process's
/// settings point at them while the test runs.</summary>
public abstract class InProcessOnlineTest : EngineTest
{
    static readonly string[] Settings = { "PHOTON_SERVER", "UNITY_WWW_BASE", "FB_USER", "FB_PICTURE_URL", "FB_FRIENDS" };
    readonly Dictionary<string, string> saved = Settings.ToDictionary(s => s, Environment.GetEnvironmentVariable);
    internal readonly PhotonServerStart server = PhotonServerStart.Run();
    internal readonly WebServer web = new WebServer();
    readonly List<PlayerStart> starts = new List<PlayerStart>();

    protected InProcessOnlineTest()
    {
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + server.Port);
        Environment.SetEnvironmentVariable("UNITY_WWW_BASE", web.Base);
        CentralVariables.CAME_FROM_DEEPLINKING = false;
        CentralVariables.IS_GAME_STARTED = false;
    }

    /// <summary>A start of Host.dll on the online scene: a guest, or a Facebook user "id:First Last".</summary>
    internal PlayerStart Start(string facebookUser = null)
    {
        var settings = facebookUser == null ? null : new Dictionary<string, string> { ["FB_USER"] = facebookUser, ["FB_PICTURE_URL"] = web.Base + "/picture.jpg" };
        var start = PlayerStart.Run(server.Port, web.Base, 0, settings);
        lock (starts) starts.Add(start);
        return start;
    }

    /// <summary>Signs this process's player in with Facebook at the opening scene and waits for the main menu.</summary>
    protected void FacebookLogin(string user)
    {
        Environment.SetEnvironmentVariable("FB_USER", user);
        Environment.SetEnvironmentVariable("FB_PICTURE_URL", web.Base + "/picture.jpg");
        Load(Scenes.Opening);
        Do("call SplashScreen.LoginWithFacebook");
        Pump(() => Engine.SceneName == "MainMenu", 10);
    }

    /// <summary>Runs this process's frames (0.1 s each) until the condition holds; the condition may
    /// look at other starts' screens, which keep running meanwhile.</summary>
    protected static void Pump(Func<bool> done, double seconds)
    {
        for (var until = DateTime.UtcNow.AddSeconds(seconds); !done(); Thread.Sleep(5))
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("not reached; this process's screen:\n" + Screen);
            Engine.Step(0.1f);
        }
    }

    /// <summary>The path of the seat that shows that player's name, e.g. "Canvas/Seat1".</summary>
    internal static string Seat(Screen s, string player) =>
        Regex.Match(s.All, @"^(\S*)/ProfilePanel/Name: text '" + Regex.Escape(player) + "'$", RegexOptions.Multiline) is var m && m.Success ? m.Groups[1].Value : null;

    public override void Dispose()
    {
        foreach (var start in starts) start.Dispose();
        PhotonNetwork.Disconnect();
        PhotonNetwork.AuthValues = null;
        foreach (var pair in saved) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        // Signs the Facebook stand-in out (a login without FB_USER is cancelled).
        if (saved["FB_USER"] == null) Facebook.Unity.FB.LogInWithReadPermissions();
        CentralVariables.CAME_FROM_DEEPLINKING = false;
        CentralVariables.IS_FB_LOBBY = false;
        base.Dispose();
        web.Dispose();
        server.Dispose();
    }
}

/// <summary>Photon Chat through the Photon stand-in: outbursts at the table and invites sent to a
/// chat user id.</summary>
public class ChatTests : InProcessOnlineTest
{
    /// <summary>Logs this process's player in as a guest and opens the online scene (chat connects
    /// two seconds after the login).</summary>
    void GuestOnTheOnlineScene()
    {
        Load(Scenes.Opening);
        Do("call SplashScreen.LoginAsGuest");
        Do("call MainMenu.OpenMultiplayerSceen");
        Frames(0.2f);
    }

    [Fact]
    public async System.Threading.Tasks.Task OutburstsShowInTheSendersSeatElsewhereUnlessMuted()
    {
        var other = System.Threading.Tasks.Task.Run(() => Start());
        GuestOnTheOnlineScene();
        string me = CentralVariables.PLAYER_DATA.Player_name;
        Assert.Contains("PhotonConnectionStatus: image red", Screen);
        Pump(() => Screen.Contains("PhotonConnectionStatus: image green"), 10);

        Do("call MenuMultiplayer.OnlineButtonPressed true");
        Do("call MenuMultiplayer.QuickplayPressed");
        Pump(() => PhotonNetwork.room != null, 10);
        var b = await other;
        b.Send("call MenuMultiplayer.OnlineButtonPressed true", "call MenuMultiplayer.QuickplayPressed");
        Pump(() => PhotonNetwork.playerList.Length == 2, 20);
        Do("call MultiplayerManager.StartGame");
        string seat = null;
        Pump(() => (seat = Seat(b.Show(), me)) != null, 20);
        var ui = UnityEngine.Object.FindObjectOfType<PlayerUI>();
        string bSeatPath = null;
        Pump(() => (bSeatPath = Seat(new Screen(Screen), b.Name)) != null, 10);
        var bSeat = Find(bSeatPath).GetComponent<UI_Profile>();
        // A line published before the other start's chat has joined the room's channel does not reach it.
        b.WaitLine("Subscribed to channel: " + PhotonNetwork.room.Name, 10);

        // A word: the outburst menu opens, its button sends, the menu closes; the other player shows it.
        Do("call PlayerUI.OpenOutbursts");
        var menu = ui.PanelOutburst.GetComponent<OutBustMessagesManager>();
        Assert.True(ui.PanelOutburst.activeSelf);
        Assert.Equal("Nice play", menu.NiceWordsButtons[0].GetComponentInChildren<Text>().text);
        Do("tap Canvas/PanelOutburst/NiceWord0");
        Assert.False(ui.PanelOutburst.activeSelf);
        Pump(() => b.Show().Text(seat + "/MessagePanel/Message") == "Nice play", 10);

        // A smiley (the third): its emoji and caption in the emoji bubble, the word bubble gone.
        Do("call PlayerUI.OpenOutbursts");
        Do("tap Canvas/PanelOutburst/Smiley2");
        Screen shown = null;
        Pump(() => (shown = b.Show()).Text(seat + "/EmojiPanel/EmojiMessage") == ";)", 10);
        Assert.True(shown.Panel("EmojiPanel"));
        Assert.False(shown.Panel("MessagePanel"));

        // Muted here (its seat's mute button), the other player's outburst arrives but shows nowhere; unmuted, it shows.
        Do("tap " + bSeatPath + "/MuteIcon");
        b.Send("call InGameInvitesManaget.SendOutburst Boom!");
        Pump(() => Logs.Contains("Sender: " + b.Name + " message: Boom!"), 10);
        Assert.False(bSeat.messagePanel.activeSelf);
        Do("tap " + bSeatPath + "/MuteIcon");
        b.Send("call InGameInvitesManaget.SendOutburst Boom!");
        Pump(() => bSeat.messagePanel.activeSelf && bSeat.message.text == "Boom!", 10);
        Assert.DoesNotContain(Logs, l => l.Contains("Exception"));
    }

    [Fact]
    public async System.Threading.Tasks.Task AnInviteToAChatUserIdPopsUpThereAndAcceptingJoinsItsRoom()
    {
        var invited = System.Threading.Tasks.Task.Run(() => Start("2002:Bo Kim"));
        GuestOnTheOnlineScene();
        string me = CentralVariables.PLAYER_DATA.Player_name, room = "inv-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        Pump(() => InGameInvitesManaget.Instance.IsConnected, 10);
        Do("call MenuMultiplayer.OnlineButtonPressed true");
        Pump(() => PhotonNetwork.connectedAndReady, 10);
        Do("call MenuMultiplayer.CreatePrivateRoomOption");
        Do("call MenuMultiplayer.GetRoomName " + room);
        Do("call MenuMultiplayer.CreatePrivateRoom");
        Pump(() => PhotonNetwork.room != null, 10);

        var b = await invited;
        server.WaitLine("(chat 2002) chat hello");
        var invite = new PhotonInvite { SenderName = me, roomID = room, inviteMessage = me + " has challenged you in a game." };
        InGameInvitesManaget.Instance.SendInvitation("2002", JsonConvert.SerializeObject(invite));
        Pump(() => b.Show().Text("InvitePopup(Clone)/invitationText") == invite.inviteMessage, 10);

        b.Send("call InvitePopup.AcceptInvite");
        Pump(() => b.Show().Scene == "AcceptingGame", 5);
        Pump(() => PhotonNetwork.playerList.Length == 2, 20);
        Pump(() => b.Show() is var s && s.Scene == "ConnectionScene" && s.Text("PlayerName0") == "1. " + me && s.Text("PlayerName1") == "2. Bo Kim", 10);
        server.WaitLine("(pun 2002) joined room '" + room + "' as actor 2");
    }
}
