using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Facebook sign-in and sharing through the Facebook stand-in, driven by FB_USER and FB_PICTURE_URL.</summary>
public class FacebookTests : EngineTest
{
    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("FB_USER", null);
        Environment.SetEnvironmentVariable("FB_PICTURE_URL", null);
        // Signs the Facebook stand-in out (a login without FB_USER is cancelled).
        Facebook.Unity.FB.LogInWithReadPermissions();
        base.Dispose();
    }

    [Fact]
    public void FacebookLoginSavesNameAndPictureOrStaysOnTheLoginPanelWhenCancelled()
    {
        Load(Scenes.Opening);
        // Eleven frames of 0.1 s, because Frames keeps stepping while t is below 1.0999.
        Frames(1.1f);
        Do("call SplashScreen.LoginWithFacebook");
        Assert.Null(Find("Overlay"));
        Assert.NotNull(Find("LoginPanel"));
        Assert.Equal(Scenes.Opening, Engine.SceneName);

        var picture = Path.Combine(DataDir, "picture-source.jpg");
        File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
        Environment.SetEnvironmentVariable("FB_USER", "1001:Ann Lee");
        Environment.SetEnvironmentVariable("FB_PICTURE_URL", "file://" + picture);
        Do("call SplashScreen.LoginWithFacebook");
        WaitFor(() => Engine.SceneName == "MainMenu");
        Frames(0.1f);
        Assert.Equal("Ann Lee", CentralVariables.PLAYER_DATA.Player_name);
        Assert.Equal("1001", CentralVariables.PLAYER_DATA.FacebookId);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(DataDir, "ProfilePic.jpg")));
        Assert.Contains("PlayerName: text 'Ann Lee'", Screen);
    }

    [Fact]
    public void ShareLogsInFirstThenSharesTheLink()
    {
        Environment.SetEnvironmentVariable("FB_USER", "1002:Bo Kim");
        CentralVariables.PLAYER_DATA = new PlayerStats { Player_name = "Bo" };
        Load(Scenes.Opening);
        Load("MainMenu");
        Frames(0.2f);
        Do("call MainMenu.FBShare");
        // FindIndex gives -1 for a missing line, so the check needs both lines to be present and
        // the share line to come after the login line.
        int login = Logs.FindIndex(l => l.StartsWith("FB.LogInWithReadPermissions (stand-in): signed in as 1002"));
        int share = Logs.FindIndex(l => l.StartsWith("FB.ShareLink (stand-in): http://www.cardgame.example"));
        Assert.True(login >= 0 && share > login);
    }
}
