/*
 * Defines a networking base component that game code can use without knowing which transport sits
 * underneath. Each subclass must implement the abstract LAN server and connection members. The
 * room methods and player properties are virtual and may be left as they are. Network callbacks in
 * a subclass call the matching Raise method, which forwards to whatever handlers are subscribed to
 * that event. Every Raise method checks for subscribers first, so raising an event that nobody
 * listens to does nothing.
 */
using System;
using UnityEngine;


public abstract class MultiplayerAPI : MonoBehaviour
{

    public abstract int Connections
    {
        get;
    }
    /// <summary>
    /// Default argument values come from the type the call is made through, so a caller holding a
    /// MultiplayerAPI reference gets these defaults (9 connections, port 25000, no NAT) even if an
    /// override declares different ones.
    /// </summary>
    public abstract void StartLANServer(int connections = 9, int listenPort = 25000, bool useNat = false);
    public abstract void StopLANServer();
    public abstract void Connect(string ip = "", int port = 25000);
    public abstract void Disconnect();

    //Room Options.... may or may nt be defined for every network
    public virtual PhotonPlayer[] PhotonPlayers
    {
        get;
        set;
    }

    /// <summary>
    /// This is a single NetworkPlayer rather than an array. It is stored per instance by the
    /// auto-property unless a subclass overrides it.
    /// </summary>
    public virtual NetworkPlayer UnetPlayers
    {
        get;
        set;
    }
    /// <summary>
    /// These room methods have empty bodies, so on a subclass that does not override them a call
    /// does nothing and raises no event.
    /// </summary>
    public virtual void CreatePrivateRoom()
    {
    }

    public virtual void CreateFacebookPrivateRoom()
    {
    }
    public virtual void JoinPrivateRoom()
    {
    }
    public virtual void CreatePublicRoom()
    {
    }
    public virtual void JoinPublicRoom()
    {
    }
    public virtual void JoinPrivateRoomWithName(String roomName)
    {
    }



    public delegate void OnConnectedToMasterDelegate();
    public event OnConnectedToMasterDelegate OnConnectedToMasterEvent;
    public virtual void RaiseOnConnectedToMaster()
    {
        // Invoking an event field that has no subscribers would throw a NullReferenceException, so
        // this check is needed; the same guard appears in every Raise method below.
        if (OnConnectedToMasterEvent != null)
            OnConnectedToMasterEvent();
    }



    public delegate void OnPlayerConnectedToServerDelegate();
    public event OnPlayerConnectedToServerDelegate OnPlayerConnectedToPhotonServerEvent;
    public virtual void RaiseOnPlayerConnectedToPhotonServer()
    {
        if (OnPlayerConnectedToPhotonServerEvent != null)
            OnPlayerConnectedToPhotonServerEvent();
    }


    public delegate void OnRoomJoinedFailedDelegate();
    public event OnRoomJoinedFailedDelegate OnRoomJoinedFailedEvent;
    public virtual void RaiseOnRoomJoinedFailed()
    {
        if (OnRoomJoinedFailedEvent != null)
            OnRoomJoinedFailedEvent();
    }




    public delegate void OnLANServerInitializeDelegate();
    public event OnLANServerInitializeDelegate OnLANServerInitializedEvent;
    public virtual void RaiseOnLANServerInitialized()
    {
        if (OnLANServerInitializedEvent != null)
            OnLANServerInitializedEvent();
    }




    public delegate void OnConnectedToLANServerDelegate();
    public event OnConnectedToLANServerDelegate OnConnectedToLANServerEvent;
    public virtual void RaiseOnConnectedToLANServer()
    {
        if (OnConnectedToLANServerEvent != null)
            OnConnectedToLANServerEvent();
    }





    public delegate void OnRoomJoinedDelegate();
    public event OnRoomJoinedDelegate OnRoomJoinedEvent;
    public virtual void RaiseOnRoomJoinedSuccess()
    {
        if (OnRoomJoinedEvent != null)
            OnRoomJoinedEvent();
    }





    public delegate void OnPlayerConnectedDelegate();
    public event OnPlayerConnectedDelegate OnPlayerConnectedEvent;
    public virtual void RaiseOnPlayerConnected()
    {
        if (OnPlayerConnectedEvent != null)
            OnPlayerConnectedEvent();
    }





    /// <summary>
    /// This is the only event here that carries an argument; the PhotonPlayer passed in reaches
    /// subscribers unchanged.
    /// </summary>
    public delegate void OnPlayerDisConnectedDelegate(PhotonPlayer _player);
    public event OnPlayerDisConnectedDelegate OnPlayerDisconnectedEvent;
    public virtual void RaiseOnPlayerDisConnected(PhotonPlayer _player)
    {
        if (OnPlayerDisconnectedEvent != null)
            OnPlayerDisconnectedEvent(_player);
    }





    public delegate void OnMeDisconnectedDelegate();
    public event OnMeDisconnectedDelegate OnMeDisconnectedEvent;
    public virtual void RaiseOnMeDisconnected()
    {
        if (OnMeDisconnectedEvent != null)
            OnMeDisconnectedEvent();
    }





    public delegate void OnServerDisconnectedDelegate();
    public event OnServerDisconnectedDelegate OnServerDisconnectedEvent;
    public virtual void RaiseOnServerDisconnected()
    {
        if (OnServerDisconnectedEvent != null)
            OnServerDisconnectedEvent();
    }





    /// <summary>
    /// The handler receives a string, not the enum, so subscribers get the error's name as produced
    /// by ToString.
    /// </summary>
    public delegate void OnConnectionErrorDelegate( String error);
    public event OnConnectionErrorDelegate OnConnectionErrorEvent;
    public virtual void RaiseOnServerConnectionError(NetworkConnectionError error)
    {
        // NoError is filtered out, so subscribers hear only about real connection errors.
        if (error != NetworkConnectionError.NoError)
            if (OnConnectionErrorEvent != null)
                OnConnectionErrorEvent(error.ToString());

    }




    /// <summary>
    /// Handlers get no argument here, so they must look up the new master themselves.
    /// </summary>
    public delegate void OnMasterSwitchDelegate();
    public event OnMasterSwitchDelegate OnMasterSwitchEvent;
    public virtual void RaiseOnMasterSwitched()
    {
        if (OnMasterSwitchEvent != null)
            OnMasterSwitchEvent();
    }




    public delegate void OnPlayerDisconnectedFromLAN();
    public event OnPlayerDisconnectedFromLAN OnPlayerDisConnectedFromLANEvent;
    public virtual void RaiseOnPlayerDisconnectedFromLAN()
    {
        if (OnPlayerDisConnectedFromLANEvent != null)
            OnPlayerDisConnectedFromLANEvent();
    }





    public delegate void OnFailedToConnectToPhotonDelegate();
    public event OnFailedToConnectToPhotonDelegate OnFailedToConnectToPhotonEvent;
    /// <summary>
    /// Unlike the other raisers, this one has no Raise prefix, so subclasses must call it by this
    /// exact name to fire the event.
    /// </summary>
    public virtual void OnFailedToConnectToPhoton()
    {        
            if (OnFailedToConnectToPhotonEvent != null)
                OnFailedToConnectToPhotonEvent();
    }



}
