/*
 * Unity NetworkManager subclass that holds a LANMultiplayer reference.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LANManager : NetworkManager
{

    private LANMultiplayer lanMultiplayer;

}
