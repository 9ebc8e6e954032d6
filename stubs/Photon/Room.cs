// Stand-in for PUN classic 1.x's Room (Photon Unity Networking), not the real SDK: the room this
// client is in, as the loopback PhotonServer reports it.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class Room
{
    readonly string name;
    internal int maxPlayers;
    internal bool isOpen, isVisible;
    internal int masterId;
    readonly Hashtable properties = new Hashtable();
    /// <summary>Players in join order.</summary>
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    internal Room(string name)
    {
        this.name = name;
    }

    public string Name
    {
        get { return name; }
    }

    public int PlayerCount
    {
        get { return players.Count; }
    }

    /// <summary>Whether others may join; setting it changes it here at once and tells the server.</summary>
    public bool IsOpen
    {
        get { return isOpen; }
        set
        {
            if (isOpen == value) return;
            isOpen = value;
            PhotonNetwork.SendRoomUpdate(this, null, value);
        }
    }

    /// <summary>The room's custom properties: one table, updated in place.</summary>
    public Hashtable CustomProperties
    {
        get { return properties; }
    }

    public Hashtable customProperties
    {
        get { return properties; }
    }

    /// <summary>Merges the string keys into the local copy at once (null removes a key) and sends
    /// them to the others in the room; the change is not echoed back.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        var changes = Wire.StringKeys(propertiesToSet);
        Wire.Merge(properties, changes);
        PhotonNetwork.SendRoomUpdate(this, changes, null);
    }

    internal PhotonPlayer Find(int actorId)
    {
        return players.Find(p => p.ID == actorId);
    }
}
