using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Chat server of a LAN host, on its own port beside the game's: every outburst a client sends is
/// passed on to every client, the sender included.
/// </summary>
public class LanChatServer : MonoBehaviour
{
    public const int CHAT_PORT = 25001;
    public const short OUTBURST_MESSAGE = 132;

    public void StartServer()
    {
        NetworkServer.Listen(CHAT_PORT);
        NetworkServer.RegisterHandler(OUTBURST_MESSAGE, message =>
            NetworkServer.SendToAll(OUTBURST_MESSAGE, message.ReadMessage<StringMessage>()));
    }
}
