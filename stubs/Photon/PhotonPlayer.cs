// Stand-in for PUN classic 1.x's PhotonPlayer (Photon Unity Networking), not the real SDK: a player
// of the current room as the loopback PhotonServer reports it.
using System;
using ExitGames.Client.Photon;

public class PhotonPlayer : IComparable<PhotonPlayer>
{
    internal int actorId;
    internal readonly bool isLocal;
    internal bool hasLeft, wasMasterWhenLeft;
    readonly Hashtable customProperties = new Hashtable();

    internal PhotonPlayer(bool isLocal, int actorId, string nickName)
    {
        this.isLocal = isLocal;
        this.actorId = actorId;
        NickName = nickName;
    }

    /// <summary>Actor number in the room (join order from 1); -1 for the local player outside a room.</summary>
    public int ID
    {
        get { return actorId; }
    }

    public string NickName { get; internal set; }

    /// <summary>True for the room's master; a player who has left keeps what it was when it left.</summary>
    public bool IsMasterClient
    {
        get { return hasLeft ? wasMasterWhenLeft : PhotonNetwork.IsMaster(this); }
    }

    /// <summary>This player's custom properties: one table, updated in place.</summary>
    public Hashtable CustomProperties
    {
        get { return customProperties; }
    }

    /// <summary>Merges the string keys into the local copy at once (null removes a key) and sends
    /// them to the others in the room; the change is not echoed back.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        var changes = Wire.StringKeys(propertiesToSet);
        Wire.Merge(customProperties, changes);
        if (!hasLeft) PhotonNetwork.SendPlayerProperties(this, changes);
    }

    public int CompareTo(PhotonPlayer other)
    {
        return other == null ? 1 : ID.CompareTo(other.ID);
    }
}
