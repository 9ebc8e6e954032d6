/*
 * Runs Photon matchmaking. The public methods connect using the nickname from CentralVariables and
 * create or join rooms. The PunBehaviour callbacks pass each result on to
 * MultiplayerManager.multiplayerAPI as a Raise event. All three room-creation paths build the same
 * RoomOptions and differ only in where the name comes from and in visibility. A failed random join
 * falls back to creating a room with a generated name. Disconnect state is shared with other code
 * through CentralVariables flags.
 */
using Photon;
using UnityEngine;

/*
 * This class is used for handling callbacks for all actions related to matchmaking.
 */
public class ConnectManagerPhoton : PunBehaviour
{
    #region PUBLIC_MEMBER_VARIABLES
    #endregion


    #region PRIVATE_MEMBER_VARIABLES

    private photonMultiplayer photonMultiplayer;
    private int Counter;

	#endregion

    private void Start()
    {
        Counter = 0;
    }

	#region PUBLIC_METHODS

    public PhotonPlayer [] GetPhotonPlayers(){
        return PhotonNetwork.playerList;
    }

    public int GetPlayerCount()
    {
        // Call only while in a room, since the count is read from the current room.
        return PhotonNetwork.room.PlayerCount;
    }

	public Room GetRoom(){
		return PhotonNetwork.room;
	}
    //we try to connect to photon without authenticating any user
    public void ConnectAndAuthenticate()
    {
        // A fresh AuthenticationValues lets the connection carry an auth object even though no
        // user credentials are set.
        if (PhotonNetwork.AuthValues == null) //if AuthValues is null, create a new one
        {
            PhotonNetwork.AuthValues = new AuthenticationValues();
        }
        // Only an exact empty string falls back to "Unknown"; a null nickname does not equal
        // string.Empty and goes to the else branch.
        if (CentralVariables.PLAYERS_NICK == string.Empty)
        {
            PhotonNetwork.playerName = "Unknown";
        }
        else
        {
            PhotonNetwork.playerName = CentralVariables.PLAYERS_NICK;
        }
        // With scene sync on, clients in a room load the scene the master client loads;
        // OnJoinedLobby later turns this back off.
        PhotonNetwork.automaticallySyncScene = true;
        // The version string is passed to Photon, which keeps players on different version strings
        // from matching each other.
        PhotonNetwork.ConnectUsingSettings(CentralVariables.PHOTON_VERSION);
    }

    public void CreatePrivateRoom()
    {
        RoomOptions newRoomOptions = new RoomOptions();
        Debug.Log("MAX_PLAYERS:" + CentralVariables.MAX_PLAYERS);
        Debug.Log ("ROOM_NAME:" + CentralVariables.ROOM_NAME);
        // Convert.ToByte throws if MAX_PLAYERS does not fit in a byte, for example 300 or -1, so
        // no room is created.
        newRoomOptions.MaxPlayers = System.Convert.ToByte(CentralVariables.MAX_PLAYERS);
        // A visible room is listed in the lobby and can be picked by JoinRandomRoom.
        newRoomOptions.IsVisible = true;
        newRoomOptions.PublishUserId = true;
        newRoomOptions.IsOpen = true;
        newRoomOptions.CleanupCacheOnLeave = true;
        //CustomRoomProperties has to be new instead of null bcz it will cause a crash upon dequeuing a message.
        newRoomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
        // On success the creator joins the room as well, so OnCreatedRoom and then OnJoinedRoom
        // follow.
        PhotonNetwork.CreateRoom(CentralVariables.ROOM_NAME, newRoomOptions, TypedLobby.Default, null);
    }

    public void CreateFacebookPrivateRoom()
    {
        // The flag is set before creation is requested, so listeners of the later join events can
        // already read it.
        CentralVariables.IS_ROOM_CREATED_VIA_FACEBOOK = true;
        Debug.Log("MAX_PLAYERS:" + CentralVariables.MAX_PLAYERS);
        Debug.Log("ROOM_NAME:" + CentralVariables.ROOM_NAME);
        RoomOptions newRoomOptions = new RoomOptions();
        newRoomOptions.MaxPlayers = System.Convert.ToByte(CentralVariables.MAX_PLAYERS);
        // A hidden room is left out of lobby listings and random joins and can only be joined by
        // its exact name.
        newRoomOptions.IsVisible = false;
        newRoomOptions.PublishUserId = true;
        newRoomOptions.IsOpen = true;
        newRoomOptions.CleanupCacheOnLeave = true;
        //CustomRoomProperties has to be new instead of null bcz it will cause a crash upon dequeuing a message.
        newRoomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
        PhotonNetwork.CreateRoom(CentralVariables.ROOM_NAME, newRoomOptions, TypedLobby.Default, null);
    }

    public void JoinPrivateRoom()
    {
        // A failure to join by name arrives in OnPhotonJoinRoomFailed.
        PhotonNetwork.JoinRoom(CentralVariables.ROOM_NAME);
    }

    public void CreatePublicRoom()
    {
        CreateNewRoom();
    }

    public void JoinPublicRoom()
    {
        // If no open, visible room has space, OnPhotonRandomJoinFailed fires, and that handler
        // creates a new room.
        PhotonNetwork.JoinRandomRoom();
    }

    public void JoinPrivateRoomWithName(string roomName)
    {
        PhotonNetwork.JoinRoom(roomName);
    }
	#endregion

	#region PHOTON_CALLBACKS
	public override void OnConnectedToMaster()
    {
        Debug.Log("[ OnConnectedToMaster ]");
    }

    public override void OnJoinedLobby()
    {
        // Undoes the scene sync enabled in ConnectAndAuthenticate once the lobby is joined.
        PhotonNetwork.automaticallySyncScene = false;
    }
    public override void OnReceivedRoomListUpdate()
    {
        // The lobby room list is treated as the sign that the client is ready; it is raised on
        // every list update, so listeners may see it more than once.
        MultiplayerManager.multiplayerAPI.RaiseOnPlayerConnectedToPhotonServer();
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonRandomJoinFailed");
        // Random matchmaking never just fails: the player opens a new public room and waits there.
        CreateNewRoom();
    }

    public override void OnCreatedRoom()
    {
    }

    public override void OnJoinedRoom()
    {
        MultiplayerManager.multiplayerAPI.RaiseOnRoomJoinedSuccess();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        MultiplayerManager.multiplayerAPI.RaiseOnPlayerConnected();
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // The flag is set before the event is raised so listeners can tell a master-client loss
        // from an ordinary leave.
        if (otherPlayer.IsMasterClient)
        {
            CentralVariables.IS_MASTERCLIENT_DISCONNECTED = true;
        }

        MultiplayerManager.multiplayerAPI.RaiseOnPlayerDisConnected(otherPlayer);

        UpdateUI();
    }

    public override void OnDisconnectedFromPhoton()
    {
        // SELF_DISCONNECTED marks a disconnect this client asked for; only other disconnects are
        // reported. The flag is then reset so the next drop is reported.
        if (!CentralVariables.SELF_DISCONNECTED)
        {
            MultiplayerManager.multiplayerAPI.RaiseOnMeDisconnected();

        }
        CentralVariables.SELF_DISCONNECTED = false;


    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.Log("ERROR CONNECTING...");
        MultiplayerManager.multiplayerAPI.OnFailedToConnectToPhoton();
    }

    public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {

        Debug.Log("Master Switched");
        MultiplayerManager.multiplayerAPI.RaiseOnMasterSwitched();
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("Failed to join room");
        MultiplayerManager.multiplayerAPI.RaiseOnRoomJoinedFailed();
    }
	#endregion

	#region PRIVATE_METHODS
    private void CreateNewRoom()
    {
		// A GUID keeps generated names unique: "Table " followed by the 36-character GUID text.
		string roomName = "Table " + System.Guid.NewGuid().ToString();
        Debug.Log("ROOM_NAME:" + roomName);
        RoomOptions newRoomOptions = new RoomOptions();
        newRoomOptions.MaxPlayers = System.Convert.ToByte(CentralVariables.MAX_PLAYERS);
        newRoomOptions.IsVisible = true;
        newRoomOptions.PublishUserId = true;
        newRoomOptions.IsOpen = true;
        newRoomOptions.CleanupCacheOnLeave = true;
        //CustomRoomProperties has to be new instead of null bcz it will cause a crash upon dequeuing a message.
        newRoomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
		PhotonNetwork.CreateRoom(roomName, newRoomOptions, TypedLobby.Default, null);
    }

    public void ShowRoomJoinedUI()
    {
        UpdateUI();


    }

    private void UpdateUI()
    {
        int count = 0;
        // count ends equal to the number of players; for example 3 players give 3 and an empty
        // list gives 0.
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            count = i + 1;
        }
    }
	#endregion
}
