using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>The UNET chat window: this process hosts on the default LAN_IP (127.0.0.1); a start of
/// Host.dll at another address joins it at "localhost".</summary>
public class UnetChatTests : EngineTest
{
    [Fact]
    public void LinesFromTheClientAndTheHostShowInBothWindowsAfterTheSendersConnectionId()
    {
        var lanIp = Environment.GetEnvironmentVariable("LAN_IP");
        Environment.SetEnvironmentVariable("LAN_IP", null);
        using var client = new ChatStart("127.0.0.64");
        try
        {
            Do("add LANManager");
            Do("call LANManager.StartHost");
            Do("add UNETChat");
            var chat = UnityEngine.Object.FindObjectOfType<UNETChat>().chatText;
            // The host's own client is the server's first connection, the other start its second.
            client.Send("add LANManager", "call LANManager.StartClient", "add UNETChat", "wait 1", "call UNETChat.SendMessage Hi");
            WaitFor(() => chat.text == "2: Hi\n", 20);
            Do("call UNETChat.SendMessage Hello there");
            WaitFor(() => chat.text == "2: Hi\n1: Hello there\n");
            client.Until(s => s.Text("UNETChat/chatText") == "2: Hi\n1: Hello there\n", 10);
        }
        finally
        {
            Environment.SetEnvironmentVariable("LAN_IP", lanIp);
        }
    }

    /// <summary>A start at its own LAN_IP and data folder, on the opening scene.</summary>
    sealed class ChatStart : GameStart
    {
        public ChatStart(string ip) : this(ip, Path.Combine(Path.GetTempPath(), "cardgame-tests", Guid.NewGuid().ToString("N"))) { }

        ChatStart(string ip, string dataDir) : base(dataDir, new Dictionary<string, string>
        {
            ["LAN_IP"] = ip,
            ["UNITY_DATA_DIR"] = dataDir,
            ["PHOTON_SERVER"] = "127.0.0.1:9",
        })
        {
        }
    }
}
