using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The Facebook lobby and Facebook private rooms: the Facebook stand-in's user (FB_USER) and
/// friends (FB_FRIENDS) with the Photon stand-in.</summary>
public class FacebookOnlineTests : InProcessOnlineTest
{
    [Fact]
    public void FacebookLobbyLogsInAndConnectsWithFacebookAuthentication()
    {
        Load(Scenes.Opening);
        Do("call SplashScreen.LoginAsGuest");
        Do("call MainMenu.OpenMultiplayerSceen");
        Frames(0.2f);
        Environment("FB_USER", "1001:Ann Lee");
        Do("call MenuMultiplayer.FBOnlineButtonPressed");
        Assert.True(Find("PanelOnlineFB") != null);
        Assert.Contains(Logs, l => l.StartsWith("FB.LogInWithReadPermissions (stand-in): signed in as 1001"));
        Pump(() => PhotonNetwork.connectedAndReady, 10);
        // Blocks until the hello is logged, so the regex check below reads a line that is already
        // there.
        server.WaitLine("(pun 1001) hello: nick '");
        Assert.Contains(server.Lines(), l => Regex.IsMatch(l, @"\(pun 1001\) hello: nick '[^']*', version \S+, auth Facebook with token$"));
    }

    [Fact]
    public async System.Threading.Tasks.Task FacebookPrivateRoomIsSentToFriendsAndJoinedWithItsCode()
    {
        // The friend's start-up runs on its own task while this player logs in, and is awaited
        // only before the invites.
        var friend = System.Threading.Tasks.Task.Run(() => Start("2002:Bo Kim"));
        FacebookLogin("1001:Ann Lee");
        // 2002 is the friend's id, so the app request below is addressed "to 2002".
        Environment("FB_FRIENDS", "2002");
        Do("call MainMenu.OpenMultiplayerSceen");
        Frames(0.2f);
        Do("call MenuMultiplayer.FBOnlineButtonPressed");
        Pump(() => PhotonNetwork.connectedAndReady, 10);

        // Two to six players.
        Do("call MenuMultiplayer.OpenFacebookInvitePanel");
        var menu = UnityEngine.Object.FindObjectOfType<MenuMultiplayer>();
        Assert.True(menu.PanelFacebookInvite.activeSelf);
        Assert.Equal("2", menu.MaxPlayersFB.text);
        // From the default 2, five presses stop at 6 and five presses back stop at 2, showing both
        // bounds hold.
        for (int i = 0; i < 5; i++) Do("call MenuMultiplayer.IncreaseNumberOfPlayersFB");
        Assert.Equal("6", menu.MaxPlayersFB.text);
        for (int i = 0; i < 5; i++) Do("call MenuMultiplayer.DecreaseNumberOfPlayersFB");
        Assert.Equal("2", menu.MaxPlayersFB.text);
        // One press up gives 3, which is why the server logs "max 3" for the room.
        Do("call MenuMultiplayer.IncreaseNumberOfPlayersFB");

        // A hidden room with a six-digit name, shown as its code.
        Do("call MenuMultiplayer.InviteFacebookFriends");
        Pump(() => PhotonNetwork.room != null && menu.roomIDTextFB.text.StartsWith("RoomID: "), 10);
        string room = PhotonNetwork.room.Name;
        Assert.Matches(@"^\d{6}$", room);
        Assert.Equal("RoomID: " + room, menu.roomIDTextFB.text);
        server.WaitLine("created room '" + room + "' (max 3, hidden)");

        // The app request to the friends, with the room as its data, and a chat invite to each.
        var b = await friend;
        // The friend's chat must be connected first, or the private message below would reach no
        // connection.
        server.WaitLine("(chat 2002) chat hello");
        Do("call MenuMultiplayer.SendCodeViaFacebookInvite");
        Assert.Contains(Logs, l => l.StartsWith("FB.AppRequest (stand-in): ") && l.Contains("data \"" + room + "\"") && l.EndsWith(" to 2002"));
        // Polled rather than waited on, since the chat message reaches the server asynchronously.
        Pump(() => server.Lines().Any(l => l.Contains("(chat 1001) private message to '2002' (1 connection(s))")), 10);
        Do("call MenuMultiplayer.SendAppInvitations");
        Assert.Contains(Logs, l => l.StartsWith("FB.Mobile.AppInvite (stand-in): link https://fb.me/"));

        // The friend joins with the code from the Facebook lobby.
        b.Send("call MenuMultiplayer.FBOnlineButtonPressed", "wait 1", "call MenuMultiplayer.OpenJoinRoomFBPanel",
            "call MenuMultiplayer.GetRoomID " + room, "call MenuMultiplayer.JoinRoomFB");
        Pump(() => PhotonNetwork.playerList.Length == 2, 20);
        server.WaitLine("joined room '" + room + "' as actor 2 ('Bo Kim')");
        // The list is numbered in join order: the host first, the friend second.
        Pump(() => b.Show() is var s && s.Text("PlayerName0") == "1. Ann Lee" && s.Text("PlayerName1") == "2. Bo Kim", 10);

        // The code shared through Android's share sheet (the Android stand-in logs the intent).
        Do("call MenuMultiplayer.ShareRoomID");
        Assert.Contains(Logs, l => l.Contains("putExtra") && l.Contains("Let's play pickle cards. Join my room. Room ID: " + room));
    }

    /// <summary>
    /// Wraps System.Environment by full name because this static method shadows the type inside the
    /// class.
    /// </summary>
    static void Environment(string name, string value) => System.Environment.SetEnvironmentVariable(name, value);
}
