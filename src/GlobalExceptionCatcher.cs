/// <summary>
///   <para>The GlobalExceptionCatcher is for catching the internal exceptions 
///    that come round while running a project, without the need of any Unity Editor.
///
///    It needs to be instantiated only once in the opening scene,
///    and survives the whole application lifetime through DontDestroyOnLoad.</para>
/// </summary>

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Watches Unity's log stream during multiplayer and reacts to errors by restarting the round or
/// leaving the room; it stays alive across scene loads.
/// </summary>
public class GlobalExceptionCatcher : MonoBehaviour
{

    public static GlobalExceptionCatcher instance = null;
    private static bool isEnable;


    private void Awake()
    {
        DontDestroyOnLoad(this);
        // Each Awake overwrites the static reference, so the handler is bound to whichever copy
        // was created last.
        instance = this;
    }
    private void OnEnable()
    {
        // The static flag keeps the handler from being added twice when several copies are
        // enabled.
        if (isEnable) return;
        isEnable = true;
        Application.logMessageReceived += instance.HandleLog;
    }

    private void OnDisable()
    {
        isEnable = false;
        Application.logMessageReceived -= instance.HandleLog;

    }
    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error)
        {
            // An Error log counts only when its text contains null or exception in one of the
            // cases shown; an Exception log always counts.
            if (logString.Contains("null") || logString.Contains("Null") ||
                logString.Contains("exception") || logString.Contains("Exception"))
            {
                ExceptionOccurred(logString);
            }
        }
        else if (type == LogType.Exception)
        {
            ExceptionOccurred(logString);
        }

    }
    private void ExceptionOccurred(string log)
    {

        // Single-player games ignore every caught error.
        if (CentralVariables.NUMBER_OF_PLAYERS_SINGLEPLAYER > 0) return;

        bool timeout = false;
        // This call and the other Debug.Log calls use LogType.Log, which HandleLog ignores, so
        // logging here does not feed back into the handler.
        Debug.Log("Excption is : " + log);
        // A socket or time-out message marks the error as a connection failure, which takes the
        // leave path instead of the round restart.
        if (log.Contains("SocketException") || log.Contains("TimedOut"))
        {
            timeout = true;
        }
        // When a Players object exists and is a spectator, nothing happens; otherwise both
        // branches apply one rule: restart the round through MultiplayerManager if one exists and
        // the error is not a time-out, else leave.
        if (FindObjectOfType<Players>())
        {
            if (!FindObjectOfType<Players>().isSpectator)
            {
                if (FindObjectOfType<MultiplayerManager>() && !timeout)
                {
                    Debug.Log("GlobalExcptionCatcher : ExcptionOccured : Restarting Round");
                    FindObjectOfType<MultiplayerManager>().RestartRoundOnError();
                }
                else
                {
                    Debug.Log("GlobalExcptionCatcher : ExcptionOccured : Leaving Game");
                    LeaveRoomMultiplayer();
                }
            }
        }
        else
        {
            if (FindObjectOfType<MultiplayerManager>() && !timeout)
            {
                Debug.Log("GlobalExcptionCatcher : ExcptionOccured : Restarting Round");
                FindObjectOfType<MultiplayerManager>().RestartRoundOnError();
            }
            else
            {
                Debug.Log("GlobalExcptionCatcher : ExcptionOccured : Leaving Game");
                LeaveRoomMultiplayer();
            }
        }
    }
    public void ExceptionOccurredAlreadyAdded()
    {
        Debug.Log("GlobalExcptionCatcher : ExcptionOccuredAllreadyAdded");
    }
    public void DeckExceptionCaught()
    {
        Debug.Log("DeckExcptionCaught");
    }
    /// <summary>
    /// Clears the shared game state and restores the normal time scale, disconnects through Photon
    /// for Internet games or through Unity's Network with broadcast stopped for other games, and
    /// loads MainMenu unless it is already active.
    /// </summary>
    private void LeaveRoomMultiplayer()
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {

            CentralVariables.IS_GAME_STARTED = false;
            CentralVariables.IS_AUTO_CONNECT = false;
            CentralVariables.H_CARDS.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            Time.timeScale = 1;
            PhotonNetwork.Disconnect();
            if (!SceneManager.GetActiveScene().name.Equals("MainMenu"))
                SceneManager.LoadScene("MainMenu");
        }
        else
        {
            CentralVariables.IS_GAME_STARTED = false;
            CentralVariables.IS_AUTO_CONNECT = false;
            CentralVariables.H_CARDS.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            Time.timeScale = 1;
            Network.Disconnect();
            FindObjectOfType<NetworkDiscovery>().StopBroadcast();
            if (!SceneManager.GetActiveScene().name.Equals("MainMenu"))
                SceneManager.LoadScene("MainMenu");
        }

        // This is set after both branches, so the connection-type test above still sees the old
        // value.
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.None;

    }

}
