// Stand-in for PUN classic 1.x's PhotonNetwork (Photon Unity Networking), not the real SDK: talks
// to the loopback PhotonServer (stubs/PhotonServer) at the host in the setting PHOTON_SERVER
// (default 127.0.0.1) and PhotonServerSettings.ServerPort, or at "host:port" when the setting
// names a port. A reader thread only queues what arrives; the engine's frame loop (Engine.Frame)
// applies it and sends PUN's callbacks by name to every active MonoBehaviour (Engine.Broadcast),
// as PUN does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class PhotonNetwork
{
    enum State
    {
        Disconnected,
        Connecting,
        Authenticating,
        JoinedLobby,
        Joining,
        Joined
    }

    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static NetworkingPeer networkingPeer = new NetworkingPeer();
    public static AuthenticationValues AuthValues;
    public static float BackgroundTimeout = 60f;
    public static int MaxResendsBeforeDisconnect = 5;
    /// <summary>
    /// Nothing in this stub reads automaticallySyncScene; in PUN, when it is set,
    /// PhotonNetwork.LoadLevel on the master client makes the room's other clients load the same
    /// scene.
    /// </summary>
    public static bool automaticallySyncScene;

    /// <summary>As PUN's default: after connecting, the client joins the lobby (OnJoinedLobby)
    /// instead of reporting OnConnectedToMaster.</summary>
    internal static bool autoJoinLobby = true;

    static State state = State.Disconnected;
    static WireChannel channel;
    static string serverAddress = string.Empty;
    static string gameVersion;
    static int onlineCount;
    static Room currentRoom;
    static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
    static PhotonPlayer[] players = new PhotonPlayer[0];
    static PhotonPlayer[] others = new PhotonPlayer[0];
    /// <summary>What the reader threads and connect attempts hand to the frame loop.</summary>
    static readonly ConcurrentQueue<(WireChannel from, object attempt, JObject msg)> inbox = new ConcurrentQueue<(WireChannel, object, JObject)>();
    /// <summary>The connect attempt under way, if any.</summary>
    static object connecting;

    #region state

    /// <summary>True while a connection to the server stands (also while joining a room).</summary>
    public static bool connected
    {
        get { return state == State.Authenticating || state == State.JoinedLobby || state == State.Joining || state == State.Joined; }
    }

    /// <summary>True when connected and no room operation is under way (in the lobby or in a room).</summary>
    public static bool connectedAndReady
    {
        get { return state == State.JoinedLobby || state == State.Joined; }
    }

    public static string ServerAddress
    {
        get { return serverAddress; }
    }

    /// <summary>Players connected to the server, as it last reported.</summary>
    public static int countOfPlayers
    {
        get { return onlineCount; }
    }

    /// <summary>The local player; its ID is -1 outside a room.</summary>
    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static string playerName
    {
        get { return localPlayer.NickName; }
        set { localPlayer.NickName = value; }
    }

    /// <summary>The room joined, or null.</summary>
    public static Room room
    {
        get { return state == State.Joined ? currentRoom : null; }
    }

    /// <summary>The players of the room in join order: one shared array, rebuilt when players change.</summary>
    public static PhotonPlayer[] playerList
    {
        get { return players; }
    }

    public static PhotonPlayer[] otherPlayers
    {
        get { return others; }
    }

    public static bool isMasterClient
    {
        get { return IsMaster(localPlayer); }
    }

    public static PhotonPlayer masterClient
    {
        get { return room == null ? null : currentRoom.Find(currentRoom.masterId); }
    }

    internal static bool IsMaster(PhotonPlayer p)
    {
        return room != null && p != null && p.ID == currentRoom.masterId && currentRoom.players.Contains(p);
    }

    #endregion

    #region operations

    /// <summary>Starts connecting; OnJoinedLobby (or OnFailedToConnectToPhoton) follows in a later frame.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + state);
            return false;
        }
        Hook();
        PhotonNetwork.gameVersion = gameVersion;
        ServerEndPoint(out string host, out int port);
        serverAddress = host + ":" + port;
        state = State.Connecting;
        var attempt = new object();
        connecting = attempt;
        Task.Run(() =>
        {
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(host, port);
            }
            catch (Exception e)
            {
                tcp.Dispose();
                inbox.Enqueue((null, attempt, new JObject { ["op"] = "#connectfailed", ["reason"] = e.Message }));
                return;
            }
            inbox.Enqueue((new WireChannel(tcp), attempt, Wire.Msg("#open")));
        });
        return true;
    }

    /// <summary>The server to reach: the setting PHOTON_SERVER, "host" or "host:port" (default
    /// 127.0.0.1); a port given there takes the place of PhotonServerSettings.ServerPort.</summary>
    internal static void ServerEndPoint(out string host, out int port)
    {
        host = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (string.IsNullOrEmpty(host)) host = "127.0.0.1";
        port = PhotonServerSettings.ServerPort;
        int colon = host.LastIndexOf(':');
        if (colon > 0 && int.TryParse(host.Substring(colon + 1), out int given))
        {
            port = given;
            host = host.Substring(0, colon);
        }
    }

    /// <summary>Leaves the room and the server at once; OnDisconnectedFromPhoton follows from the frame loop.</summary>
    public static void Disconnect()
    {
        if (state == State.Disconnected) return;
        var ch = channel;
        channel = null;
        connecting = null;
        state = State.Disconnected;
        ClearRoom();
        ch?.Close();
        inbox.Enqueue((null, null, Wire.Msg("#disconnected")));
    }

    /// <summary>
    /// Here typedLobby and expectedUsers are ignored, and of roomOptions only MaxPlayers, IsOpen,
    /// IsVisible and CustomRoomProperties reach the server. In PUN, typedLobby chooses the lobby
    /// that lists the room, expectedUsers reserves slots for those user IDs, and PublishUserId and
    /// CleanupCacheOnLeave also take effect.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
    {
        if (!ReadyFor("CreateRoom")) return false;
        roomOptions = roomOptions ?? new RoomOptions();
        var msg = Wire.Msg("create");
        msg["room"] = roomName;
        msg["max"] = (int)roomOptions.MaxPlayers;
        msg["open"] = roomOptions.IsOpen;
        msg["visible"] = roomOptions.IsVisible;
        msg["props"] = Wire.Encode(Wire.StringKeys(roomOptions.CustomRoomProperties));
        return StartJoin(msg);
    }

    public static bool JoinRoom(string roomName)
    {
        if (!ReadyFor("JoinRoom")) return false;
        var msg = Wire.Msg("join");
        msg["room"] = roomName;
        return StartJoin(msg);
    }

    public static bool JoinRandomRoom()
    {
        if (!ReadyFor("JoinRandomRoom")) return false;
        return StartJoin(Wire.Msg("random"));
    }

    /// <summary>Asks the server to make that player the master; OnMasterClientSwitched follows everywhere.</summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (room == null || masterClientPlayer == null) return false;
        var msg = Wire.Msg("setmaster");
        msg["actor"] = masterClientPlayer.ID;
        channel?.Send(msg);
        return true;
    }

    /// <summary>
    /// A null table changes nothing in this stub, unlike PUN, where null removes every custom
    /// property of the local player.
    /// </summary>
    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        localPlayer.SetCustomProperties(customProperties);
    }

    static bool ReadyFor(string operation)
    {
        if (state == State.JoinedLobby) return true;
        Debug.LogError(operation + " failed. Client is not in the lobby or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static bool StartJoin(JObject msg)
    {
        msg["nick"] = localPlayer.NickName;
        msg["pprops"] = Wire.Encode(Wire.StringKeys(localPlayer.CustomProperties));
        state = State.Joining;
        channel.Send(msg);
        return true;
    }

    #endregion

    #region sending from rooms, players and views

    internal static void SendRoomUpdate(Room r, Hashtable changes, bool? open)
    {
        if (r == null || r != room) return;
        var msg = Wire.Msg("setroom");
        if (changes != null) msg["props"] = Wire.Encode(changes);
        if (open.HasValue) msg["open"] = open.Value;
        channel?.Send(msg);
    }

    internal static void SendPlayerProperties(PhotonPlayer p, Hashtable changes)
    {
        if (room == null || !currentRoom.players.Contains(p)) return;
        var msg = Wire.Msg("setplayer");
        msg["actor"] = p.ID;
        msg["props"] = Wire.Encode(changes);
        channel?.Send(msg);
    }

    /// <summary>
    /// Only All, Others and MasterClient exist as targets here, and nothing is buffered for players
    /// who join later, unlike PUN's buffered targets, which keep the call on the server for them.
    /// </summary>
    internal static void SendRpc(PhotonView view, string method, PhotonTargets? target, PhotonPlayer targetPlayer, object[] args)
    {
        bool runHere;
        string to = null;
        int toActor = 0;
        if (targetPlayer != null)
        {
            runHere = targetPlayer == localPlayer || (room != null && targetPlayer.ID == localPlayer.ID);
            if (!runHere) toActor = targetPlayer.ID;
        }
        else if (target == PhotonTargets.All)
        {
            runHere = true;
            to = "others";
        }
        else if (target == PhotonTargets.Others)
        {
            runHere = false;
            to = "others";
        }
        else
        {
            runHere = isMasterClient;
            if (!runHere) to = "master";
        }

        if (to != null || toActor != 0)
        {
            if (room == null)
            {
                Debug.LogWarning("RPC \"" + method + "\" can only reach others in a room; it runs here only, if at all.");
            }
            else
            {
                var msg = Wire.Msg("rpc");
                msg["view"] = view.viewID;
                msg["method"] = method;
                msg["args"] = Wire.Encode(args);
                if (to != null) msg["to"] = to;
                else msg["to"] = toActor;
                channel?.Send(msg);
            }
        }
        if (runHere) view.Execute(method, args, false);
    }

    #endregion

    #region frame loop

    static void Hook()
    {
        Engine.Frame -= Pump;
        Engine.Frame += Pump;
    }

    /// <summary>Applies what arrived since the last frame and sends the callbacks.</summary>
    static void Pump()
    {
        while (inbox.TryDequeue(out var item))
        {
            try
            {
                Apply(item.from, item.attempt, item.msg);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    static void Apply(WireChannel from, object attempt, JObject msg)
    {
        string op = (string)msg["op"];
        switch (op)
        {
            case "#disconnected":
                Engine.Broadcast("OnDisconnectedFromPhoton");
                return;
            case "#connectfailed":
                if (attempt == null || attempt != connecting) return;
                connecting = null;
                state = State.Disconnected;
                Debug.LogWarning("Connect to Photon server " + serverAddress + " failed: " + (string)msg["reason"]);
                Engine.Broadcast("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                Engine.Broadcast("OnDisconnectedFromPhoton");
                return;
            case "#open":
                if (attempt == null || attempt != connecting || state != State.Connecting)
                {
                    from.Abort();
                    return;
                }
                connecting = null;
                channel = from;
                state = State.Authenticating;
                from.Start(m => inbox.Enqueue((from, null, m)), reason => inbox.Enqueue((from, null, new JObject { ["op"] = "#closed", ["reason"] = reason })));
                var hello = Wire.Msg("hello");
                hello["kind"] = "pun";
                hello["version"] = gameVersion;
                hello["nick"] = localPlayer.NickName;
                hello["user"] = AuthValues?.UserId;
                hello["auth"] = (AuthValues?.AuthType ?? CustomAuthenticationType.None).ToString();
                var parameters = new JObject();
                if (AuthValues != null)
                    foreach (var kv in AuthValues.AuthParameters) parameters[kv.Key] = kv.Value;
                hello["params"] = parameters;
                from.Send(hello);
                return;
        }

        if (from == null || from != channel) return;

        switch (op)
        {
            case "#closed":
                channel = null;
                state = State.Disconnected;
                ClearRoom();
                Debug.LogWarning("Photon server connection ended: " + (string)msg["reason"]);
                Engine.Broadcast("OnConnectionFail", DisconnectCause.DisconnectByServer);
                Engine.Broadcast("OnDisconnectedFromPhoton");
                return;
            case "welcome":
                if (state != State.Authenticating) return;
                onlineCount = (int)msg["online"];
                state = State.JoinedLobby;
                if (autoJoinLobby) Engine.Broadcast("OnJoinedLobby");
                else Engine.Broadcast("OnConnectedToMaster");
                return;
            case "stats":
                onlineCount = (int)msg["online"];
                return;
            case "lobby":
                // No room list is kept here: the callback arrives without the rooms, whereas in
                // PUN it comes with the current list readable through GetRoomList().
                if (state == State.JoinedLobby && autoJoinLobby) Engine.Broadcast("OnReceivedRoomListUpdate");
                return;
            case "joined":
                Joined(msg);
                return;
            case "fail":
                Failed(msg);
                return;
            case "left":
                ClearRoom();
                state = State.JoinedLobby;
                Engine.Broadcast("OnLeftRoom");
                return;
        }

        if (state != State.Joined) return;
        switch (op)
        {
            case "enter":
            {
                var p = MakePlayer((JObject)msg["player"]);
                currentRoom.players.RemoveAll(x => x.ID == p.ID);
                currentRoom.players.Add(p);
                RebuildLists();
                Engine.Broadcast("OnPhotonPlayerConnected", p);
                return;
            }
            case "leave":
            {
                int actor = (int)msg["actor"];
                var p = currentRoom.Find(actor);
                if (p == null) return;
                int oldMaster = currentRoom.masterId;
                p.wasMasterWhenLeft = oldMaster == actor;
                p.hasLeft = true;
                currentRoom.players.Remove(p);
                currentRoom.masterId = (int)msg["master"];
                RebuildLists();
                // As PUN does: the new master is announced before the player's leaving.
                if (currentRoom.masterId != oldMaster)
                    Engine.Broadcast("OnMasterClientSwitched", masterClient);
                Engine.Broadcast("OnPhotonPlayerDisconnected", p);
                return;
            }
            case "master":
            {
                int actor = (int)msg["actor"];
                if (actor == currentRoom.masterId) return;
                currentRoom.masterId = actor;
                Engine.Broadcast("OnMasterClientSwitched", masterClient);
                return;
            }
            case "roomprops":
            {
                if (msg["open"] != null) currentRoom.isOpen = (bool)msg["open"];
                if (msg["visible"] != null) currentRoom.isVisible = (bool)msg["visible"];
                if (msg["props"] != null)
                {
                    var changes = Wire.DecodeTable(msg["props"]);
                    Wire.Merge(currentRoom.CustomProperties, changes);
                    Engine.Broadcast("OnPhotonCustomRoomPropertiesChanged", changes);
                }
                return;
            }
            case "playerprops":
            {
                var p = currentRoom.Find((int)msg["actor"]);
                if (p == null) return;
                var changes = Wire.DecodeTable(msg["props"]);
                Wire.Merge(p.CustomProperties, changes);
                Engine.Broadcast("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { p, changes } });
                return;
            }
            case "rpc":
            {
                int viewId = (int)msg["view"];
                string method = (string)msg["method"];
                var args = Wire.Decode(msg["args"]) as object[] ?? new object[0];
                var view = PhotonView.Find(viewId);
                if (view == null)
                {
                    Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + viewId + " but this PhotonView does not exist!");
                    return;
                }
                view.Execute(method, args, true);
                return;
            }
        }
    }

    static void Joined(JObject msg)
    {
        if (state != State.Joining) return;
        var r = new Room((string)msg["room"])
        {
            maxPlayers = (int)msg["max"],
            isOpen = (bool)msg["open"],
            isVisible = (bool)msg["visible"],
            masterId = (int)msg["master"]
        };
        Wire.Merge(r.CustomProperties, Wire.DecodeTable(msg["props"]));
        int me = (int)msg["actor"];
        localPlayer.actorId = me;
        foreach (JObject entry in (JArray)msg["players"])
        {
            if ((int)entry["id"] == me)
            {
                Wire.Merge(localPlayer.CustomProperties, Wire.DecodeTable(entry["props"]));
                r.players.Add(localPlayer);
            }
            else
            {
                r.players.Add(MakePlayer(entry));
            }
        }
        currentRoom = r;
        state = State.Joined;
        RebuildLists();
        if ((bool)msg["created"]) Engine.Broadcast("OnCreatedRoom");
        Engine.Broadcast("OnJoinedRoom");
    }

    static void Failed(JObject msg)
    {
        if (state != State.Joining) return;
        state = State.JoinedLobby;
        var codeAndMsg = new object[] { (short)(int)msg["code"], (string)msg["msg"] };
        string of = (string)msg["of"];
        string callback = of == "create" ? "OnPhotonCreateRoomFailed" : of == "random" ? "OnPhotonRandomJoinFailed" : "OnPhotonJoinRoomFailed";
        Debug.LogWarning(callback + ": " + codeAndMsg[0] + " " + codeAndMsg[1]);
        Engine.Broadcast(callback, new object[] { codeAndMsg });
    }

    static PhotonPlayer MakePlayer(JObject entry)
    {
        var p = new PhotonPlayer(false, (int)entry["id"], (string)entry["nick"]);
        Wire.Merge(p.CustomProperties, Wire.DecodeTable(entry["props"]));
        return p;
    }

    static void ClearRoom()
    {
        if (currentRoom != null)
            foreach (var p in currentRoom.players)
                if (p != localPlayer)
                {
                    p.wasMasterWhenLeft = p.ID == currentRoom.masterId;
                    p.hasLeft = true;
                }
        currentRoom = null;
        localPlayer.actorId = -1;
        RebuildLists();
    }

    static void RebuildLists()
    {
        if (currentRoom == null)
        {
            players = new PhotonPlayer[0];
            others = new PhotonPlayer[0];
            return;
        }
        players = currentRoom.players.ToArray();
        others = currentRoom.players.Where(p => p != localPlayer).ToArray();
    }

    #endregion
}
