/*
 * Drives the multiplayer menu and in-game panels of a card game for both Photon internet play and
 * Unity LAN networking, picking the branch from CentralVariables.CONNECTION_TYPE. Button handlers
 * write shared settings into the static CentralVariables (player count, redeal and outburst flags,
 * room name, connection flags) and then pass connect, create and join requests to the
 * MultiplayerManager and PickleFBManagerMP on the same GameObject. Menu screens live on a stack:
 * pushing activates a panel, and popping hides the top and reactivates the one beneath, while
 * popups are switched on and off directly. Facebook login supplies Photon custom authentication.
 * Several coroutines wait on PhotonNetwork.connectedAndReady or a joined room before taking the
 * next step, and one loop rejoins the room and claims master client after the connection drops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using ExitGames.Client.Photon;
using Facebook.Unity;
using Facebook.MiniJSON;
using System;
using Newtonsoft.Json;
using TMPro;

public class MenuMultiplayer : MonoBehaviour
{
    /// <summary>
    /// Seeded once in Start; InviteFacebookFriends draws its random six-digit room names from it.
    /// </summary>
    private System.Random RandomRoomIDGenerator;
    /// <summary>
    /// Both are fetched with GetComponent in Start, so MultiplayerManager and PickleFBManagerMP
    /// must sit on this same GameObject. Every connect, create and join request in this class goes
    /// through manager.
    /// </summary>
    private MultiplayerManager manager;
    private PickleFBManagerMP fbManager;
    public Text debugText;

    /// <summary>
    /// The panels below are Inspector references. Menu screens among them are opened through
    /// ShowScreen and tracked on UIStack, while popups are switched by the individual Show and Hide
    /// methods without touching the stack.
    /// </summary>
    [HeaderAttribute("PANELS")]
    public GameObject PanelTutorial;
    public GameObject PanelBeginGame;
    public GameObject PanelHud;
    public GameObject PanelOnline;
    public GameObject PanelOnlineFB;
    public GameObject PanelWaiting;
    public GameObject ButtonStartGame;
    public GameObject PanelMultiplayer;
    public GameObject PanelLanServer;
    public GameObject PanelJoinLAN;
    public GameObject PanelGamePlay;
    public GameObject PanelDeal;
    public GameObject PanelRoundFinish;
    public GameObject PanelGameFinish;
    public GameObject PanelWaitingForPlayers;
    public GameObject PanelErrorMessage;
    public GameObject PanelPlayerPosition;
    public GameObject PanelWaitForDeal;
    public GameObject PanelDisconnection;
    public GameObject PanelAskForExchange;
    public GameObject PanelExchange;
    public GameObject PanelRedeal;
    public GameObject PanelNoPlayerAvailable;
    public GameObject PanelNoInternet;
    public GameObject PanelNoOrSlowInternet;
    public GameObject PanelConnectionProblem;
    public GameObject PanelDraw;
    public GameObject PanelRestart;
    public GameObject PanelPlayAgainWait;
    public GameObject PanelPlayAgainWaitDraw;
    public GameObject PanelPlayAgainWaitCounter;
    public GameObject PanelPlayAgainWaitCounterLAN;
    public GameObject PanelFacebookInvite;
    public GameObject PanelJoinRoomFB;
    public GameObject PanelAllPlayersLeft;
    public GameObject PanelCreateRoomLAN;
    public GameObject PanelMultiplayerOptions;
    public GameObject PanelCreatePrivateRoom;
    public GameObject PanelJoinPrivateRoom;
    public GameObject PanelNoPlayerForPlayAgain;
    public GameObject ServerDisconnectionPopupOnListingLAN;
    public GameObject PanelLeaveRoomWarning;
    public GameObject RoomIDShareContainer;
    public GameObject PanelError;
    public GameObject PanelPleaseWait;

    [Space]
    [HeaderAttribute("TEXTS")]
    public Text ErrorMessageText;
    public Text MaxPlayers;
    public Text MaxPlayersFB;
    public Text ErrorMessageUI;
    public Text playerIP;
    public Text playerIP_Host;
    public Text connectionMessage;
    public Text LoserName;
    public Text GameLoserMessage;
    public Text loading;
    /// <summary>
    /// Row labels for the lobby list. The update methods write into them by index, so the array
    /// needs at least as many entries as there are players to list, or the loop throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Text[] playerNamesUI;
    public Text GameLoser;
    public Text GameLoserOnline;
    public Text GameLoserTextLAN;
    public Text waitForDeal;
    public Text UIMessage;
    public Text ExchangeCount;
    public Text NumberOfExchange;
    public Text PlayerDisconnected;
    public Text RestartMessage;
    public Text ErrorMessageMenu;
    public Text PlayAgainCounter;
    public Text PlayAgainCounterDraw;
    public Text PlayAgainCounterTextLAN;
    public Text roomIDTextFB;
    public Text waitingForPlayersText;
    /// <summary>
    /// Shown only on the LAN path when the device has an address; both online button handlers hide
    /// it.
    /// </summary>
    public GameObject IPAddressLabel;

    [Space]
    [HeaderAttribute("BUTTONS")]
    public Button ExchangeButton;
    public Button RedealButton;
    public Button RedealButtonFB;
    public Button RedealButtonLAN;
    public Button OutburstButton;
    public Button OutburstButtonFB;
    public Button OutburstButtonLAN;

    [Space]
    [HeaderAttribute("SLIDER")]
    public Slider ExchangeSlider;

    [Space]
    [HeaderAttribute("SPRITES")]
    public Sprite redealOnSprite;
    public Sprite redealOffSprite;

    [Space]
    [HeaderAttribute("INPUT FIELDS")]
    public InputField PlayerNickNameField;

    [Space]
    [HeaderAttribute("ELIMINATION")]
    public GameObject EliminationPanel;
    public Text PlayerNickElimination;
    public Text TotalHandsPlayedElimination;
    public Text GamesWonElimination;
    public Text GamesLostElimination;
    public Image MyPlayerImage_Elimination;
    public Image EliminationTimer;

    [Space]
    [HeaderAttribute("Win Lose Online")]
    public GameObject PanelWinLoseOnline;
    public Text MyPlayerName_WIN;
    public Image MyPlayerImage_WIN;
    public Text PlayerNickWinLoseOnline;
    public Text TotalHandsPlayedWinLoseOnline;
    public Text GamesWonWinLoseOnline;
    public Text GamesLostWinLoseOnline;
    public Text ChipsDeductedWinLoseOnline;
    public Text ChipsRemainingWinLoseOnline;

    [Space]
    [HeaderAttribute("Last Player")]
    public GameObject PanelWinLoserOnlineLastPlayer;
    public Text MyPlayerName_LastPlayer;
    public Image MyPlayerImage_LastPlayer;
    public Text PlayerNickLastPlayer;
    public Text TotalHandsPlayedLastPlayer;
    public Text GamesWonLastPlayer;
    public Text GamesLostLastPlayer;
    public Text ChipsDeductedWinLoseLastPlayer;
    public Text ChipsRemainingWinLoseLastPlayer;

    [Space]
    [HeaderAttribute("Win Lose LAN")]
    public GameObject PanelWinLoseLAN;
    public Text MyPlayerName_LAN;
    public Image MyPlayerImage_LAN;
    public Text PlayerNickWinLoseLAN;
    public Text TotalhandsPlayedWinLoseLAN;
    public Text GamesWonWinLoseLAN;
    public Text GamesLostWinLoseLAN;
    public Text ChipsDeductedWinLoseLAN;
    public Text ChipsRemainingWinLoseLAN;

    /// <summary>
    /// Menu navigation history. The top entry is the panel most recently opened through ShowScreen,
    /// and PopOutScreen never lets the stack shrink below one entry.
    /// </summary>
    private Stack<GameObject> UIStack = new Stack<GameObject>();
    /// <summary>
    /// Names received through the LAN RPCs, kept in arrival order without duplicates; their
    /// positions give the numbering shown in playerNamesUI.
    /// </summary>
    private List<string> UInamesUnet = new List<string>();
    /// <summary>
    /// Room id typed into the Facebook join field through GetRoomID; JoinRoomFB refuses to continue
    /// while it is still empty.
    /// </summary>
    private string FBroomID = string.Empty;
    /// <summary>
    /// Set when the Android share chooser is opened and consumed once by OnApplicationPause when
    /// the app comes back to the foreground.
    /// </summary>
    private bool openedShareRoomID;
    /// <summary>
    /// JoinExistingGame writes true here during its first synchronous step, and Start writes false
    /// right after starting that coroutine.
    /// </summary>
    private bool joiningFacebookRoom;
    int counter = 180;
    /// <summary>
    /// Shows CentralVariables.PING_LIMIT; refreshed in OnEnable and by the two ping buttons.
    /// </summary>
    public Text pingLbl;
    public Text averagePingLbl;
    // Use this for initialization
    void Start()
    {
        // Any Photon session left over from an earlier scene is dropped before the menu state is
        // rebuilt, so the coroutines that later wait for connectedAndReady start from a
        // disconnected client.
        PhotonNetwork.Disconnect();
        RandomRoomIDGenerator = new System.Random();
        CentralVariables.I_WAS_MASTER = false;
        // Must be assigned before JoinExistingGame is started below, because that coroutine calls
        // manager during its first synchronous step.
        manager = GetComponent<MultiplayerManager>();
        fbManager = GetComponent<PickleFBManagerMP>();
        // Pushes the multiplayer panel as the base of the screen stack; PopOutScreen keeps this
        // entry, so Back never pops past it.
        ShowScreen(CentralVariables.Screen.MULTIPLAYER);
        CentralVariables.IS_REDEAL_MULTIPLAYER = true;
        // Both buttons show the on sprite to match IS_REDEAL_MULTIPLAYER being set true just
        // before; the outburst button reuses the redeal sprites.
        RedealButton.GetComponent<Image>().sprite = redealOnSprite;
        OutburstButton.GetComponent<Image>().sprite = redealOnSprite;
        // The nickname comes from the stored player profile and the field is made read-only, so
        // PLAYERS_NICK starts out equal to the profile name.
        PlayerNickNameField.text = CentralVariables.PLAYER_DATA.Player_name;
        PlayerNickNameField.interactable = false;
        CentralVariables.PLAYERS_NICK = CentralVariables.PLAYER_DATA.Player_name;

        // StartCoroutine runs JoinExistingGame up to its first yield before returning. With
        // CAME_FROM_DEEPLINKING set, that step includes OnlineButtonPressed, which sets
        // MAX_PLAYERS to 6; the next line then sets it to 2, and 2 is the value left while the
        // connection completes.
        StartCoroutine(JoinExistingGame());
        CentralVariables.MAX_PLAYERS = 2;
        // Overrides the true that JoinExistingGame has already written during its synchronous
        // first step.
        joiningFacebookRoom = false;
    }

    private void OnEnable()
    {
        // Refreshes the limit label each time the component is enabled; the average label starts
        // blank.
        pingLbl.text = CentralVariables.PING_LIMIT.ToString();
        averagePingLbl.text = string.Empty;
    }

    /// <summary>
    /// Joins the private room named in ROOM_NAME_FROM_FACEBOOK, but only when CAME_FROM_DEEPLINKING
    /// is set. Otherwise it just sets joiningFacebookRoom and ends without yielding.
    /// </summary>
    IEnumerator JoinExistingGame(bool JoiningExistingRoom = false)
    {
        joiningFacebookRoom = true;
        if (CentralVariables.CAME_FROM_DEEPLINKING)
        {
            // From JoinRoomFB (argument true) the deep-link flag is cleared before
            // OnlineButtonPressed runs, so that call neither attaches Facebook authentication nor
            // opens the options panel. From Start (false) the flag stays set and Facebook
            // authentication is attached to the connection.
            if (JoiningExistingRoom)
            {
                CentralVariables.CAME_FROM_DEEPLINKING = false;
            }

            manager.StartWaiting();

            OnlineButtonPressed(false);
            DebugText("waiting for connection to finish");
            // The join request has to wait for the Photon connection that OnlineButtonPressed has
            // just started; the end-of-frame yield afterwards lets the coroutine finish after the
            // request is issued.
            yield return new WaitUntil(() => PhotonNetwork.connectedAndReady == true);
            JoinPrivateRoomWithName(CentralVariables.ROOM_NAME_FROM_FACEBOOK);

            yield return new WaitForEndOfFrame();

        }
    }

    public void ShowTutorial(bool val)
    {
        PanelTutorial.SetActive(val);
    }

    #region Slider
    public void IncreaseSliderValue()
    {
        // Returns early at the slider's bounds, so the stored count never leaves the range
        // configured on the slider. Each press moves by one, and the stored value is the slider
        // value cast to int.
        if (ExchangeSlider.value == ExchangeSlider.maxValue)
        {
            return;
        }
        ExchangeSlider.value++;
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = (int)ExchangeSlider.value;

    }

    public void DecreaseSliderValue()
    {
        if (ExchangeSlider.value == ExchangeSlider.minValue)
        {
            return;
        }
        // Mirrors IncreaseSliderValue: with minValue 1 and value 2, one press gives 1 and stores
        // 1, and a second press returns before changing anything.
        ExchangeSlider.value--;

        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = (int)ExchangeSlider.value;

    }
    #endregion

    #region UI And Screens
    /// <summary>
    /// Activates the new panel but leaves the previous top active as well; only PopOutScreen and
    /// the explicit SetActive calls elsewhere hide panels.
    /// </summary>
    private void PushInScreen(GameObject _screen)
    {
        UIStack.Push(_screen);

        UIStack.Peek().SetActive(true);
    }

    private void PopOutScreen()
    {
        // The last entry is never popped, so with a single panel stacked this does nothing. With
        // [Multiplayer, Online] it hides Online, pops it and reactivates Multiplayer.
        if (UIStack.Count > 1)
        {
            UIStack.Peek().SetActive(false);
            UIStack.Pop();
            UIStack.Peek().SetActive(true);
        }

    }

    /// <summary>
    /// Hides the main and game panels directly, resets IS_GAME_STARTED, clears the stack and
    /// rebuilds it with the multiplayer panel as its only entry.
    /// </summary>
    private void EmptyScreenStack()
    {
        PanelMultiplayer.SetActive(false);
        PanelOnline.SetActive(false);
        PanelLanServer.SetActive(false);
        PanelOnline.SetActive(false);
        PanelJoinLAN.SetActive(false);
        PanelGamePlay.SetActive(false);
        CentralVariables.IS_GAME_STARTED = false;
        PanelDeal.SetActive(false);
        PanelRoundFinish.SetActive(false);
        UIStack.Clear();
        ShowScreen(CentralVariables.Screen.MULTIPLAYER);
    }
    #endregion
    #region BUTTONS

    public void PlayAgain()
    {
        // Abandons the session by disconnecting whichever network layer CONNECTION_TYPE selects
        // and then reloading the main menu; IS_PLAYAGAIN_CLICKED is left true as the scene
        // changes.
        ShowNoPlayerForPlayAgain(false);
        CentralVariables.IS_PLAYAGAIN_CLICKED = true;
        CentralVariables.IS_GAME_STARTED = false;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            Network.Disconnect();
        }
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// this function is called when back button is pressed in device at the level of
    /// connection menu screen only
    /// </summary>
    public void BackToMainMenu()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        SceneManager.LoadScene("MainMenu");
    }

    IEnumerator LoadMainMenuScene()
    {
        // Waits two seconds of scaled time before loading the main menu, so the load stalls for as
        // long as Time.timeScale is 0.
        DebugText("Wait");
        yield return new WaitForSeconds(2f);
        SceneManager.LoadScene("MainMenu");
    }
    /// <summary>
    /// This function is called when back button is called on any screen other than the connection menu
    /// </summary>
    public void BackToConnectionMenu()
    {
        // IS_PLAYER_CONNECTED is set true before the check, even when nothing is popped.
        CentralVariables.IS_PLAYER_CONNECTED = true;
        // With only the base panel stacked there is nothing to go back to, and the Photon
        // connection is kept as well.
        if (UIStack.Count > 1)
        {
            PhotonNetwork.Disconnect();
            PopOutScreen();
        }
    }

    #region ShowLeaveRoomWarning
    public void ShowLeaveRoomWarning()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        PanelLeaveRoomWarning.SetActive(true);
    }

    public void CancelLeaveRoom()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        PanelLeaveRoomWarning.SetActive(false);
    }

    public void LeaveRoomNew(bool toMainMenu = false)
    {
        // Leaves the current game for the connection scene, or for the main menu when toMainMenu
        // is true, clearing the shared card lists and game flags on both network paths.
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            CentralVariables.IS_GAME_STARTED = false;
            CentralVariables.IS_AUTO_CONNECT = false;
            // The card lists are static fields of CentralVariables and survive scene loads, so
            // they are emptied here before leaving.
            CentralVariables.H_CARDS.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            HideDisconnectionPopup();
            // Restores normal time because ShowDisconnectionPopup sets timeScale to 0, and the
            // WaitForSeconds inside LeaveRoomWithDelay counts scaled time.
            Time.timeScale = 1;
            // The waiting panel covers the screen while the disconnect and scene load run inside
            // the coroutine.
            PanelWaiting.SetActive(true);
            StartCoroutine(LeaveRoomWithDelay(0, toMainMenu));
        }
        else
        {
            CentralVariables.IS_GAME_STARTED = false;
            CentralVariables.IS_AUTO_CONNECT = false;
            CentralVariables.H_CARDS.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            Time.timeScale = 1;
            Network.Disconnect();
            // Needs a NetworkDiscovery object in the scene; FindObjectOfType returns null when
            // there is none, and the call then throws before the scene load is reached.
            FindObjectOfType<NetworkDiscovery>().StopBroadcast();
            if (toMainMenu)
                SceneManager.LoadScene("MainMenu");
            else
                SceneManager.LoadScene("ConnectionScene");
        }
    }
    #endregion

    public void LeaveRoom()
    {
        // Runs the same steps as LeaveRoomNew(false), so it always returns to the connection
        // scene.
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            CentralVariables.IS_GAME_STARTED = false;
            CentralVariables.IS_AUTO_CONNECT = false;
            CentralVariables.H_CARDS.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            HideDisconnectionPopup();
            Time.timeScale = 1;
            PanelWaiting.SetActive(true);
            StartCoroutine(LeaveRoomWithDelay(0, false));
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
            SceneManager.LoadScene("ConnectionScene");
        }
    }

    IEnumerator LeaveRoomWithDelay(float wait, bool toMainMenu)
    {
        // Disconnects from Photon after the given wait and then loads the target scene; both
        // callers in this class pass a wait of 0.
        yield return new WaitForSeconds(wait);
        PhotonNetwork.Disconnect();
        if (toMainMenu)
            SceneManager.LoadScene("MainMenu");
        else
            SceneManager.LoadScene("ConnectionScene");
    }

    #region Back Function
    public void Back()
    {
        // Pops one screen. Because PopOutScreen keeps the last entry, the main menu is loaded here
        // only when the stack was already empty before the call.
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        PopOutScreen();

        if (UIStack.Count <= 0)
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    #endregion

    public void ShowScreen(CentralVariables.Screen screen)
    {
        // Maps a screen id to its panel and pushes it on the stack; ids without a case fall
        // through and do nothing.
        switch (screen)
        {
            case CentralVariables.Screen.MULTIPLAYER:
                {
                    PushInScreen(PanelMultiplayer);
                    break;
                }
            case CentralVariables.Screen.ONLINE:
                {
                    PushInScreen(PanelOnline);
                    break;
                }
            case CentralVariables.Screen.LAN:
                {
                    PushInScreen(PanelLanServer);
                    break;
                }
            case CentralVariables.Screen.HOST:
                {
                    // HOST reuses the online panel rather than a panel of its own.
                    PushInScreen(PanelOnline);
                    break;
                }
            case CentralVariables.Screen.JOIN:
                {
                    PushInScreen(PanelJoinLAN);
                    break;
                }
            case CentralVariables.Screen.GAMEPLAY:
                {
                    PushInScreen(PanelGamePlay);
                    // Entering gameplay marks the game as started, which also ends any
                    // TryReconnectingAsMaster loop at its next check.
                    CentralVariables.IS_GAME_STARTED = true;
                    SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
                    break;
                }
            case CentralVariables.Screen.DEAL:
                {
                    PushInScreen(PanelDeal);
                    SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1f);
                    // Needs a Players component on this GameObject; the auto-deal timer starts as
                    // soon as the deal screen is shown.
                    GetComponent<Players>().StartAutoDealTimer();
                    break;
                }
            case CentralVariables.Screen.ROUNDFINISH:
                {
                    PushInScreen(PanelRoundFinish);
                    break;
                }
            case CentralVariables.Screen.GAMEFINISH:
                {
                    PushInScreen(PanelGameFinish);
                    break;
                }
            case CentralVariables.Screen.WAITINGFORPLAYERS:
                {
                    PushInScreen(PanelWaitingForPlayers);
                    break;
                }
            case CentralVariables.Screen.WINLOSE:
                {
                    // WINLOSE always shows the LAN result panel; the online result panels are
                    // opened by ActiveWinLoserPanel instead.
                    PushInScreen(PanelWinLoseLAN);
                    break;
                }
            case CentralVariables.Screen.WAITFORDEAL:
                {
                    PushInScreen(PanelWaitForDeal);
                    break;
                }
            case CentralVariables.Screen.ASKFOREXCHANGE:
                {
                    PushInScreen(PanelAskForExchange);
                    break;
                }
            case CentralVariables.Screen.MultiplayerOprtion:
                {
                    PushInScreen(PanelMultiplayerOptions);
                    break;
                }
            case CentralVariables.Screen.CREATEPRIVATEROOM:
                {
                    PushInScreen(PanelCreatePrivateRoom);
                    break;
                }
            case CentralVariables.Screen.JOINPRIVATEROOM:
                {
                    PushInScreen(PanelJoinPrivateRoom);
                    break;
                }
        }
    }

    #region INPUT STRING
    public void GetNickName(string _name)
    {
        // Input-field handlers that copy the typed text straight into the shared settings without
        // any check.
        CentralVariables.PLAYERS_NICK = _name;
    }
    public void GetServerIP(string _ip)
    {
        CentralVariables.SERVER_IP = _ip;
    }
    #endregion

    #endregion

    #region CORE WORKING FUNCTIONS

    /// <summary>
    /// Hiding all UI excluding Chat Panel
    /// </summary>
    public void FlushUI()
    {
        // Only deactivates these panels; UIStack keeps its entries, so a later PopOutScreen can
        // reactivate one of them.
        PanelWaiting.SetActive(false);
        PanelOnline.SetActive(false);
        PanelMultiplayer.SetActive(false);
        PanelLanServer.SetActive(false);
        ButtonStartGame.SetActive(false);
    }

    [RPC]
    public void UpdatePlayerListOnDisconnectionUnet(string name)
    {
        // Clears every row first, then redraws from UInamesUnet with 1-based numbering; it does
        // not itself remove anyone from that list.
        for (int i = 0; i < playerNamesUI.Length; i++)
        {
            playerNamesUI[i].text = string.Empty;
        }

        for (int i = 0; i < UInamesUnet.Count; i++)
        {
            playerNamesUI[i].text = (i + 1) + ". " + UInamesUnet[i];
        }
    }

    public void ClearNamesList()
    {
        UInamesUnet.Clear();
    }

    [RPC]
    public void UpdatePlayerListUnet(string name)
    {
        // A name is added once and repeats are ignored. With A and B stored, row 0 reads "1. A",
        // row 1 reads "2. B", and every later row is blank.
        if (!UInamesUnet.Contains(name))
            UInamesUnet.Add(name);
        // Resetting all array index
        for (int i = 0; i < playerNamesUI.Length; i++)
        {
            playerNamesUI[i].text = string.Empty;
        }

        for (int i = 0; i < UInamesUnet.Count; i++)
        {
            playerNamesUI[i].text = (i + 1) + ". " + UInamesUnet[i];
        }
    }

    public void UpdateConnectionsList()
    {
        // Online lobby listing only; on LAN nothing happens here and the RPC methods above draw
        // the list.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // Resetting all array index
            for (int i = 0; i < playerNamesUI.Length; i++)
            {
                playerNamesUI[i].text = string.Empty;
            }
            // Sorting the player arrary for listing according to their player id
            Array.Sort(PhotonNetwork.playerList);
            // Rows are filled by position but labelled with the Photon player ID, so players with
            // IDs 1 and 3 appear as "1. …" in row 0 and "3. …" in row 1.
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                playerNamesUI[i].text = PhotonNetwork.playerList[i].ID + ". " + PhotonNetwork.playerList[i].NickName;
            }
        }
    }
    /// <summary>
    /// This functions will be called when connection is successfull. basically to test the connection we will show a 
    /// nice start button.
    /// </summary>
    public void ServerConnectedUI()
    {
        // Online, the start button is only ever shown to the master client and never hidden by
        // this method; on LAN it is shown to the server and hidden for clients.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (PhotonNetwork.isMasterClient)
            {
                ButtonStartGame.gameObject.SetActive(true);
            }
        }
        else
        {
            if (Network.isServer)
            {
                ButtonStartGame.gameObject.SetActive(true);
            }
            else
            {
                ButtonStartGame.gameObject.SetActive(false);
            }
        }
    }


    public void UpdatePhotonUI()
    {
        // Hides the menu panels, then pushes gameplay, which also sets IS_GAME_STARTED and starts
        // the background track, and finally shows the seat panel.
        FlushUI();
        ShowScreen(CentralVariables.Screen.GAMEPLAY);
        PanelPlayerPosition.SetActive(true);
    }
    #endregion
    #region Buttons
    public void FBOnlineButtonPressed()
    {
        // Enters the Facebook lobby: marks the connection as internet, sets MAX_PLAYERS to 0,
        // opens the Facebook panel and passes login to PickleFBManagerMP.
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        CentralVariables.IS_FB_LOBBY = true;
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
        CentralVariables.IS_PLAYER_CONNECTED = false;
        CentralVariables.MAX_PLAYERS = 0;
        CentralVariables.IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN = false;

        PanelNoInternet.SetActive(false);

        // An empty nickname is replaced by "Unknown" so the player is never listed without a name.
        if (CentralVariables.PLAYERS_NICK == string.Empty)
        {
            CentralVariables.PLAYERS_NICK = "Unknown";
        }
        ShowPanelOnlineFB(true);
        fbManager.FBLogin();
    }

    public void OnlineButtonPressed(bool openQuickmatchPanel)
    {
        // Sprites are synced first, so the redeal and outburst buttons reflect the current flags
        // when the panels appear.
        setupRedealAndOutburstButtons();
        RoomIDShareContainer.SetActive(false);
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
        CentralVariables.IS_MANUAL_CONNECT = true;
        CentralVariables.IS_AUTO_CONNECT = false;
        CentralVariables.IS_PLAYER_CONNECTED = false;
        CentralVariables.MAX_PLAYERS = 6;
        MaxPlayers.text = CentralVariables.MAX_PLAYERS + "";
        CentralVariables.IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN = false;

        PanelNoInternet.SetActive(false);

        if (CentralVariables.PLAYERS_NICK == string.Empty)
        {
            CentralVariables.PLAYERS_NICK = "Unknown";
        }

        // Authentication is cleared first so a previous Facebook session does not carry into this
        // connection; it is rebuilt only for a deep-link join, using the current access token as
        // the Photon custom-auth parameter.
        PhotonNetwork.AuthValues = null;
        IPAddressLabel.SetActive(false);

        // A deep-link join takes precedence, so the options panel is not pushed in that case even
        // when openQuickmatchPanel is true.
        if (CentralVariables.CAME_FROM_DEEPLINKING)
        {
            PhotonNetwork.AuthValues = new AuthenticationValues();
            PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
            PhotonNetwork.AuthValues.UserId = CentralVariables.PLAYER_DATA.FacebookId;
            PhotonNetwork.AuthValues.AddAuthParameter("token", AccessToken.CurrentAccessToken.TokenString);
        }
        else if (openQuickmatchPanel)
        {
            ShowScreen(CentralVariables.Screen.MultiplayerOprtion);
        }

        playerIP_Host.text = string.Empty;
        playerIP.text = string.Empty;
        // Connection is requested last, after AuthValues has been settled, because Photon sends
        // them when it connects.
        manager.ConnectToServer();
    }

    public void QuickplayPressed()
    {
        // Same preparation as OnlineButtonPressed, but redeal and outburst are forced on (and
        // redeal copied into IS_REDEAL_MULTIPLAYER_SETTING) before the sprites are synced, the
        // options panel is skipped, and a random public room is joined once the client is ready.
        CentralVariables.ALLOW_OUTBURST = true;
        CentralVariables.IS_REDEAL_MULTIPLAYER = true;
        CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
        CentralVariables.QUICKMATCH = true;
        CentralVariables.I_WAS_MASTER = false;
        setupRedealAndOutburstButtons();
        RoomIDShareContainer.SetActive(false);
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
        CentralVariables.IS_MANUAL_CONNECT = true;
        CentralVariables.IS_AUTO_CONNECT = false;
        CentralVariables.IS_PLAYER_CONNECTED = false;
        CentralVariables.MAX_PLAYERS = 6;
        MaxPlayers.text = CentralVariables.MAX_PLAYERS + "";
        CentralVariables.IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN = false;

        PanelNoInternet.SetActive(false);

        if (CentralVariables.PLAYERS_NICK == string.Empty)
        {
            CentralVariables.PLAYERS_NICK = "Unknown";
        }
        PhotonNetwork.AuthValues = null;
        IPAddressLabel.SetActive(false);

        if (CentralVariables.CAME_FROM_DEEPLINKING)
        {
            PhotonNetwork.AuthValues = new AuthenticationValues();
            PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
            PhotonNetwork.AuthValues.UserId = CentralVariables.PLAYER_DATA.FacebookId;
            PhotonNetwork.AuthValues.AddAuthParameter("token", AccessToken.CurrentAccessToken.TokenString);
        }

        playerIP_Host.text = string.Empty;
        playerIP.text = string.Empty;
        manager.ConnectToServer();
        // Started after ConnectToServer so the coroutine's wait observes the connection that call
        // has begun.
        StartCoroutine(JoinRandomRoomForQuickMatch());

    }

    IEnumerator JoinRandomRoomForQuickMatch()
    {
        // The extra end-of-frame yield lets the rest of the frame run after the client reports
        // ready before JoinPublicRoom is requested.
        yield return new WaitUntil(() => { return PhotonNetwork.connectedAndReady == true; });
        yield return new WaitForEndOfFrame();
        JoinRandomRoom();
    }


    public void CreatePrivateRoomOption()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        // Clears the room name and restores the six-player default before the create panel opens,
        // so values from an earlier attempt are not reused.
        CentralVariables.ROOM_NAME = "";
        CentralVariables.MAX_PLAYERS = 6;
        ShowScreen(CentralVariables.Screen.CREATEPRIVATEROOM);
    }

    public void CreatePrivateRoom()
    {
        // Accepts 2 to 10 players: a typed "8" passes and creates the room, while "1" or "11"
        // shows "Invalid Input" for two seconds and creates nothing.
        if (CentralVariables.MAX_PLAYERS > 1 && CentralVariables.MAX_PLAYERS <= 10)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
            manager.CreatePrivateRoom();
        }
        else
        {
            StartCoroutine(ErrorMessageCreateRoom("Invalid Input"));
        }
    }

    public void SendAppInvitations()
    {
        // Opens the mobile Facebook app-invite dialog with a fixed app link and preview image; the
        // raw result is only logged.
        FB.Mobile.AppInvite(new System.Uri("https://fb.me/YOUR_APP_LINK_ID"), new System.Uri("https://images.example/invite-preview.png"), result =>
        {
            DebugText(result.RawResult);
        });
    }

    public void OpenFacebookInvitePanel()
    {
        // Facebook invites start at two players, written to the Facebook count label after the
        // redeal and outburst sprites have been synced.
        setupRedealAndOutburstButtons();
        CentralVariables.MAX_PLAYERS = 2;
        MaxPlayersFB.text = CentralVariables.MAX_PLAYERS + "";
        PanelFacebookInvite.SetActive(true);
    }

    void setupRedealAndOutburstButtons()
    {
        // Brings the online, Facebook and LAN copies of each toggle in line with the shared flags;
        // outburst uses the same on and off sprites as redeal.
        if (!CentralVariables.IS_REDEAL_MULTIPLAYER)
        {
            RedealButton.GetComponent<Image>().sprite = redealOffSprite;
            RedealButtonFB.GetComponent<Image>().sprite = redealOffSprite;
            RedealButtonLAN.GetComponent<Image>().sprite = redealOffSprite;
        }
        else
        {
            RedealButton.GetComponent<Image>().sprite = redealOnSprite;
            RedealButtonFB.GetComponent<Image>().sprite = redealOnSprite;
            RedealButtonLAN.GetComponent<Image>().sprite = redealOnSprite;
        }

        if (!CentralVariables.ALLOW_OUTBURST)
        {
            OutburstButton.GetComponent<Image>().sprite = redealOffSprite;
            OutburstButtonFB.GetComponent<Image>().sprite = redealOffSprite;
            OutburstButtonLAN.GetComponent<Image>().sprite = redealOffSprite;
        }
        else
        {
            OutburstButton.GetComponent<Image>().sprite = redealOnSprite;
            OutburstButtonFB.GetComponent<Image>().sprite = redealOnSprite;
            OutburstButtonLAN.GetComponent<Image>().sprite = redealOnSprite;
        }
    }

    public void InviteFacebookFriends()
    {
        // Random.Next excludes its upper bound, so generated room names run from 100000 to 999998.
        CentralVariables.ROOM_NAME = RandomRoomIDGenerator.Next(100000, 999999) + "";
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
        CentralVariables.IS_MANUAL_CONNECT = true;
        CentralVariables.IS_AUTO_CONNECT = false;
        CentralVariables.IS_PLAYER_CONNECTED = false;
        CentralVariables.IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN = false;

        PanelNoInternet.SetActive(false);

        playerIP_Host.text = string.Empty;
        playerIP.text = string.Empty;

        //If user didnot logged in
        if (!CentralVariables.PLAYER_DATA.isFacebookLogin)
        {
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, result =>
            {
                if (FB.IsLoggedIn)
                {
                    AccessToken aToken = AccessToken.CurrentAccessToken;
                    DebugText(aToken.UserId);
                    foreach (string perm in aToken.Permissions)
                    {
                        DebugText(perm);
                    }

                    // The id field of this response is read below together with the two name
                    // fields.
                    FB.API("/me?fields=first_name,last_name", HttpMethod.GET, loginresult =>
                    {
                        DebugText(loginresult.RawResult);
                        if (loginresult.Error == null)
                        {
                            // A fresh PlayerStats replaces CentralVariables.PLAYER_DATA, so won
                            // and lost counts start at 0 instead of carrying over from the
                            // previous profile.
                            PlayerStats playerData = new PlayerStats();
                            playerData.Player_name = loginresult.ResultDictionary["first_name"] + " " + loginresult.ResultDictionary["last_name"];
                            playerData.Player_games_lost = 0;
                            playerData.Player_games_won = 0;
                            playerData.FacebookId = loginresult.ResultDictionary["id"].ToString();
                            // On this path the local file: path from DownloadImage is stored as
                            // Player_imageURL, which LoadImage later opens through WWW because
                            // isFacebookLogin is true.
                            StartCoroutine(DownloadImage("http://graph.facebook.com/" + loginresult.ResultDictionary["id"] + "/picture?height=64&width=64", (downloadedPath) =>
                            {
                                playerData.Player_imageURL = downloadedPath;
                                playerData.isFacebookLogin = true;
                                CentralVariables.PLAYER_DATA = playerData;
                                CentralVariables.PLAYER_LOGGED_IN = true;
                                // The Facebook user id and token become Photon custom
                                // authentication, set before WaitForPhotonLoginUsingFacebook calls
                                // ConnectToServer.
                                PhotonNetwork.AuthValues = new AuthenticationValues();
                                PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
                                PhotonNetwork.AuthValues.UserId = aToken.UserId;
                                PhotonNetwork.AuthValues.AddAuthParameter("token", aToken.TokenString);
                                StartCoroutine(WaitForPhotonLoginUsingFacebook());
                            }));
                        }
                        else
                        {
                            DebugText(loginresult.Error);
                        }

                    });
                }
                else
                {
                    DebugText("User cancelled login");
                }
            });
        }
        else
        {
            // The stored profile says Facebook, but the SDK may have no session, so FB.IsLoggedIn
            // decides whether the current token can be reused.
            if (FB.IsLoggedIn)
            {
                AccessToken aToken = AccessToken.CurrentAccessToken;
                DebugText(aToken.UserId);
                foreach (string perm in aToken.Permissions)
                {
                    DebugText(perm);
                }
                PhotonNetwork.AuthValues = new AuthenticationValues();
                PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
                PhotonNetwork.AuthValues.UserId = aToken.UserId;
                PhotonNetwork.AuthValues.AddAuthParameter("token", aToken.TokenString);
                StartCoroutine(WaitForPhotonLoginUsingFacebook());
            }
            else
            {
                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(perms, result =>
                {
                    if (FB.IsLoggedIn)
                    {
                        AccessToken aToken = AccessToken.CurrentAccessToken;
                        DebugText(aToken.UserId);
                        foreach (string perm in aToken.Permissions)
                        {
                            DebugText(perm);
                        }

                        FB.API("/me?fields=first_name,last_name", HttpMethod.GET, loginresult =>
                        {
                            DebugText(loginresult.RawResult);
                            if (loginresult.Error == null)
                            {
                                PlayerStats playerData = new PlayerStats();
                                playerData.Player_name = loginresult.ResultDictionary["first_name"] + " " + loginresult.ResultDictionary["last_name"];
                                playerData.Player_games_lost = 0;
                                playerData.Player_games_won = 0;
                                playerData.FacebookId = loginresult.ResultDictionary["id"].ToString();

                                //Query the API for the pricture to display
                                FB.API(
                                       "/me?fields=picture.width(200).height(200)",
                                       Facebook.Unity.HttpMethod.GET, FacebookPicURLResult =>
                                       {
                                           if (FacebookPicURLResult.Error == null)
                                           {
                                               // Expects the response shape picture, then data,
                                               // then url; the as casts yield null on any other
                                               // shape, and the following index then throws instead
                                               // of reaching the else branch.
                                               var pictureResponse = (Json.Deserialize(FacebookPicURLResult.RawResult) as Dictionary<string, object>);
                                               string FacebookImageURL = ((pictureResponse["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string;
                                               StartCoroutine(DownloadImage(FacebookImageURL, (downloadedPath) =>
                                               {
                                                   // Unlike the first branch, the remote URL is kept in
                                                   // Player_imageURL and the local file path in
                                                   // Player_imageName.
                                                   playerData.Player_imageURL = FacebookImageURL;
                                                   playerData.Player_imageName = downloadedPath;
                                                   playerData.isFacebookLogin = true;
                                                   CentralVariables.PLAYER_DATA = playerData;
                                                   CentralVariables.PLAYER_LOGGED_IN = true;
                                                   PhotonNetwork.AuthValues = new AuthenticationValues();
                                                   PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
                                                   PhotonNetwork.AuthValues.UserId = aToken.UserId;
                                                   PhotonNetwork.AuthValues.AddAuthParameter("token", aToken.TokenString);
                                                   StartCoroutine(WaitForPhotonLoginUsingFacebook());
                                               }));
                                           }
                                           else
                                           {
                                               Debug.Log("Error retreiving image: " + FacebookPicURLResult.Error);
                                           }
                                       });
                            }
                            else
                            {
                                DebugText(loginresult.Error);
                            }

                        });
                    }
                    else
                    {
                        DebugText("User cancelled login");
                    }
                });
            }
        }
    }

    public void OpenJoinRoomFBPanel()
    {
        // Sets the internet connection type before the join panel opens, since joining later goes
        // through Photon.
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
        PanelJoinRoomFB.SetActive(true);
    }

    public void CancelJoinRoomFB()
    {
        PanelJoinRoomFB.SetActive(false);
    }

    public void JoinRoomFB()
    {
        // An empty id shows a two-second message and stops; any non-empty text is passed on
        // unchecked as the room name.
        if (FBroomID.Equals(string.Empty))
        {
            StartCoroutine(ErrorMessageCreateRoom("Enter a room id to join."));
            return;
        }
        CentralVariables.QUICKMATCH = false;
        manager.StartWaiting();
        CentralVariables.ROOM_NAME_FROM_FACEBOOK = FBroomID;
        // Reuses the deep-link join path: JoinExistingGame(true) clears this flag again at once,
        // then connects and joins ROOM_NAME_FROM_FACEBOOK.
        CentralVariables.CAME_FROM_DEEPLINKING = true;
        StartCoroutine(JoinExistingGame(true));
        RoomIDShareContainer.SetActive(false);
    }

    void CheckFacebookLogin(Action Callback)
    {
        //If user didnot logged in
        if (!CentralVariables.PLAYER_DATA.isFacebookLogin)
        {
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, result =>
            {
                if (FB.IsLoggedIn)
                {
                    AccessToken aToken = AccessToken.CurrentAccessToken;
                    DebugText(aToken.UserId);
                    foreach (string perm in aToken.Permissions)
                    {
                        DebugText(perm);
                    }

                    FB.API("/me?fields=first_name,last_name", HttpMethod.GET, loginresult =>
                    {
                        DebugText(loginresult.RawResult);
                        if (loginresult.Error == null)
                        {
                            PlayerStats playerData = new PlayerStats();
                            playerData.Player_name = loginresult.ResultDictionary["first_name"] + " " + loginresult.ResultDictionary["last_name"];
                            playerData.Player_games_lost = 0;
                            playerData.Player_games_won = 0;
                            playerData.FacebookId = loginresult.ResultDictionary["id"].ToString();

                            //Query the API for the pricture to display
                            FB.API(
                                   "/me?fields=picture.width(200).height(200)",
                                   Facebook.Unity.HttpMethod.GET, FacebookPicURLResult =>
                                   {
                                       if (FacebookPicURLResult.Error == null)
                                       {
                                           var pictureResponse = (Json.Deserialize(FacebookPicURLResult.RawResult) as Dictionary<string, object>);
                                           string FacebookImageURL = ((pictureResponse["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string;
                                           StartCoroutine(DownloadImage(FacebookImageURL, (downloadedPath) =>
                                           {
                                               playerData.Player_imageURL = FacebookImageURL;
                                               playerData.Player_imageName = downloadedPath;
                                               playerData.isFacebookLogin = true;
                                               CentralVariables.PLAYER_DATA = playerData;
                                               CentralVariables.PLAYER_LOGGED_IN = true;
                                               Callback();
                                           }));
                                       }
                                       else
                                       {
                                           Debug.Log("Error retreiving image: " + FacebookPicURLResult.Error);
                                       }
                                   });
                        }
                        else
                        {
                            DebugText(loginresult.Error);
                        }

                    });
                }
                else
                {
                    DebugText("User cancelled login");
                }
            });
        }
        else
        {
            if (FB.IsLoggedIn)
            {
                AccessToken aToken = AccessToken.CurrentAccessToken;
                DebugText(aToken.UserId);
                foreach (string perm in aToken.Permissions)
                {
                    DebugText(perm);
                }
                // A live session with a stored Facebook profile calls back at once without
                // touching PLAYER_DATA.
                Callback();
            }
            else
            {
                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(perms, result =>
                {
                    if (FB.IsLoggedIn)
                    {
                        AccessToken aToken = AccessToken.CurrentAccessToken;
                        DebugText(aToken.UserId);
                        foreach (string perm in aToken.Permissions)
                        {
                            DebugText(perm);
                        }

                        FB.API("/me?fields=first_name,last_name", HttpMethod.GET, loginresult =>
                        {
                            DebugText(loginresult.RawResult);
                            if (loginresult.Error == null)
                            {
                                PlayerStats playerData = new PlayerStats();
                                playerData.Player_name = loginresult.ResultDictionary["first_name"] + " " + loginresult.ResultDictionary["last_name"];
                                playerData.Player_games_lost = 0;
                                playerData.Player_games_won = 0;
                                playerData.FacebookId = loginresult.ResultDictionary["id"].ToString();

                                //Query the API for the pricture to display
                                FB.API(
                                       "/me?fields=picture.width(200).height(200)",
                                       Facebook.Unity.HttpMethod.GET, FacebookPicURLResult =>
                                       {
                                           if (FacebookPicURLResult.Error == null)
                                           {
                                               var pictureResponse = (Json.Deserialize(FacebookPicURLResult.RawResult) as Dictionary<string, object>);
                                               string FacebookImageURL = ((pictureResponse["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string;
                                               StartCoroutine(DownloadImage(FacebookImageURL, (downloadedPath) =>
                                               {
                                                   playerData.Player_imageURL = FacebookImageURL;
                                                   playerData.Player_imageName = downloadedPath;
                                                   playerData.isFacebookLogin = true;
                                                   CentralVariables.PLAYER_DATA = playerData;
                                                   CentralVariables.PLAYER_LOGGED_IN = true;
                                                   Callback();
                                               }));
                                           }
                                           else
                                           {
                                               Debug.Log("Error retreiving image: " + FacebookPicURLResult.Error);
                                           }
                                       });
                            }
                            else
                            {
                                DebugText(loginresult.Error);
                            }

                        });
                    }
                    else
                    {
                        DebugText("User cancelled login");
                    }
                });
            }
        }
    }

    public void ShareRoomID()
    {
        // Raises Photon's resend limits before the share chooser puts the app in the background;
        // this client is also marked as the former master and quick match is turned off.
        PhotonNetwork.MaxResendsBeforeDisconnect = 25;
        PhotonNetwork.networkingPeer.SentCountAllowance = 20;
        CentralVariables.I_WAS_MASTER = true;
        CentralVariables.QUICKMATCH = false;
        string msg = "Let's play pickle cards. Join my room. Room ID: " + CentralVariables.ROOM_NAME;
        // Read by OnApplicationPause: when the app resumes, TryReconnectingAsMaster watches the
        // connection and rejoins ROOM_NAME as master if it has dropped.
        openedShareRoomID = true;
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

        // The intent is built as ACTION_SEND with type text/plain and the message in EXTRA_TEXT,
        // then wrapped in a chooser and started from Unity's current activity; these
        // AndroidJavaClass calls work only on an Android player.
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), msg);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share room code");
        currentActivity.Call("startActivity", jChooser);
    }

    public void GetRoomID(string _roomID)
    {
        // Input handler for the Facebook join field; JoinRoomFB reads the stored value.
        FBroomID = _roomID;
    }

    public void ShowRoomID()
    {

    }

    public void HideRoomID()
    {

    }

    IEnumerator WaitForPhotonLoginUsingFacebook()
    {
        // Connects with the AuthValues set by the caller, creates the Facebook private room, shows
        // its name in the share container and then calls manager.FinishWaiting; each step waits on
        // the result of the one before.
        manager.ConnectToServer();
        yield return new WaitUntil(() => { return PhotonNetwork.connectedAndReady == true; });
        manager.CreateFacebookPrivateRoom();
        // PhotonNetwork.room stays null until the room has been entered, so the name is read only
        // after this wait.
        yield return new WaitUntil(() => { return PhotonNetwork.room != null; });
        roomIDTextFB.text = "RoomID: " + PhotonNetwork.room.Name;
        RoomIDShareContainer.SetActive(true);
        // Logged only; FinishWaiting is called either way.
        if (!PhotonNetwork.connected)
        {
            DebugText("DISCONNECTED after AppRequest");
        }
        manager.FinishWaiting();
    }

    IEnumerator RetryConnectingToPhoton(IEnumerable<string> To)
    {
        // Clears IS_INVITING_FRIENDS first, then reconnects, creates a fresh Facebook private room
        // and sends an in-game invitation to each id in To before starting
        // TryReconnectingAsMaster.
        CentralVariables.IS_INVITING_FRIENDS = false;
        manager.ConnectToServer();
        yield return new WaitUntil(() => { return PhotonNetwork.connectedAndReady == true; });
        manager.CreateFacebookPrivateRoom();
        yield return new WaitUntil(() => { return PhotonNetwork.room != null; });
        // The invitation carries the name of the room just created, serialized to JSON, so
        // recipients are sent to that room.
        PhotonInvite invite = new PhotonInvite();
        invite.inviteMessage = CentralVariables.PLAYER_DATA.Player_name + " has challenged you in a game.";
        invite.SenderName = CentralVariables.PLAYER_DATA.Player_name;
        invite.roomID = PhotonNetwork.room.Name;
        roomIDTextFB.text = "RoomID: " + invite.roomID;
        // Invitations go out only once the invites service reports a connection; this wait has no
        // time limit.
        if (!InGameInvitesManaget.Instance.IsConnected)
        {
            yield return new WaitUntil(() => { return InGameInvitesManaget.Instance.IsConnected; });
        }
        foreach (string to in To)
        {
            DebugText("Sending inviteMessage to: " + to + " details: " + JsonConvert.SerializeObject(invite));
            InGameInvitesManaget.Instance.SendInvitation(to, JsonConvert.SerializeObject(invite));
        }
        RoomIDShareContainer.SetActive(true);

        StartCoroutine(TryReconnectingAsMaster(invite.roomID));
    }

    IEnumerator TryReconnectingAsMaster(string RoomID)
    {
        // Polls every half second until IS_GAME_STARTED becomes true. After a drop it reconnects,
        // rejoins RoomID if not already in a room, and asks Photon to make this client master,
        // waiting until isMasterClient confirms it. After one success it stops reconnecting but
        // keeps polling until the game starts; each started instance has its own I_becameMaster.
        bool I_becameMaster = false;
        while (!CentralVariables.IS_GAME_STARTED)
        {
            // WaitForSeconds counts scaled time, so the loop stands still while Time.timeScale is
            // 0.
            yield return new WaitForSeconds(0.5f);
            if (!PhotonNetwork.connected && !I_becameMaster)
            {
                DebugText("Trying to reconnect");
                if (!PhotonNetwork.connected)
                    manager.ConnectToServer();
                // These waits have no timeout, so a connection or join that never completes holds
                // the coroutine here indefinitely.
                yield return new WaitUntil(() => { return PhotonNetwork.connectedAndReady == true; });
                if (PhotonNetwork.room == null)
                    manager.JoinPrivateRoomWithName(RoomID);
                yield return new WaitUntil(() => { return PhotonNetwork.room != null; });
                while (PhotonNetwork.room == null)
                {
                    yield return new WaitForEndOfFrame();
                }
                yield return new WaitForEndOfFrame();
                // SetMasterClient is a request that takes effect through the server, so the loop
                // below waits frame by frame until isMasterClient turns true.
                PhotonNetwork.SetMasterClient(PhotonNetwork.player);
                while (!PhotonNetwork.isMasterClient)
                {
                    yield return new WaitForEndOfFrame();
                }
                DebugText("I am master:" + PhotonNetwork.isMasterClient);
                I_becameMaster = PhotonNetwork.isMasterClient;
            }
        }
    }

    public void SendCodeViaFacebookInvite()
    {
        // Sends a Facebook app request limited to app users and to MAX_PLAYERS recipients,
        // carrying ROOM_NAME as data; on success each recipient also gets an in-game invitation
        // for the same room.
        CentralVariables.I_WAS_MASTER = true;
        CentralVariables.QUICKMATCH = false;
        FB.AppRequest(
            "I challenge you in Pickle Cards",
            filters: new List<object>() { "app_users" },
            maxRecipients: CentralVariables.MAX_PLAYERS,
            data: CentralVariables.ROOM_NAME,
            title: "Pickle cards multiplayer invite",
            callback: result =>
            {
                DebugText(result.RawResult);
                // Errors and cancellations only clear IS_INVITING_FRIENDS and end the waiting
                // state; no invitation is sent.
                if (result.Error != null)
                {
                    CentralVariables.IS_INVITING_FRIENDS = false;
                    manager.FinishWaiting();
                }
                else if (result.Cancelled)
                {
                    CentralVariables.IS_INVITING_FRIENDS = false;
                    manager.FinishWaiting();
                }
                else
                {
                    // When the dialog has left Photon disconnected, the reconnect coroutine starts
                    // and FinishWaiting is not called on this branch.
                    if (!PhotonNetwork.connected)
                    {
                        DebugText("DISCONNECTED after AppRequest response");
                        StartCoroutine(TryReconnectingAsMaster(CentralVariables.ROOM_NAME));
                    }
                    else
                    {
                        manager.FinishWaiting();
                    }
                    CentralVariables.IS_INVITING_FRIENDS = false;
                    // The invite uses ROOM_NAME, the same id that was sent as the app request's
                    // data.
                    PhotonInvite invite = new PhotonInvite();
                    invite.inviteMessage = CentralVariables.PLAYER_DATA.Player_name + " has challenged you in a game.";
                    invite.SenderName = CentralVariables.PLAYER_DATA.Player_name;
                    invite.roomID = CentralVariables.ROOM_NAME;
                    // result.To lists the recipient ids picked in the dialog, and each receives
                    // the same serialized invite.
                    foreach (string to in result.To)
                    {
                        DebugText("Sending inviteMessage to: " + to + " details: " + JsonConvert.SerializeObject(invite));
                        InGameInvitesManaget.Instance.SendInvitation(to, JsonConvert.SerializeObject(invite));
                    }
                    RoomIDShareContainer.SetActive(true);
                    StartCoroutine(TryReconnectingAsMaster(invite.roomID));
                }
            }
            );
    }

    /// <summary>
    /// Waits for the download to finish, then, if it succeeded, writes the bytes to one fixed file,
    /// ProfilePic.jpg, in persistentDataPath. It passes a file: URL to that file to the callback,
    /// and each successful download overwrites the previous picture.
    /// </summary>
    IEnumerator DownloadImage(string url, Action<string> callback)
    {
        WWW www = new WWW(url);
        while (!www.isDone)
        {
            yield return null;
        }
        if (www.error == null)
            System.IO.File.WriteAllBytes(Application.persistentDataPath + "/ProfilePic.jpg", www.bytes);
        callback("file:" + Application.persistentDataPath + "/ProfilePic.jpg");
    }


    public void GetRoomName(string _name)
    {
        // Input handler that stores the typed room name in CentralVariables.ROOM_NAME without
        // checks.
        CentralVariables.ROOM_NAME = _name;
    }

    public void GetMaxPlayer(string _maxPlayers)
    {
        int parsedNumber;
        // Text that does not parse becomes 0, which CreatePrivateRoom reports as "Invalid Input".
        CentralVariables.MAX_PLAYERS = int.TryParse(_maxPlayers, out parsedNumber) ? parsedNumber : 0;
    }

    /// <summary>
    /// Number of players has been increased. This will work when user want to set the max room capacity while creating a room. When a user is creating a room then he can increase the upper limit of max player to 6
    /// </summary>
    public void IncreaseNumberOfPlayers()
    {
        // The click sound plays only when the count changes, but the label is refreshed either
        // way: at 6 a press leaves 6 and redraws it.
        if (CentralVariables.MAX_PLAYERS < 6)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
            CentralVariables.MAX_PLAYERS++;
        }
        MaxPlayers.text = CentralVariables.MAX_PLAYERS + "";
    }

    public void DecreaseNumberOfPlayers()
    {
        // Lower bound is 2: from 3 one press gives 2, and a further press leaves 2.
        if (CentralVariables.MAX_PLAYERS > 2)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
            CentralVariables.MAX_PLAYERS--;
        }

        MaxPlayers.text = CentralVariables.MAX_PLAYERS + "";
    }

    public void ToggleRedeal()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        // Flips IS_REDEAL_MULTIPLAYER, mirrors it into IS_REDEAL_MULTIPLAYER_SETTING, and updates
        // only the button for the current connection type: the online button for Internet, the LAN
        // button otherwise.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (CentralVariables.IS_REDEAL_MULTIPLAYER)
            {
                CentralVariables.IS_REDEAL_MULTIPLAYER = false;
                CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
                RedealButton.GetComponent<Image>().sprite = redealOffSprite;
            }
            else
            {
                CentralVariables.IS_REDEAL_MULTIPLAYER = true;
                CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
                RedealButton.GetComponent<Image>().sprite = redealOnSprite;
            }
        }
        else
        {
            if (CentralVariables.IS_REDEAL_MULTIPLAYER)
            {
                CentralVariables.IS_REDEAL_MULTIPLAYER = false;
                CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
                RedealButtonLAN.GetComponent<Image>().sprite = redealOffSprite;
            }
            else
            {
                CentralVariables.IS_REDEAL_MULTIPLAYER = true;
                CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
                RedealButtonLAN.GetComponent<Image>().sprite = redealOnSprite;
            }
        }
    }

    public void ToggleOutburst()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        // Flips ALLOW_OUTBURST, which has no separate setting copy, and updates the online or LAN
        // button by connection type.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (CentralVariables.ALLOW_OUTBURST)
            {
                CentralVariables.ALLOW_OUTBURST = false;
                OutburstButton.GetComponent<Image>().sprite = redealOffSprite;
            }
            else
            {
                CentralVariables.ALLOW_OUTBURST = true;
                OutburstButton.GetComponent<Image>().sprite = redealOnSprite;
            }
        }
        else
        {
            if (CentralVariables.ALLOW_OUTBURST)
            {
                CentralVariables.ALLOW_OUTBURST = false;
                OutburstButtonLAN.GetComponent<Image>().sprite = redealOffSprite;
            }
            else
            {
                CentralVariables.ALLOW_OUTBURST = true;
                OutburstButtonLAN.GetComponent<Image>().sprite = redealOnSprite;
            }
        }
    }

    public void IncreaseNumberOfPlayersFB()
    {
        // Facebook-panel copies of the player-count buttons with the same 2 to 6 range, writing to
        // the Facebook label instead.
        if (CentralVariables.MAX_PLAYERS < 6)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
            CentralVariables.MAX_PLAYERS++;
        }
        MaxPlayersFB.text = CentralVariables.MAX_PLAYERS + "";
    }

    public void DecreaseNumberOfPlayersFB()
    {
        if (CentralVariables.MAX_PLAYERS > 2)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
            CentralVariables.MAX_PLAYERS--;
        }

        MaxPlayersFB.text = CentralVariables.MAX_PLAYERS + "";
    }

    public void ToggleRedealFB()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        // Facebook-panel toggles: same flag changes as the general toggles whatever the connection
        // type, but only the Facebook button sprite is updated.
        if (CentralVariables.IS_REDEAL_MULTIPLAYER)
        {
            CentralVariables.IS_REDEAL_MULTIPLAYER = false;
            CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
            RedealButtonFB.GetComponent<Image>().sprite = redealOffSprite;
        }
        else
        {
            CentralVariables.IS_REDEAL_MULTIPLAYER = true;
            CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING = CentralVariables.IS_REDEAL_MULTIPLAYER;
            RedealButtonFB.GetComponent<Image>().sprite = redealOnSprite;
        }
    }

    public void ToggleOutburstFB()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        if (CentralVariables.ALLOW_OUTBURST)
        {
            CentralVariables.ALLOW_OUTBURST = false;
            OutburstButtonFB.GetComponent<Image>().sprite = redealOffSprite;
        }
        else
        {
            CentralVariables.ALLOW_OUTBURST = true;
            OutburstButtonFB.GetComponent<Image>().sprite = redealOnSprite;
        }
    }

    public void JoinPrivateRoomOption()
    {
        ShowScreen(CentralVariables.Screen.JOINPRIVATEROOM);
    }

    public void ShowAllPlayersLeft()
    {
        Debug.Log("All players left");
        PanelAllPlayersLeft.SetActive(true);
    }

    public void JoinPrivateRoomWithName(string roomName)
    {
        // Thin forwards to MultiplayerManager so UI buttons can reach its room calls.
        manager.JoinPrivateRoomWithName(roomName);
    }

    public void CreatePublicRoom()
    {
        manager.CreatePublicRoom();
    }

    public void JoinRandomRoom()
    {
        manager.JoinPublicRoom();
    }

    /// <summary>
    /// This function will be called when the user wants to join a room. 
    /// </summary>
    public void ConnectionLanButtonPressed()
    {
        setupRedealAndOutburstButtons();
        RoomIDShareContainer.SetActive(false);
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.P2P;
        manager.AddEvents();
        CentralVariables.IS_PLAYER_CONNECTED = false;
        CentralVariables.IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN = false;

        if (CentralVariables.PLAYERS_NICK == string.Empty)
        {
            CentralVariables.PLAYERS_NICK = "Unknown";
        }
        ShowScreen(CentralVariables.Screen.LAN);

        if (Network.player.ipAddress == "0.0.0.0")
        {
            IPAddressLabel.SetActive(false);
            playerIP.text = "Not Connected to Network";
        }
        else
        {
            IPAddressLabel.SetActive(true);
            playerIP.text = Network.player.ipAddress.ToString();
            playerIP_Host.text = "MY IP ADDRESS\n" + Network.player.ipAddress.ToString();
        }
        manager.OpenJoinPanel();
    }

    public void DeactiveateEliminationPanel()
    {
        EliminationPanel.SetActive(false);
    }

    public void PlayAgainClicked()
    {
        // Counts the players in the session: Photon's room count online, or LAN connections plus
        // this machine. A LAN server with one client gives 1 + 1 = 2 and continues; alone it gives
        // 1 and nothing happens. Online this needs PhotonNetwork.room to be set.
        if ((CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet ? PhotonNetwork.room.PlayerCount : Network.connections.Length + 1) > 1)
        {
            // The press time is stored in CentralVariables, and which wait panels appear depends
            // on the connection type.
            CentralVariables.PlayAgainPressedTime = System.DateTime.Now;
            CentralVariables.IS_PLAYAGAIN_CLICKED = true;
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                PanelPlayAgainWaitCounter.SetActive(true);
                PanelPlayAgainWaitDraw.SetActive(true);
            }
            else
            {
                PanelPlayAgainWaitCounterLAN.SetActive(true);
            }
        }
    }

    public void ShowCreateRoomPanelLAN()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click);
        PanelCreateRoomLAN.SetActive(true);
    }

    public void ShowErrorMessage(string message)
    {
        // Shows the message in the error popup for two seconds through ErrorPopup.
        StartCoroutine(ErrorPopup(message));
    }

    public void ShowServerDisconnectionPopup(bool _show = true)
    {
        ServerDisconnectionPopupOnListingLAN.SetActive(_show);
    }

    public void ShowPanelOnlineFB(bool _active)
    {
        PanelOnlineFB.SetActive(_active);
    }

    public void ShowRestartingPopup(string message)
    {
        // Appends fixed text to the given name: "X" becomes "X Disconnected" followed by the line
        // about waiting for the server.
        RestartMessage.text = message.ToString() + " Disconnected\nWaiting For Server To Restart Round.";
        PanelRestart.SetActive(true);
    }

    public void HideRestartingPopup()
    {
        PanelRestart.SetActive(false);
    }

    public void ShowDisconnectionPopup(string _playerName)
    {
        PlayerDisconnected.text = _playerName.ToString() + " Disconnected";
        PanelDisconnection.SetActive(true);
        // Freezes scaled time; HideDisconnectionPopup does not restore it, while LeaveRoom and
        // LeaveRoomNew set it back to 1.
        Time.timeScale = 0;
    }

    public void HideDisconnectionPopup()
    {
        PanelDisconnection.SetActive(false);
    }

    public void ShowConnectionProblemPanel()
    {
        PanelConnectionProblem.SetActive(true);
    }

    public void HideConnectionProblemPanel()
    {
        PanelConnectionProblem.SetActive(false);
    }

    public void ActiveWinLoserPanel(string _winner)
    {
        // Fills the online or LAN result panel for the named winner with this player's chip
        // totals, hand count and won and lost counts, then loads the profile picture
        // asynchronously.
        Players _players = GetComponent<Players>();

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            PanelWinLoseOnline.SetActive(true);
            // Chips are counted against 36: at 0 or below the panel shows 36 deducted and 0
            // remaining; with 20 left it shows 16 deducted and 20 remaining.
            if (_players.chipsCount <= 0)
            {
                DebugText("GAMES_LOST_MULTI _ 3");
                ChipsDeductedWinLoseOnline.text = "36";
                ChipsRemainingWinLoseOnline.text = "0";
            }
            else
            {
                ChipsDeductedWinLoseOnline.text = (36 - _players.chipsCount).ToString();
                ChipsRemainingWinLoseOnline.text = _players.chipsCount.ToString();
            }
            PlayerNickWinLoseOnline.text = _winner;
            TotalHandsPlayedWinLoseOnline.text = CentralVariables.TOTAL_HANDS_PLAYED.ToString();
            GamesWonWinLoseOnline.text = CentralVariables.GAMES_WON_MULTI.ToString();
            GamesLostWinLoseOnline.text = CentralVariables.GAMES_LOST_MULTI.ToString();
            MyPlayerName_WIN.text = CentralVariables.PLAYER_DATA.Player_name;
            // The sprite arrives later through LoadImage's callback, so the image keeps its
            // previous sprite until the load finishes.
            StartCoroutine(LoadImage((LoadedSprite) =>
            {
                MyPlayerImage_WIN.sprite = LoadedSprite;
            }));
        }
        else
        {
            PanelWinLoseLAN.SetActive(true);
            if (GetComponent<Players>().chipsCount <= 0)
            {
                DebugText("GAMES_LOST_MULTI _ 4");
                ChipsDeductedWinLoseLAN.text = "36";
                ChipsRemainingWinLoseLAN.text = "0";
            }
            else
            {
                // The LAN branch applies the same 36-chip arithmetic to the LAN labels.
                ChipsDeductedWinLoseLAN.text = (36 - _players.chipsCount).ToString();
                ChipsRemainingWinLoseLAN.text = _players.chipsCount.ToString();
            }
            PlayerNickWinLoseLAN.text = _winner;
            TotalhandsPlayedWinLoseLAN.text = CentralVariables.TOTAL_HANDS_PLAYED.ToString();
            GamesWonWinLoseLAN.text = CentralVariables.GAMES_WON_MULTI.ToString();
            GamesLostWinLoseLAN.text = CentralVariables.GAMES_LOST_MULTI.ToString();
            MyPlayerName_LAN.text = CentralVariables.PLAYER_DATA.Player_name;
            StartCoroutine(LoadImage((LoadedSprite) =>
            {
                MyPlayerImage_LAN.sprite = LoadedSprite;
            }));
        }
    }

    public IEnumerator LoadImage(Action<Sprite> callback)
    {
        // Builds a sprite over the whole texture with a centred pivot and 100 pixels per unit.
        // Facebook profiles load Player_imageURL through WWW, which accepts web URLs and the file:
        // paths written by DownloadImage; other profiles load Player_imageName from a Resources
        // folder, and the texture must exist there or tex is null.
        if (CentralVariables.PLAYER_DATA.isFacebookLogin)
        {
            WWW www = new WWW(CentralVariables.PLAYER_DATA.Player_imageURL);
            while (!www.isDone)
            {
                yield return null;
            }
            Rect rec = new Rect(0, 0, www.texture.width, www.texture.height);
            callback(Sprite.Create(www.texture, rec, new Vector2(0.5f, 0.5f), 100));
        }
        else
        {
            Texture2D tex = Resources.Load(CentralVariables.PLAYER_DATA.Player_imageName, typeof(Texture2D)) as Texture2D;
            Rect rec = new Rect(0, 0, tex.width, tex.height);
            callback(Sprite.Create(tex, rec, new Vector2(0.5f, 0.5f), 100));
        }
    }

    public void ActiveWinLoserPanelForLastPlayer(string _winner)
    {
        // Fills the last-player result panel; it does not clamp the chip count, so 10 chips give
        // 26 deducted and 10 remaining, and any count is shown as it is.
        Players _players = GetComponent<Players>();
        PanelWinLoserOnlineLastPlayer.SetActive(true);
        ChipsDeductedWinLoseLastPlayer.text = (36 - _players.chipsCount).ToString();
        ChipsRemainingWinLoseLastPlayer.text = _players.chipsCount.ToString();
        PlayerNickLastPlayer.text = _winner;
        TotalHandsPlayedLastPlayer.text = CentralVariables.TOTAL_HANDS_PLAYED.ToString();
        GamesWonLastPlayer.text = CentralVariables.GAMES_WON_MULTI.ToString();
        GamesLostLastPlayer.text = CentralVariables.GAMES_LOST_MULTI.ToString();
        MyPlayerName_LastPlayer.text = CentralVariables.PLAYER_DATA.Player_name;
        StartCoroutine(LoadImage((LoadedSprite) =>
        {
            MyPlayerImage_LastPlayer.sprite = LoadedSprite;
        }));
    }

    IEnumerator ErrorPopup(string message)
    {
        // Shows the message for two seconds of scaled time. Overlapping calls share one panel, so
        // a second call made 1.5 seconds after the first is hidden when the first call's timer
        // ends half a second later.
        ErrorMessageUI.text = message;
        PanelErrorMessage.SetActive(true);
        yield return new WaitForSeconds(2f);
        PanelErrorMessage.SetActive(false);
        ErrorMessageUI.text = string.Empty;
    }

    public void ShowGamePlayErrorMessage(string _msg)
    {
        StartCoroutine(ErrorMessage(_msg));
    }

    public void ShowNoPlayerForPlayAgain(bool _show = true)
    {
        PanelNoPlayerForPlayAgain.SetActive(_show);
    }

    IEnumerator ErrorMessageCreateRoom(string message)
    {
        // Menu-level counterpart of ErrorPopup writing to ErrorMessageMenu, with the same
        // two-second timing and overlap behaviour.
        ErrorMessageMenu.text = message;
        ErrorMessageMenu.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        ErrorMessageMenu.gameObject.SetActive(false);
    }

    IEnumerator ErrorMessage(string message)
    {
        // In-game counterpart used by ShowGamePlayErrorMessage, writing to UIMessage.
        UIMessage.text = message;
        UIMessage.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        UIMessage.gameObject.SetActive(false);
    }

    public void Retry()
    {
        // Restarts matchmaking exactly as the quick-play button does.
        QuickplayPressed();
    }

    /// <summary>
    /// DO NOT CHANGE THIS FUNCTION
    /// </summary>
    /// <param name="message"></param>
    public void ShowError(string message)
    {
        ErrorMessageText.text = message;
        PanelError.SetActive(true);
        // Invoke looks HideError up by its name string, so renaming HideError would stop the panel
        // from closing without any compile error.
        Invoke("HideError", 2f);
    }

    public void HideError()
    {
        PanelError.SetActive(false);
    }
    #endregion

    private void OnApplicationPause(bool pause)
    {
        // Acts only on resume after ShareRoomID, and clears the flag so each share starts at most
        // one reconnect loop from here.
        if (!pause && openedShareRoomID)
        {
            StartCoroutine(TryReconnectingAsMaster(CentralVariables.ROOM_NAME));
            openedShareRoomID = false;
        }
    }

    public void DebugText(string message)
    {
        // All diagnostic output in this class goes through here to the Unity console.
        Debug.Log(message);
    }

    public void OnClickIncreasePingLimit()
    {
        // The limit moves in steps of 10 with no bounds, so from 10 two decreases reach -10.
        CentralVariables.PING_LIMIT += 10;
        pingLbl.text = CentralVariables.PING_LIMIT.ToString();
    }

    public void OnClickDecreasePingLimit()
    {
        CentralVariables.PING_LIMIT -= 10;
        pingLbl.text = CentralVariables.PING_LIMIT.ToString();
    }

    public void UpdateAveragePing(int _avg)
    {
    }

    public void ActivateSlowOrNoInternetPopup(int _avg)
    {
    }
}
