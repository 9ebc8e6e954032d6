// Stand-in for PUN classic 1.x (Photon Unity Networking) settings and small types, not the real
// SDK: only what the game's scripts use. The loopback PhotonServer (stubs/PhotonServer) plays the
// part of Photon's servers.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol
    {
        Udp,
        Tcp
    }

    public enum DebugLevel
    {
        OFF,
        ERROR,
        WARNING,
        INFO,
        ALL
    }
}

/// <summary>Who receives an RPC.</summary>
public enum PhotonTargets
{
    All,
    Others,
    MasterClient
}

/// <summary>Why a connection failed or ended.</summary>
public enum DisconnectCause
{
    /// <summary>The server could not be reached.</summary>
    ExceptionOnConnect,
    /// <summary>The server ended the connection.</summary>
    DisconnectByServer,
    /// <summary>The connection broke while reading or writing.</summary>
    Exception
}

/// <summary>Marks a method that PhotonView.RPC may call.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute
{
}

public enum CustomAuthenticationType
{
    None,
    Facebook
}

/// <summary>Who the client says it is when it connects (PUN and Photon Chat).</summary>
public class AuthenticationValues
{
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string UserId;
    internal readonly Dictionary<string, string> AuthParameters = new Dictionary<string, string>();

    public AuthenticationValues()
    {
    }

    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }

    public void AddAuthParameter(string key, string value)
    {
        AuthParameters[key] = value;
    }
}

/// <summary>The connection settings (PhotonServerSettings asset in PUN).</summary>
public class ServerSettings
{
    public ExitGames.Client.Photon.ConnectionProtocol Protocol = ExitGames.Client.Photon.ConnectionProtocol.Udp;
    public int ServerPort = 5055;
    public string ChatAppID = string.Empty;
}

/// <summary>Settings of the connection layer under PhotonNetwork; plain values here.</summary>
public class NetworkingPeer
{
    public int SentCountAllowance = 7;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>Options of a room to create.</summary>
public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public bool PublishUserId;
    public bool CleanupCacheOnLeave = true;
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
}
