using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public class UNETChat : Chat
{
    // Message id used for chat messages
    const short chatMessage = 131;

    private void Start()
    {
        /// Make sure all players can send and receive the message. Remember that
        /// NetworkServer is not a NetworkClient, so without this the server won't
        /// process the message.
        if (NetworkServer.active)
        {
            NetworkServer.RegisterHandler(chatMessage, ServerReceiveMessage);
        }

        // Every instance, including the host, registers a client handler for displaying messages.
        NetworkManager.singleton.client.RegisterHandler(chatMessage, ReceiveMessage);
    }

    void ReceiveMessage(NetworkMessage message)
    {
        /// Display any messages incoming
        AddMessage(message.ReadMessage<StringMessage>().value);
    }

    /// <summary>
    /// Message is received on the server and then sent to everyone
    /// </summary>
    void ServerReceiveMessage(NetworkMessage message)
    {
        /// Prefix the message with the sender's connection id
        StringMessage msg = new StringMessage();
        // For example, connection 2 sending "hi" is broadcast as "2: hi".
        msg.value = message.conn.connectionId + ": " + message.ReadMessage<StringMessage>().value;

        /// Send the message to all clients
        NetworkServer.SendToAll(chatMessage, msg);
    }

    public override void SendMessage(InputField input)
    {
        /// Send the text to the server
        StringMessage msg = new StringMessage();
        msg.value = input.text;

        // The sender only sees its own line when the server echoes it back, because nothing is
        // added locally.
        NetworkManager.singleton.client.Send(chatMessage, msg);
    }
}
