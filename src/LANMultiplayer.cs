/*
 * Implements the LAN side of MultiplayerAPI using Unity's legacy Network API and NetworkDiscovery
 * broadcasts. A host starts discovery as a server, opens a Network server, then starts the LAN
 * chat server and connects its own chat client. A client starts discovery as a client, and a
 * coroutine checks the received broadcasts once a second, connecting to the first host that
 * accepts. Results and Unity network messages are passed to listeners through the base class's
 * Raise methods.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;

public class LANMultiplayer : MultiplayerAPI
{

    public override int Connections
    {
        get
        {
            return Network.connections.Length;
        }
    }

    public override NetworkPlayer UnetPlayers
    {
        get
        {
            return Network.player;
        }
    }

    #region PRIVATE_METHODS
    private IEnumerator pollHosts(NetworkDiscovery networkDiscovery)
    {
        bool isConnectedToLanHost = false;
        // Ten tries, one second apart, give about ten seconds before giving up.
        int triesToFindServer = 10;

        while (!isConnectedToLanHost && triesToFindServer > 0)
        {
            // The wait comes first, so broadcasts have a second to arrive before the first check.
            yield return new WaitForSeconds(1f);
            triesToFindServer--;

            Debug.Log("trying to find server :" + triesToFindServer);

            foreach (string item in networkDiscovery.broadcastsReceived.Keys)
            {
                Debug.Log("Found server : " + item);

                string[] serverItem = item.Split(':');
                // The key is the sender's address; only the text after the last colon is kept, so
                // an IPv4-mapped form is reduced to its IPv4 part.
                string ipAddress = serverItem[serverItem.Length - 1];
                Debug.Log("ServerIPAddress: " + ipAddress);
                // The port is fixed at 25000, and the host comes from the broadcast rather than
                // from Connect's arguments.
                NetworkConnectionError error = Network.Connect(ipAddress, 25000);

                // The received broadcasts are tried in turn until one host is connected to.
                if (error == NetworkConnectionError.NoError)
                {
                    isConnectedToLanHost = true;
                    InGameInvitesManaget.Instance.gameObject.GetComponent<LanChatClient>().ConnectToServer(ipAddress);
                    break;
                }
            }
        }
        // Reached only when every try ran out without a connection; a success on the last try sets
        // the flag and skips the error.
        if (triesToFindServer <= 0 && !isConnectedToLanHost)
        {
            Debug.Log("no server found");
            networkDiscovery.StopBroadcast();
            RaiseOnServerConnectionError(NetworkConnectionError.ConnectionFailed);
        }
    }
    #endregion


    #region PUBLIC_METHODS
    public override void Connect(string ip, int port)
    {
        // A NetworkDiscovery component must exist in the scene; FindObjectOfType gives null
        // otherwise.
        NetworkDiscovery networkDiscovery = FindObjectOfType<NetworkDiscovery>();
        networkDiscovery.Initialize();
        networkDiscovery.StartAsClient();

        networkDiscovery.broadcastData = Network.player.ipAddress.ToString();
        // Connect returns at once, and the result comes later from the coroutine or from Unity's
        // connection messages.
        StartCoroutine(pollHosts(networkDiscovery));
    }

    public override void Disconnect()
    {
        Network.Disconnect();
    }

    /// <summary>
    /// Unity message sent when a client connection attempt fails.
    /// </summary>
    private void OnFailedToConnect(NetworkConnectionError error)
    {
        RaiseOnServerConnectionError(error);
    }

    public override void StartLANServer(int connections, int listenPort, bool useNat)
    {

        NetworkDiscovery networkDiscovery = FindObjectOfType<NetworkDiscovery>();
        networkDiscovery.Initialize();
        networkDiscovery.StartAsServer();
        
        //initiates server

        NetworkConnectionError error = Network.InitializeServer(connections, listenPort, false);

        // On a server error, listeners are told and no chat server is started.
        if (error != NetworkConnectionError.NoError)
        {
            RaiseOnServerConnectionError(error);
        }
        else
        {
            InGameInvitesManaget.Instance.StartLANChatServer();
            // The host joins its own chat server at its own address, the same way a client does
            // after discovery.
            InGameInvitesManaget.Instance.gameObject.GetComponent<LanChatClient>().ConnectToServer(Network.player.ipAddress);
        }
    }

    public override void StopLANServer()
    {
        NetworkDiscovery networkDiscovery = FindObjectOfType<NetworkDiscovery>();
        // Only discovery broadcasting stops here; the Network server started earlier is not shut
        // down by this call.
        networkDiscovery.StopBroadcast();
    }
    #endregion

    #region MONO_BEHAVIOUR
    /// <summary>
    /// This function is called when the server is successfully initialized.
    /// </summary>
    protected virtual void OnServerInitialized()
    {
        // Unity message forwarded as the LAN server-ready event.
        RaiseOnLANServerInitialized();
    }

    /// <summary>
    /// This function is called when Disconnecting from a server with Network.Disconnect.
    /// </summary>
    protected virtual void OnDisconnectedFromServer()
    {
        RaiseOnServerDisconnected();
    }

    /// <summary>
    /// This function is called when a player disconnects from the server.
    /// </summary>
    /// <param name="player"></param>
    protected virtual void OnPlayerDisconnected(NetworkPlayer player)
    {
        // The player argument is not passed on; listeners get only the event.
        RaiseOnPlayerDisconnectedFromLAN();
    }

    /// <summary>
    /// This function is called when a connection has been established to a server.
    /// </summary>
    protected virtual void OnConnectedToServer()
    {
        RaiseOnConnectedToLANServer();
    }

    protected virtual void OnClientDisconnected()
    {
        Debug.Log("Client Disconnected");
    }
    #endregion
}
