/*
 * Adapts the MultiplayerAPI interface to Photon by forwarding connection, room creation and room
 * joining calls to a ConnectManagerPhoton component on the same GameObject. Disconnect calls
 * PhotonNetwork directly, and the callback methods turn room-joined and player-left events into
 * the base class's raise calls.
 */
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;

public class photonMultiplayer : MultiplayerAPI
{
    private ConnectManagerPhoton photonManager;

    /// <summary>
    /// Every member that uses photonManager needs Start to have run first, because the field is
    /// null until then.
    /// </summary>
    void Start()
    {
        photonManager = GetComponent<ConnectManagerPhoton>();
    }

    public override int Connections
    {
        get { return photonManager.GetPlayerCount(); }
    }

    public override PhotonPlayer[] PhotonPlayers
    {
        get
        {
            return photonManager.GetPhotonPlayers();
        }
    }

    /// <summary>
    /// The ip and port arguments are ignored; connecting always goes through the manager's
    /// authentication.
    /// </summary>
    public override void Connect(string ip, int port) { photonManager.ConnectAndAuthenticate();  }

    public override void CreatePrivateRoom() { photonManager.CreatePrivateRoom(); }

    public override void CreateFacebookPrivateRoom() { photonManager.CreateFacebookPrivateRoom(); }

    public override void JoinPrivateRoom() { photonManager.JoinPrivateRoom(); }

    public override void CreatePublicRoom() { photonManager.CreatePublicRoom(); }

    public override void JoinPublicRoom() { photonManager.JoinPublicRoom(); }

    public override void JoinPrivateRoomWithName(string roomName) { photonManager.JoinPrivateRoomWithName(roomName); }

    public override void Disconnect() { PhotonNetwork.Disconnect(); }

    public override void StartLANServer(int connections, int listenPort, bool useNat) { }

    public override void StopLANServer() { }

    public virtual void OnRoomJoinedSuccess(){ RaiseOnRoomJoinedSuccess(); }

    public virtual void OnPlayerJoinedSuccess() { }

    /// <summary>
    /// The departing player is passed on unchanged to listeners of the base disconnect event.
    /// </summary>
    public virtual void OnPlayerLeaveSuccess(PhotonPlayer _player) { RaiseOnPlayerDisConnected(_player); }
}
