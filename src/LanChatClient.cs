using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Sends outbursts to the LAN host's chat server and hands each received one to
/// InGameInvitesManaget. The sender is this player's IP, which PlayerUI matches to a seat.
/// </summary>
public class LanChatClient : MonoBehaviour
{
    NetworkClient client;

    public void ConnectToServer(string serverIp)
    {
        client = new NetworkClient();
        client.RegisterHandler(LanChatServer.OUTBURST_MESSAGE, OnOutburst);
        client.Connect(serverIp, LanChatServer.CHAT_PORT);
    }

    /// <summary>
    /// Sent as "ip:message"; an IPv4 address holds no ':', so the first one splits the two.
    /// </summary>
    public void SendOutburst(string message)
    {
        client.Send(LanChatServer.OUTBURST_MESSAGE, new StringMessage { value = Network.player.ipAddress + ":" + message });
    }

    void OnOutburst(NetworkMessage message)
    {
        string value = message.ReadMessage<StringMessage>().value;
        int split = value.IndexOf(':');
        InGameInvitesManaget.Instance.OnOutburstRecieved(value.Substring(0, split), value.Substring(split + 1));
    }
}
