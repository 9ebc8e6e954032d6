/*
 * Keeps a Photon Chat connection alive across scenes and uses it for game invites and in-room
 * chat. Start builds the ChatClient and schedules Connect every two seconds, while Update pumps
 * the client each frame so the IChatClientListener callbacks fire. OnConnected and OnDisconnected
 * set IsConnected and IsTryingToConnect, which Connect and SendInvitation read. Private messages
 * carry invites as JSON and open a popup. Messages on the room channel are forwarded to
 * OnOutburstRecieved.
 */
using ExitGames.Client.Photon.Chat;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameInvitesManaget : MonoBehaviour ,IChatClientListener
{

    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static InGameInvitesManaget Instance;
    public ChatClient chatClient;
    public bool IsConnected;
    private bool InviteSentByMe = false;

    public GameObject InvitePopup;

    private bool IsTryingToConnect;
    public string SubscribedChannel;

    public Action<string, string> OnOutburstRecieved;

    /// <summary>
    /// Message type id under which ServerReceiveMessage broadcasts to LAN clients.
    /// </summary>
    const short chatMessage = 131;

    private void Awake()
    {
        // Persisting the object lets the chat connection and the Accept coroutine survive scene
        // loads.
        DontDestroyOnLoad(this.gameObject);
        if (Instance == null)
        {
            Instance = this;
        }
        // Unloads unused assets every ten seconds, starting ten seconds after wake.
        InvokeRepeating("GC", 10, 10);
    }

    private void GC()
    {
        Resources.UnloadUnusedAssets();
    }


    void Start()
    {
        chatClient = new ChatClient(this, ExitGames.Client.Photon.ConnectionProtocol.Udp);
        InvokeRepeating("Connect", 2, 2);
    }

    private void Update()
    {
        if (chatClient != null)
        {
            // Without this call the client sends and receives nothing and no callback fires.
            chatClient.Service();
        }
    }

    public void Connect()
    {
        // Returns quietly until a player has logged in; the repeating invoke retries every two
        // seconds.
        if (!CentralVariables.PLAYER_LOGGED_IN)
        {
            return;
        }

        try
        {
            if (IsTryingToConnect)
                return;

            if (IsConnected)
                return;

            if (!CanTryToConnect())
                return;

            // The chat user id is the Facebook id when one is set and non-empty, otherwise the
            // player name.
            if (CentralVariables.PLAYER_DATA.FacebookId != null && !CentralVariables.PLAYER_DATA.FacebookId.Equals(string.Empty))
            {
                Debug.Log("Connecting to chat with Facebook");
                IsTryingToConnect = true;
                chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, CentralVariables.PHOTON_VERSION, new AuthenticationValues(CentralVariables.PLAYER_DATA.FacebookId));
            }
            else
            {
                IsTryingToConnect = true;
                Debug.Log("Connecting to chat without Facebook with username: " + CentralVariables.PLAYER_DATA.Player_name);
                chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, CentralVariables.PHOTON_VERSION, new AuthenticationValues(CentralVariables.PLAYER_DATA.Player_name));
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ChatExcption: " + e.ToString());
        }

        // Re-arms the two-second retry if it was cancelled, so each call keeps the loop running.
        if (!IsInvoking("Connect"))
        {
            InvokeRepeating("Connect", 2, 2);

        }

    }
    bool CanTryToConnect()
    {
        // Only idle or disconnecting states allow a new attempt, so repeated invokes can't start a
        // second connection.
        if (chatClient.State == ChatState.Uninitialized || chatClient.State == ChatState.DisconnectingFromNameServer || chatClient.State == ChatState.Disconnected)
        {
            return true;
        }
        return false;
    }

    public void SendInvitation(string clientID, string roomName)
    {
        if (IsConnected)
        {
            Debug.Log("sending invite now");
            InviteSentByMe = true;
            chatClient.SendPrivateMessage(clientID, roomName, false);
        }
        else
        {
            Debug.Log("Chat  was disconnected. Reconnecting before sending invite");
            // The coroutine waits frame by frame until OnConnected sets IsConnected, waits one
            // more frame, then sends the room name as the private message.
            StartCoroutine(ConnectAndSendInvite(clientID, roomName));
        }
    }

    IEnumerator ConnectAndSendInvite(string clientID,string roomName)
    {
        while (!IsConnected)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();

        Debug.Log("Chat  was connected. sending invite now");
        InviteSentByMe = true;
        chatClient.SendPrivateMessage(clientID, roomName, false);
    }

    public void SendOutburst(string message)
    {
        // If the client can't chat in SubscribedChannel, the message is dropped without notice.
        if (chatClient.CanChat && chatClient.CanChatInChannel(SubscribedChannel))
        {
            chatClient.PublishMessage(SubscribedChannel, message, false);
        }
    }
    public void SubscribeToChannel(string channelName)
    {
        Debug.Log("Subscribing to channel: " + channelName);
        chatClient.Subscribe(new[] { channelName }, 0);
    }
    public void UnSubscribeAllChannels()
    {
        Debug.Log("UnSubscribing to all channels: ");
        // Only the channel remembered in SubscribedChannel is left, since OnSubscribed stores just
        // the first channel.
        chatClient.Unsubscribe(new[] { SubscribedChannel });
    }

    public void Accept(string roomName)
    {
        CentralVariables.ROOM_NAME_FROM_FACEBOOK = roomName;
        CentralVariables.CAME_FROM_DEEPLINKING = true;
        StartCoroutine(GotoGameSceneAfterDelay());
    }

    IEnumerator GotoGameSceneAfterDelay()
    {
        // An intermediate scene shows for two seconds before the connection scene loads; the
        // deep-link values set in Accept carry the room name across.
        SceneManager.LoadScene("AcceptingGame");
        yield return new WaitForSeconds(2);
        SceneManager.LoadScene("ConnectionScene");

    }

    public void StartLANChatServer()
    {
        GetComponent<LanChatServer>().StartServer();
    }

    public void SendChatMessage(string message)
    {
        GetComponent<LanChatClient>().SendOutburst(message);
    }

    void ServerReceiveMessage(NetworkMessage message)
    {
        StringMessage msg = new StringMessage();
        // Prefixes the sender's connection id, as in "4: hello", and relays the result to every
        // connected client.
        msg.value = message.conn.connectionId + ": " + message.ReadMessage<StringMessage>().value;
        NetworkServer.SendToAll(chatMessage, msg);
    }

    /// <summary>
    /// Chat callbacks
    /// </summary>

    void IChatClientListener.DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        // Maps Photon debug levels onto Unity's error, warning and plain log calls.
        if (level == ExitGames.Client.Photon.DebugLevel.ERROR)
        {

            Debug.LogError("--> " + message);

        }
        else if (level == ExitGames.Client.Photon.DebugLevel.WARNING)
        {
            Debug.LogWarning("--> " + message);

        }
        else
        {
            Debug.Log("--> " + message);

        }

    }

    void IChatClientListener.OnDisconnected()
    {
       Debug.Log("Chat Disconnected");
        // Clearing both flags lets the next scheduled Connect attempt run.
        IsConnected = false;
        IsTryingToConnect = false;
        try
        {
            if (FindObjectOfType<MenuMultiplayer>())
            {
                // The disconnection popup opens only when a MenuMultiplayer exists and its popup
                // isn't already active; any exception here is ignored.
                if (!FindObjectOfType<MenuMultiplayer>().ServerDisconnectionPopupOnListingLAN.gameObject.activeInHierarchy)
                {
                    FindObjectOfType<MenuMultiplayer>().ShowServerDisconnectionPopup(true);
                }
            }
        }
        catch (System.Exception)
        {

        }
    }

    void IChatClientListener.OnConnected()
    {
        Debug.Log("Chat Connected");
        // Leaves the previous channel before joining the channel named after the current Photon
        // room, if there is one.
        UnSubscribeAllChannels();
        if(PhotonNetwork.room !=null)
        {
            SubscribeToChannel(PhotonNetwork.room.Name);
        }
        
        IsTryingToConnect = false;
        IsConnected = true;
        chatClient.SetOnlineStatus(ChatUserStatus.Online);
    }

    void IChatClientListener.OnChatStateChange(ChatState state)
    {
        Debug.Log("OnChatStateChange: " + state.ToString());
    }

    void IChatClientListener.OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        for(int i=0;i<senders.Length;i++)
        {
            Debug.Log("Sender: "+ senders[i] + " message: " + messages[i]);
            // Senders and messages are parallel arrays, paired by index.
            OnOutburstRecieved(senders[i],messages[i].ToString());
        }

    }

    void IChatClientListener.OnPrivateMessage(string sender, object message, string channelName)
    {
        // Invites are ignored while joining through a deep link or once a game has started.
        if (CentralVariables.CAME_FROM_DEEPLINKING)
            return;
        if (CentralVariables.IS_GAME_STARTED)
            return;
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1f);
        Debug.Log("InviteSentByMe: " + InviteSentByMe);
            // No popup is created when the sender is the local Facebook id.
            if (!sender.Equals(CentralVariables.PLAYER_DATA.FacebookId))
            {
                GameObject invitePopup = Instantiate(InvitePopup, GameObject.FindObjectOfType<Canvas>().transform);
                invitePopup.transform.localScale = Vector3.one;
                
                    // The message text is parsed as JSON; roomID becomes the popup's room and
                    // inviteMessage its text.
                    PhotonInvite receivedData = JsonConvert.DeserializeObject<PhotonInvite>(message.ToString());
                    invitePopup.GetComponent<InvitePopup>().roomName = receivedData.roomID;
                    invitePopup.GetComponent<InvitePopup>().invitationText.text =  receivedData.inviteMessage;
            }
            InviteSentByMe = false;
    }

    void IChatClientListener.OnSubscribed(string[] channels, bool[] results)
    {
        if(channels.Length>0)
        {
            // Only the first channel is remembered; later sends and unsubscribes use it.
            SubscribedChannel = channels[0];
        }
        for(int i=0;i<channels.Length;i++)
        {
            Debug.Log("Subscribed to channel: " + channels[i]);
        }
    }

    void IChatClientListener.OnUnsubscribed(string[] channels)
    {
        SubscribedChannel = string.Empty;
        for(int i=0;i<channels.Length;i++)
        {
            Debug.Log("UNSubscribed to channel: " + channels[i]);
        }

    }

    void IChatClientListener.OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }
}

/// <summary>
/// Shape of the JSON invite payload, matched to its keys by field name.
/// </summary>
public class PhotonInvite
{
    public string SenderName;
    public string roomID;
    public string inviteMessage;
}
