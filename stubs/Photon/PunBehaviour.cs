// Stand-in for PUN classic 1.x's Photon.PunBehaviour (Photon Unity Networking), not the real SDK:
// a MonoBehaviour with PUN's callbacks as virtual methods. PhotonNetwork sends the callbacks by
// name to every active MonoBehaviour, so overriding one here is how a script receives it.
// PUN's Photon.MonoBehaviour is left out: nothing calls it, and a script that imports both Photon
// and UnityEngine must see UnityEngine's MonoBehaviour.
namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }

        public virtual void OnJoinedLobby() { }

        public virtual void OnReceivedRoomListUpdate() { }

        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }

        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }

        public virtual void OnCreatedRoom() { }

        public virtual void OnJoinedRoom() { }

        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }

        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }

        public virtual void OnDisconnectedFromPhoton() { }

        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
    }
}
