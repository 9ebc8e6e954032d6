/*
 * Runs a turn-based multiplayer card game over two transports: Photon rooms when
 * CentralVariables.CONNECTION_TYPE is Internet, and Unity's legacy Network/NetworkView RPCs
 * otherwise. The master client (or the LAN server) drives each phase by broadcasting RPCs and then
 * counting the RPC_* callbacks that come back, moving on once the count reaches the number of
 * players it is waiting for. The phases run in order: player setup, dealing, the optional
 * exchange, turn play, round end and game end. In Internet mode the shared state (dealer, game
 * state, current turn, hand and card counts) lives in Photon room custom properties, so a client
 * that becomes master can read it in OnPlayerDisconnected and resume. allPlayersInfo is a scratch
 * buffer that is flushed before each GetPlayer broadcast, because the waiting coroutines compare
 * its count against the player total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerManager : MonoBehaviour
{
    public static float AutoDealTimer = 9.0f;
    public static float AutoExchangeTimer = 40.0f;
    
    /// <summary>
    /// Maps a player index (an entry of turnList) to that player's position in the play order.
    /// SetTurnForAllPlayers builds it, for example {3:0, 0:1, 1:2, 2:3} when the dealer is index 2
    /// of four, and sends it to every client as JSON.
    /// </summary>
    [SerializeField]
    Dictionary<int, int> PlayerTurns;
    /// <summary>
    /// Local roster for Internet games, rebuilt by SavePhotonPlayersLocally and ordered by
    /// photonID. Its indexes are the indexes that dealerIndex, turnList and AskForExchange use, so
    /// every client must build it in the same order.
    /// </summary>
    [SerializeField]
    public List<GamePlayer> gamePlayers;
    public Text CurrentTurnText;
    public Text PlayerIDText, PlayerTurnText, PlayerIndexText; //those are just for testing only
    public Text CurrentDealerTextInRoom;
    /// <summary>
    /// Optional hook invoked from OnPlayerDisconnected with the departed PhotonPlayer and that
    /// player's PlayerIndex; it is skipped when nothing is subscribed.
    /// </summary>
    public static Action<PhotonPlayer, int> SetPlayerAsDisconnected;

    /// <summary>
    /// Transport back ends, fetched from components in Awake and selected by the multiplayerAPI
    /// property according to the connection type.
    /// </summary>
    private static MultiplayerAPI photonManager, lanManager;

    public PhotonView myPhotonView;
    public NetworkView myNetworkView;

    private Players netPlayer;
    
    public List<int> leaderPlayersInRound = new List<int>();

    public MenuMultiplayer menuMultiplayer;

    /// <summary>
    /// Buffer of per-player state gathered from GetPlayer replies in RPC_GetPlayersStateCallBack.
    /// Its count field is kept by hand next to AllPlayersList, and several coroutines spin until
    /// count reaches the player total, so it is flushed with FlushAllPlayersInfo before each new
    /// request.
    /// </summary>
    AllPlayersInfo allPlayersInfo = new AllPlayersInfo();
    /// <summary>
    /// Collects the allPlayersInfo entries of players who leave during a game; OnPlayerDisconnected
    /// adds to it.
    /// </summary>
    public AllPlayersInfo leftPlayersInfo = new AllPlayersInfo();
    /// <summary>
    /// Cards each player gets per deal. StartnewGame resets it to 7, RestartRound loads
    /// CARDS_COUNT_FOR_MASTER, and the game-end paths set it to the chips deducted. DealCards
    /// lowers it until the total dealt is 54 or less.
    /// </summary>
    public int numberOfCardsToDeal = 2;
    int numberOfPlayers, totalNumberOfCardsDealt, cardsCount, Turn;
    /// <summary>
    /// LAN roster built by MakeNetworkPlayers, with the server first and then each connection; in
    /// LAN mode a player's index is its position in this list.
    /// </summary>
    public static List<NetworkPlayer> networkPlayers = new List<NetworkPlayer>();

    InternetConnectivity internetConnectivity;
    /// <summary>
    /// True until a game has been set up once. It gates SetIndexForAllPlayer, the random dealer in
    /// MakeDealer and the NEW_DEALER reset, so a dealer chosen at game end survives into the next
    /// InitializeGame.
    /// </summary>
    bool isFirstGame = true;
    /// <summary>
    /// Player indexes in play order, starting with the seat after the dealer and ending with the
    /// dealer. It is cleared at the start of each initialization and rebuilt by MakeTurnList.
    /// </summary>
    [SerializeField]
    List<int> turnList = new List<int>();

    /// <summary>
    /// eliminatedPlayerCount is raised by the next-game callbacks and subtracted from player totals
    /// in LAN arithmetic and in the exchange share; _dealerIndex backs dealerIndex only in LAN
    /// mode.
    /// </summary>
    int eliminatedPlayerCount, _dealerIndex;
    DeckViewMP Dealer;
    /// <summary>
    /// replyCounter counts player-created and reset-deck replies. callBackCount is shared by the
    /// play-again, redeal, restart and player-info waits, so each wait resets it once it is
    /// satisfied.
    /// </summary>
    int replyCounter, callBackCount = 0;
    bool isPlayersCreated, isGameEnd, isPlaying, isExchanging, isExchangeDone;
    int handCount = 0;
    int CardPlayed;
    int indexOfDisconnectedPlayer;
    int trackOfDealerIndex;
    /// <summary>
    /// JSON of the last hand handled by RPC_PlayHandCallBack, compared with the next one to drop
    /// repeated deliveries.
    /// </summary>
    string previousCardsJson = string.Empty;
    Coroutine exchangeCoroutine;
    Coroutine SetTurnFailsafeCoroutine;
    /// <summary>
    /// Photon player who was last sent PlayHand by SetCurrentGameTurn.
    /// </summary>
    PhotonPlayer PlayerToPlayHand;
    /// <summary>
    /// Set by Redeal; once the restart wait finishes, it chooses between InitializeGameAfterRedeal
    /// and a full StartGame.
    /// </summary>
    bool isRedeal;
    /// <summary>
    /// Counts RestartingGame replies until every player in the room has answered.
    /// </summary>
    int restartCallBackCounter;
    Coroutine gameLoopCoroutine;
    int ping;
    bool canPlay;
    bool isGetPlayersDataAgainCallSent;
    /// <summary>
    /// Number of identical hand payloads ignored in a row; RPC_PlayHandCallBack accepts the fifth
    /// repeat and then resets this to zero.
    /// </summary>
    int noOfDuplicateCalls;

    /// <summary>
    /// Current dealer's index. In Internet mode it is stored in the NEW_DEALER room property, so
    /// all clients and a newly switched master read the same value; in LAN mode it is a plain
    /// field.
    /// </summary>
    int dealerIndex
    {
        get
        {
            // Reads straight from the room properties on each access, so a value set by another
            // client's master shows up here without a local copy.
            if(CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                return (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NEW_DEALER];
            else
            {
                return _dealerIndex;
            }
        }
        set
        {
            // Writes only the NEW_DEALER key; SetCustomProperties merges it into the existing room
            // properties and leaves the others in place.
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
                roomProps.Add(ROOM_PROPERTIES_STRING.NEW_DEALER, value);
                PhotonNetwork.room.SetCustomProperties(roomProps);
            }
            else
            {
                _dealerIndex = value;
            }
        }
    }

    #region Initialization

    /// <summary>
    /// Caches the sibling components and the two transport back ends. AddEvents in Start
    /// dereferences photonManager and lanManager, so this must run first, which Unity's
    /// Awake-before-Start order ensures for the same object.
    /// </summary>
    void Awake()
    {
        // Clears the game-end and game-started flags that the disconnect and lobby handlers test,
        // so a scene reload starts in the lobby state.
        CentralVariables.IS_GAME_END = false;
        // Stops the device screen from dimming during long waits for other players.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        CardsValue.MakeCardsValue();
        CentralVariables.IS_GAME_STARTED = false;
        myPhotonView = GetComponent<PhotonView>();
        myNetworkView = GetComponent<NetworkView>();
        netPlayer = GetComponent<Players>();
        internetConnectivity = GetComponent<InternetConnectivity>();
        
        photonManager = GetComponent<photonMultiplayer>();
        lanManager = GetComponent<LANMultiplayer>();
    }

    /// <summary>
    /// Subscribes to the back end of the connection type current at startup; ConnectToServer calls
    /// AddEvents again in case the type changed since.
    /// </summary>
    private void Start()
    {
        AddEvents();
    }

    /// <summary>
    /// Picks the Photon or LAN back end by the current connection type on each read, so changing
    /// CONNECTION_TYPE switches the returned API at once.
    /// </summary>
    public static MultiplayerAPI multiplayerAPI
    {
        get
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                return photonManager;
            }
            else
            {
                return lanManager;
            }
        }
    }

    #region CONNECTIONS AND PRIVATE/PUBLIC ROOMS

    /// <summary>
    /// Subscribes to the transport events, drops any existing Photon connection, then, for Internet
    /// play, checks reachability before connecting.
    /// </summary>
    public void ConnectToServer()
    {
        // AddEvents removes each handler before adding it, so this repeat call leaves exactly one
        // subscription per event.
        AddEvents();

        // SELF_DISCONNECTED marks this disconnect as one the player asked for, so the disconnect
        // handlers elsewhere can tell it apart from a dropped connection.
        if (PhotonNetwork.connected)
        {
            CentralVariables.SELF_DISCONNECTED = true;
            photonManager.Disconnect();
        }

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && PhotonNetwork.connected == false)
        {
            StartWaiting();
            // The connectivity check runs as a coroutine and reports through the callback. On
            // failure the waiting panel is hidden and the no-internet panel shown; on success the
            // panel stays up until a room or failure event calls FinishWaiting.
            StartCoroutine(internetConnectivity.checkInternetConnection((isConnected) =>
            {
                if (isConnected)
                {
                    photonManager.Connect();
                }
                else
                {
                    FinishWaiting();
                    menuMultiplayer.PanelNoInternet.SetActive(true);
                }
            }));
        }
    }

    /// <summary>
    /// Shows the waiting panel and asks the Photon back end to create a private room; OnRoomJoined
    /// or OnRoomJoinedFailed closes the panel.
    /// </summary>
    public void CreatePrivateRoom()
    {
        StartWaiting();
        photonManager.CreatePrivateRoom();
    }
    
    public void CreateFacebookPrivateRoom()
    {
        photonManager.CreateFacebookPrivateRoom();
        StartWaiting();
    }

    /// <summary>
    /// Same waiting pattern as room creation; the join result comes back through the subscribed
    /// Photon events.
    /// </summary>
    public void JoinPrivateRoom()
    {
        StartWaiting();
        photonManager.JoinPrivateRoom();
    }

    public void CreatePublicRoom()
    {
        StartWaiting();
        photonManager.CreatePublicRoom();
    }

    public void JoinPublicRoom()
    {
        StartWaiting();
        photonManager.JoinPublicRoom();
    }

    /// <summary>
    /// Joins a named private room and shows the waiting panel until a join event arrives.
    /// </summary>
    public void JoinPrivateRoomWithName(string roomName)
    {
        StartWaiting();
        photonManager.JoinPrivateRoomWithName(roomName);
    }

    public void HostLANServer()
    {
        if (Network.player.ipAddress == "0.0.0.0")
        {
            menuMultiplayer.ShowErrorMessage("Not Connected to Server");
        }
        else
        {
            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click);
            StartWaiting();
            lanManager.StartLANServer();
        }
    }

    /// <summary>
    /// Connects to CentralVariables.SERVER_IP without checking it first; joinLanServer is the
    /// variant that rejects an empty address.
    /// </summary>
    public void OpenJoinPanel()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click);
        StartWaiting();
        lanManager.Connect(CentralVariables.SERVER_IP);
    }

    /// <summary>
    /// Refuses an empty SERVER_IP with an error message; any other string is passed to the LAN back
    /// end as it is.
    /// </summary>
    public void joinLanServer()
    {
        if(CentralVariables.SERVER_IP != string.Empty)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click);
            StartWaiting();
            lanManager.Connect(CentralVariables.SERVER_IP);
        }
        else
        {
            menuMultiplayer.ShowErrorMessage("Enter Correct IP Adress");
        }
    }

    /// <summary>
    /// Shows the waiting panel and arms a 30-second timeout that hides it again. CancelInvoke runs
    /// first so repeated calls restart the timer instead of stacking several hide calls.
    /// </summary>
    public void StartWaiting()
    {
        if (menuMultiplayer != null && menuMultiplayer.PanelWaiting != null)
        {
            Debug.Log(">>>>> StartWaiting 2");
            menuMultiplayer.PanelWaiting.SetActive(true);
            // Invoke and CancelInvoke find HideWaitingPanel by its name string, so renaming that
            // method silently breaks the timeout.
            CancelInvoke("HideWaitingPanel");
            Invoke("HideWaitingPanel", 30f);
        }
    }

    void HideWaitingPanel()
    {
        menuMultiplayer.PanelWaiting.SetActive(false);
    }

    /// <summary>
    /// Keeps the waiting panel up while a deep link or friend invitation is in progress; the panel
    /// is hidden only outside those flows.
    /// </summary>
    public void FinishWaiting()
    {
        if (CentralVariables.CAME_FROM_DEEPLINKING || CentralVariables.IS_INVITING_FRIENDS)
            return;
        menuMultiplayer.PanelWaiting.SetActive(false);
    }

    /// <summary>
    /// Only LAN mode has work to do here; leaving an Internet room is handled elsewhere.
    /// </summary>
    public void Back()
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
        }
        else
        {
            lanManager.Disconnect();
        }
    }

    #endregion

    #endregion
    #region START GAME
    /// <summary>
    /// Broadcast to every client at game start so each rebuilds gamePlayers from
    /// PhotonNetwork.playerList, marking everyone connected and not spectating, and clears the
    /// record of highest cards played.
    /// </summary>
    [PunRPC]
    void SavePhotonPlayersLocally()
    {
        // Sets Photon's BackgroundTimeout to 25 seconds, so the connection can survive the app
        // being in the background for about that long.
        PhotonNetwork.BackgroundTimeout = 25;
        if (CentralVariables.HIGHEST_CARDS_PLAYED != null)
        {
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
        }
        else
        {
            CentralVariables.HIGHEST_CARDS_PLAYED = new List<int>();
        }
        // gamePlayers may be null when the serialized list was never assigned, so it is created
        // before Clear.
        if (gamePlayers == null)
        {
            gamePlayers = new List<GamePlayer>();
        }
        gamePlayers.Clear();
        //getting all players
        PlayerIDText.text = "Player ID: " + PhotonNetwork.player.ID;
        for (int j = 0; j < PhotonNetwork.playerList.Length; j++)
        {
            GamePlayer gamePlayer = new GamePlayer();
            gamePlayer.photonPlayer = PhotonNetwork.playerList[j];
            gamePlayer.isConnectedToGame = true;
            gamePlayer.IsSpectator = false;
            gamePlayers.Add(gamePlayer);
        }

        // Sorting by photonID gives every client the same order regardless of how playerList is
        // ordered locally, which keeps indexes such as dealerIndex meaning the same seat
        // everywhere.
        gamePlayers = gamePlayers.OrderBy(x => x.photonID).ToList();
    }

    #region allPlayersInfo sync
    /// <summary>
    /// Replaces the local buffer with the master's snapshot and hands it to the Players component,
    /// so clients that never collected replies themselves still see the full table.
    /// </summary>
    [PunRPC]
    public void SyncAllPlayersInfo(string _infoJson)
    {
        allPlayersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        GetComponent<Players>().SetAllPlayersInfo(allPlayersInfo);
    }

    #endregion

    #region Exchange

    /// <summary>
    /// Handles the answer of the player asked whether to exchange. The chosen count is stored
    /// globally; on yes the room enters EXCHANGING, the count is saved in
    /// CURRENT_EXCHANGE_CARDS_COUNT and Exchange prompts the first player, and on no everyone is
    /// shown No Exchange and play starts.
    /// </summary>
    [PunRPC]
    public void RPC_AskForExchangeCallBack(bool isExchanging, int _numberOfCards)
    {
        Debug.Log("RPC_AskForExchangeCallBack: " + _numberOfCards);
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = _numberOfCards;
        // A count of zero clears the exchange label in the Players UI.
        if (_numberOfCards == 0)
        {
            GetComponent<Players>().CardsToExchange.text = string.Empty;
        }
        if (isExchanging)
        {
            SetGameStateInRoomProperties(GAME_STATE.EXCHANGING);
            _numberOfCardsToExchange = Dealer.currentDeck.Count / (PhotonNetwork.playerList.Length - eliminatedPlayerCount);
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            // RPC_ExchangeCallBack and the disconnect handlers read this property back, so it must
            // hold the count before the first Exchange call.
            roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_EXCHANGE_CARDS_COUNT, _numberOfCards);
            PhotonNetwork.room.SetCustomProperties(roomProps);
            Exchange(_numberOfCards);
        }
        else
        {
            // ShowNoExchange opens the round-finish panel with the No Exchange text for about a
            // second on each client.
            myPhotonView.RPC("ShowNoExchange", PhotonTargets.All);
            ContinueGame();
        }
    }

    /// <summary>
    /// Runs each time a player finishes an exchange. It broadcasts the acknowledgement, counts the
    /// completion in CURRENT_HAND_COUNT and calls Exchange, which prompts the next player or, once
    /// everyone has exchanged, starts play.
    /// </summary>
    [PunRPC]
    public void RPC_ExchangeCallBack()
    {
        myPhotonView.RPC("AcknowledgExchange", PhotonTargets.All);
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
        int HANDCOUNT = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT];
        Debug.Log("Exchange hand count from room properties: " + HANDCOUNT);
        HANDCOUNT++;
        isExchanging = false;
        // With three active players the stored count goes 0→1→2, prompting the next player each
        // time; the third completion makes it 3, so isExchangeDone is set and the count is reset
        // to 0 before the hand-playing phase reuses it.
        if (HANDCOUNT >= GetConnectedNonSpectatorPlayers().Count)
        {
            isExchangeDone = true;
            HANDCOUNT = 0;
        }
        Debug.Log("Exchange hand count set to room properties: " + HANDCOUNT);
        roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT, HANDCOUNT);
        Debug.Log("CustomProperty SetCustomProperties RPC_ExchangeCallBack");
        PhotonNetwork.room.SetCustomProperties(roomProps);
        // The count is read back from room properties rather than from a field, so this still
        // works on a master that took over mid-exchange.
        Exchange((int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_EXCHANGE_CARDS_COUNT]);
    }

    #endregion

    #region Game Start
    /// <summary>
    /// The deal cards callback.
    /// </summary>
    [PunRPC]
    public void RPC_DealCallBack()
    {
        // The dealer's reply triggers the deal and then the exchange offer. The order matters:
        // AskForExchange uses numberOfCardsToDeal after DealCards has capped it.
        DealCards();
        AskForExchange();
    }

    /// <summary>
    /// Records the phase under CURRENT_GAME_STATE. OnPlayerDisconnected switches on this string to
    /// choose how to recover, so each phase change must pass through here.
    /// </summary>
    void SetGameStateInRoomProperties(string state)
    {
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
        roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_GAME_STATE, state);
        PhotonNetwork.room.SetCustomProperties(roomProps);
    }

    /// <summary>
    /// Needs more than one Photon player or at least one LAN connection; otherwise nothing is set
    /// up, although StopLANServer still runs.
    /// </summary>
    public void StartGame()
    {
        if (PhotonNetwork.playerList.Length > 1 || Network.connections.Length > 0)
        {
            // Every Photon client rebuilds and sorts gamePlayers before the master computes dealer
            // and turns from it.
            if (PhotonNetwork.playerList.Length > 1)
            {
                myPhotonView.RPC("SavePhotonPlayersLocally", PhotonTargets.All);
            }
            CentralVariables.IS_GAME_STARTED = true;
            SoundManager.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
            CentralVariables.I_WAS_MASTER = false;
            // For P2P the roster is built here and its size sent to all peers as a buffered RPC,
            // so peers that connect later also receive it.
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.P2P)
            {
                MakeNetworkPlayers();
                GetComponent<NetworkView>().RPC("GetPlayersUnet", RPCMode.AllBuffered, networkPlayers.Count);
            }
            else
            {
                // Closing the room stops new joiners once play has begun.
                PhotonNetwork.room.IsOpen = false;
            }
            InitializeGame();
        }
        // Runs on every path, including when the player check fails.
        lanManager.StopLANServer();
    }

    /// <summary>
    /// Resets the per-game room keys to their starting values. CURRENT_TURN is -1 because
    /// SetCurrentGameTurn and Exchange increment before use, making the first turn 0. NEW_DEALER is
    /// reset only on the first game, so a dealer picked at game end is kept.
    /// </summary>
    private void InitializeRoomCustomProperties()
    {
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
        if (isFirstGame)
        {
            roomProps.Add(ROOM_PROPERTIES_STRING.NEW_DEALER, -1);
        }
        roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_GAME_STATE, GAME_STATE.NOT_STARTED);
        roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT, 0);
        roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_TURN, -1);
        roomProps.Add(ROOM_PROPERTIES_STRING.CARDS_COUNT, 0);
        roomProps.Add(ROOM_PROPERTIES_STRING.Cards_Played_Till_Last_Round, 0);
        Debug.Log("CTest: setting: " + cardsCount);
        Debug.Log("CustomProperty SetCustomProperties InitializeRoomCustomProperties");
        PhotonNetwork.room.SetCustomProperties(roomProps);
    }

    public void MonitorCustomPropertiesPressed()
    {
        StartCoroutine(MonitorCustomProperties());
    }

    /// <summary>
    /// Debug coroutine that logs CURRENT_TURN once a second until it is stopped or the object is
    /// destroyed.
    /// </summary>
    IEnumerator MonitorCustomProperties()
    {
        yield return null;
        while (true)
        {
            Debug.Log("Monitor CURRENT_TURN : " + PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_TURN]);
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Sets up a deal on the master client (Internet) or the server (LAN); on other clients it only
    /// clears local state.
    /// </summary>
    public void InitializeGame()
    {
        Debug.Log("InitializeGame");
        // ASK_FOR_REDEAL is true for a normal deal; InitializeGameAfterRedeal sets it false.
        CentralVariables.ASK_FOR_REDEAL = true;
        isGameEnd = false;
        turnList.Clear();
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // The room keys are reset before the master's dealer and turn work, so the dealer
            // property exists before MakeDealer and MakeTurnList read it.
            InitializeRoomCustomProperties();
            SetGameStateInRoomProperties(GAME_STATE.NOT_STARTED);
            if (PhotonNetwork.isMasterClient)
            {
                // The order of the steps below matters. Indexes come first, then the dealer, the
                // dealer's deck, the turn list built from the dealer and the turn positions taken
                // from that list. Player creation and the dealer notification use both, and
                // GetDealer caches the dealer's deck view for DealCards.
                if (isFirstGame)
                {
                    SetIndexForAllPlayer();
                }

                MakeDealer();
                MakeDealerDeck();
                MakeTurnList();
                SetTurnForAllPlayers();
                // Cleared before CreatePlayers because RPC_PlayerCreatedCallBack counts the
                // replies from zero.
                replyCounter = 0;
                CreatePlayers();
                SetDealer();
                GetDealer();
            }
            else
            {
                Debug.Log("Not a Master Client");
            }
        }
        else
        {
            if (Network.isServer)
            {
                if (isFirstGame)
                {
                    SetIndexForAllPlayer();
                }
                MakeDealer();
                Debug.Log("Dealer index: " + dealerIndex);
                MakeDealerDeck();
                MakeTurnList();
                SetTurnForAllPlayers();
                CreatePlayers();
                SetDealer();
                GetDealer();
            }
        }
    }
    /// <summary>
    /// Sets the index for all player.
    /// </summary>
    void SetIndexForAllPlayer()
    {
        // Assigns each participant its seat index. Photon delegates this to the SetIndex RPC; LAN
        // gives each networkPlayers entry its position plus an integer ID made from its IPv4
        // address bytes.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            myPhotonView.RPC("SetIndex", PhotonTargets.All);
        }
        else
        {
            for (int i = 0; i < networkPlayers.Count; i++)
            {
                // The server applies its own entry with a direct call on its Players component;
                // every other peer gets the index by a targeted RPC.
                if (networkPlayers[i].ipAddress == Network.player.ipAddress)
                {
                    // BitConverter.ToInt32 reads the four address bytes as one int, and the same
                    // conversion is repeated in DealCards so that IDs match
                    // allPlayersInfo.playerID.
                    string tempPlayerID = BitConverter.ToInt32(System.Net.IPAddress.Parse(networkPlayers[i].ipAddress).GetAddressBytes(), 0).ToString();
                    Debug.Log(tempPlayerID);
                    GetComponent<Players>().SetIndexUNET(i, int.Parse(tempPlayerID));
                }
                else
                {
                    string tempPlayerID = BitConverter.ToInt32(System.Net.IPAddress.Parse(networkPlayers[i].ipAddress).GetAddressBytes(), 0).ToString();
                    myNetworkView.RPC("SetIndexUNET", networkPlayers[i], i, int.Parse(tempPlayerID));
                }
            }
        }
    }
    /// <summary>
    /// Makes the dealer.
    /// </summary>
    void MakeDealer()
    {
        // Picks a random dealer only on the first game. Random.Range with integer arguments
        // excludes the upper bound, so the result is a valid index from 0 to count-1; later games
        // keep the dealerIndex set at game or round end.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (isFirstGame)
            {
                dealerIndex = UnityEngine.Random.Range(0, gamePlayers.Count);
            }
        }
        else
        {
            if (isFirstGame)
            {
                dealerIndex = UnityEngine.Random.Range(0, networkPlayers.Count);
            }
        }
    }
    /// <summary>
    /// Makes the dealer deck.
    /// </summary>
    void MakeDealerDeck()
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            myPhotonView.RPC("MakeDealerDeck", PhotonTargets.All);
        }
        else
        {
            myNetworkView.RPC("MakeDealerDeckUnet", RPCMode.All);
        }
    }
    /// <summary>
    /// Construct the Player's turn list.
    /// </summary>
    void MakeTurnList()
    {
        // Lists every player index once, starting after the dealer and wrapping to 0, so the
        // dealer comes last. With four players and dealer 2 the list is [3,0,1,2]; with dealer 3
        // the first candidate 4 wraps at once, giving [0,1,2,3].
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            int tempDealerIndex = dealerIndex + 1;
            for (int i = 0; i < gamePlayers.Count; i++)
            {
                // tempDealerIndex reaches the count at most once per pass, where it restarts at 0.
                if (tempDealerIndex < gamePlayers.Count)
                {
                    turnList.Add(tempDealerIndex);
                    tempDealerIndex++;
                }
                else
                {
                    tempDealerIndex = 0;
                    turnList.Add(tempDealerIndex);
                    tempDealerIndex++;
                }
            }
        }
        else
        {
            int tempDealerIndex = dealerIndex + 1;
            for (int i = 0; i < networkPlayers.Count; i++)
            {
                if (tempDealerIndex < networkPlayers.Count)
                {
                    turnList.Add(tempDealerIndex);
                    tempDealerIndex++;
                }
                else
                {
                    tempDealerIndex = 0;
                    turnList.Add(tempDealerIndex);
                    tempDealerIndex++;
                }
            }
        }
    }
    /// <summary>
    /// Sets each player's turn value.
    /// </summary>
    void SetTurnForAllPlayers()
    {
        // Sends each player its position in turnList. Photon gets one JSON dictionary broadcast
        // together with the redeal and outburst flags; LAN gets one message per peer.
        Debug.Log("SetTurnForAllPlayers");
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (PlayerTurns != null)
                PlayerTurns.Clear();
            // Dictionary.Add throws on a repeated key, so turnList must hold each player index at
            // most once, as MakeTurnList guarantees.
            PlayerTurns = new Dictionary<int, int>();
            for (int j = 0; j < gamePlayers.Count; j++)
            {
                PlayerTurns.Add(turnList[j], j);
            }
            var JSONPlayerTurns = JsonConvert.SerializeObject(PlayerTurns);
            myPhotonView.RPC("SetTurn", PhotonTargets.All, JSONPlayerTurns, CentralVariables.IS_REDEAL_MULTIPLAYER, CentralVariables.ALLOW_OUTBURST);
        }
        else
        {
            for (int j = 0; j < networkPlayers.Count; j++)
            {
                // networkPlayers[turnList[j]] is the peer whose turn position is j; the server
                // applies its own value directly.
                if (networkPlayers[turnList[j]].ipAddress == Network.player.ipAddress)
                {
                    GetComponent<Players>().SetTurnUnet(j, CentralVariables.IS_REDEAL_MULTIPLAYER, CentralVariables.ALLOW_OUTBURST);
                }
                else
                {
                    myNetworkView.RPC("SetTurnUnet", networkPlayers[turnList[j]], j, CentralVariables.IS_REDEAL_MULTIPLAYER, CentralVariables.ALLOW_OUTBURST);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the players.
    /// </summary>
    void CreatePlayers()
    {
        // Tells every client how many seats to create and the play order. Photon sends turnList as
        // a string array and LAN sends it wrapped in TurnListJson; the replies are counted by
        // RPC_PlayerCreatedCallBack.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // Counts connected players only, so seats of players who have left are not created.
            numberOfPlayers = GetConnectedPlayers().Count;
            string[] turnListToStringArray = CentralVariables.ListToString(turnList);
            myPhotonView.RPC("SetPlayer", PhotonTargets.All, numberOfPlayers, turnListToStringArray);
        }
        else
        {
            numberOfPlayers = networkPlayers.Count;
            TurnListJson turnListJson = new TurnListJson();
            turnListJson.turnList = turnList;
            myNetworkView.RPC("SetPlayerUnet", RPCMode.All, numberOfPlayers, UtilsScript.GetJSONFromObject(turnListJson));
        }
    }
    /// <summary>
    /// Sets the dealer.
    /// </summary>
    void SetDealer()
    {
        // Notifies the dealer privately and puts every client into the wait-for-deal state. The
        // dealer's reply arrives as RPC_DealCallBack.
        Debug.Log("SetDealer1");
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // Wraps an index one past the end back to 0, as the next-round and restart paths can
            // produce.
            if (dealerIndex == gamePlayers.Count)
            {
                dealerIndex = 0;
            }
            myPhotonView.RPC("SetDealer", gamePlayers[dealerIndex].photonPlayer, -1);
            myPhotonView.RPC("WaitForDeal", PhotonTargets.All);
        }
        else
        {
            // LAN dealer: the server sets itself as dealer with a direct call, otherwise the
            // chosen peer gets the RPC.
            if (networkPlayers[dealerIndex].ipAddress == Network.player.ipAddress)
            {
                GetComponent<Players>().SetDealerUnet();
            }
            else
            {
                myNetworkView.RPC("SetDealerUnet", networkPlayers[dealerIndex]);
            }
            myNetworkView.RPC("WaitForDealerUnet", RPCMode.All);
        }
    }

    /// <summary>
    /// Caches the dealer deck view held by the Players component; DealCards and AskForExchange
    /// shuffle, pop and rebuild through this reference.
    /// </summary>
    void GetDealer()
    {
        Dealer = GetComponent<Players>().Dealer;
    }

    /// <summary>
    /// Deals the cards.
    /// </summary>
    void DealCards()
    {
        // Caps the per-player count, records the totals in room properties, then gives each
        // in-game player numberOfCardsToDeal cards from the shuffled dealer deck. Each hand is
        // sent privately, and all clients are told to remove the same cards from their dealer
        // copies.
        bool _isInGame = false;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // Lowers the per-player count one step at a time until the total fits in 54. With nine
            // players and seven cards, 63 becomes 54 at six cards each; four players at seven
            // cards stay at 28.
            while (numberOfCardsToDeal * GetConnectedNonSpectatorPlayers().Count > 54)
            {
                numberOfCardsToDeal--;
            }
            // The product is stored as NUMBER_OF_CARDS_DEALT; SetCurrentGameTurn compares the
            // running CARDS_COUNT with it to tell a game end from a round end.
            totalNumberOfCardsDealt = numberOfCardsToDeal * GetConnectedNonSpectatorPlayers().Count;
        }
        else
        {
            while (numberOfCardsToDeal * (networkPlayers.Count - eliminatedPlayerCount) > 54)
            {
                numberOfCardsToDeal--;
            }
            totalNumberOfCardsDealt = numberOfCardsToDeal * (networkPlayers.Count - eliminatedPlayerCount);
        }
        CardsJson cards = new CardsJson();
        Dealer.ShuffleDeck();
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            roomProps.Add(ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT, totalNumberOfCardsDealt);
            roomProps.Add(ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_TO_DEAL, numberOfCardsToDeal);

            PhotonNetwork.room.SetCustomProperties(roomProps);
            var connectedPlayers = GetConnectedNonSpectatorPlayers();
            if (CentralVariables.IS_CUSTOM_CARDS)
            {

                foreach (GamePlayer player in connectedPlayers)
                {
                    _isInGame = false;
                    // A player gets cards only when allPlayersInfo marks it isInGame; a player
                    // with no entry keeps the false default and is skipped. This loop has no
                    // break, so the last matching entry decides.
                    for (int i = 0; i < allPlayersInfo.count; i++)
                    {
                        if (allPlayersInfo.AllPlayersList[i].playerID == player.photonPlayer.ID)
                        {
                            _isInGame = allPlayersInfo.AllPlayersList[i].isInGame;
                        }
                    }
                    if (_isInGame)
                    {
                        if (player.photonPlayer.IsMasterClient)
                        {
                            // In custom-card mode the master gets the fixed DealCustomCards list,
                            // which is removed from the deck, while the others draw normally after
                            // another shuffle.
                            cards.cards = DealCustomCards();
                            Dealer.PopOutCardsFromDeck(cards.cards);
                        }
                        else
                        {
                            Dealer.ShuffleDeck();
                            for (int cardIndex = 0; cardIndex < numberOfCardsToDeal; cardIndex++)
                            {
                                cards.cards.Add(Dealer.PopoutCardFromDeck());
                            }
                        }
                        myPhotonView.RPC("GetCardsForDeck", player.photonPlayer, UtilsScript.GetJSONFromObject(cards));
                        myPhotonView.RPC("RemoveDealtCardsFromDealer", PhotonTargets.All, UtilsScript.GetJSONFromObject(cards));
                        // The same CardsJson is reused for every player, so its list is cleared
                        // after both RPCs have been sent.
                        cards.cards.Clear();
                    }
                }
            }
            else
            {
                Dealer.ShuffleDeck();
                foreach (GamePlayer player in GetConnectedNonSpectatorPlayers())
                {
                    _isInGame = false;
                    for (int i = 0; i < allPlayersInfo.count; i++)
                    {
                        if (allPlayersInfo.AllPlayersList[i].playerID == player.photonID)
                        {
                            _isInGame = allPlayersInfo.AllPlayersList[i].isInGame;
                            break;
                        }
                    }
                    if (_isInGame)
                    {
                        for (int i = 0; i < numberOfCardsToDeal; i++)
                        {
                            cards.cards.Add(Dealer.PopoutCardFromDeck());
                        }
                        myPhotonView.RPC("GetCardsForDeck", player.photonPlayer, UtilsScript.GetJSONFromObject(cards));
                        myPhotonView.RPC("RemoveDealtCardsFromDealer", PhotonTargets.All, UtilsScript.GetJSONFromObject(cards));
                        cards.cards.Clear();
                    }

                }
            }
        }
        else
        {
            Dealer.ShuffleDeck();
            foreach (NetworkPlayer networkPlayer in networkPlayers)
            {
                _isInGame = false;
                for (int i = 0; i < allPlayersInfo.count; i++)
                {
                    // The player ID is derived from the IPv4 bytes in the same way as
                    // SetIndexForAllPlayer, so it matches allPlayersInfo.playerID for LAN peers.
                    string tempPlayerID = BitConverter.ToInt32(System.Net.IPAddress.Parse(networkPlayer.ipAddress).GetAddressBytes(), 0).ToString();
                    if (allPlayersInfo.AllPlayersList[i].playerID == int.Parse(tempPlayerID))
                    {
                        _isInGame = allPlayersInfo.AllPlayersList[i].isInGame;
                    }
                }
                if (_isInGame)
                {
                    for (int j = 0; j < numberOfCardsToDeal; j++)
                    {
                        cards.cards.Add(Dealer.PopoutCardFromDeck());
                    }
                    // The server delivers its own hand with a direct call; other peers get it by a
                    // targeted RPC.
                    if (networkPlayer.ipAddress == Network.player.ipAddress)
                    {
                        GetComponent<Players>().GetCardsForDeckUnet(UtilsScript.GetJSONFromObject(cards));
                    }
                    else
                    {
                        myNetworkView.RPC("GetCardsForDeckUnet", networkPlayer, UtilsScript.GetJSONFromObject(cards));
                    }
                    myNetworkView.RPC("RemoveDealtCardsFromDealerUnet", RPCMode.All, UtilsScript.GetJSONFromObject(cards));
                    cards.cards.Clear();
                }
            }
        }
    }

    void AskForExchange()
    {
        // Offers an exchange when enough cards remain after the deal, asking the first eligible
        // player counting back from the dealer. Otherwise play starts at once.
        bool _isInGame = false;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // The undealt remainder must cover one card per active player: four players at seven
            // cards leave 54−28 = 26 ≥ 4, so an exchange is offered, while nine at six leave 0 and
            // play starts.
            if ((54 - (numberOfCardsToDeal * GetConnectedNonSpectatorPlayers().Count)) >= GetConnectedNonSpectatorPlayers().Count)
            {
                SetGameStateInRoomProperties(GAME_STATE.DECIDING_EXCHANGE);
                // Walks backward from the seat before the dealer and wraps below 0 to the last
                // seat, skipping spectators and players who have left.
                int tempIndex = dealerIndex - 1;
                while (!_isInGame)
                {
                    if (tempIndex < 0)
                    {
                        tempIndex = gamePlayers.Count - 1;
                    }
                    if (gamePlayers[tempIndex].IsSpectator)
                    {
                        tempIndex--;
                    }
                    else if (gamePlayers[tempIndex].isConnectedToGame == false)
                    {
                        tempIndex--;
                    }
                    else
                    {
                        _isInGame = true;
                    }
                }
                // Rebuilds the dealer deck before its size is divided into per-player shares.
                Dealer.MakeDeck();

                // Integer share of the rebuilt deck: 26 cards with four players and none
                // eliminated gives 6 each.
                _numberOfCardsToExchange = Dealer.currentDeck.Count / (PhotonNetwork.playerList.Length - eliminatedPlayerCount);

                ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
                roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_EXCHANGE_CARDS_COUNT, _numberOfCardsToExchange);
                PhotonNetwork.room.SetCustomProperties(roomProps);
                // Only the chosen player is asked; its answer returns as
                // RPC_AskForExchangeCallBack, while DisplayMessageAskForExchange tells every
                // client which seat is deciding.
                myPhotonView.RPC("AskForExchange", gamePlayers[tempIndex].photonPlayer, _numberOfCardsToExchange, numberOfCardsToDeal);

                string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
                myPhotonView.RPC("DisplayMessageAskForExchange", PhotonTargets.All, tempIndex, playersInfoJson);
            }
            else
            {
                Debug.Log("Ask for Exchange...");
                ContinueGame();
                CentralVariables.IS_EXCHANGING_FINISHED = true;
            }
        }
        else
        {
            if ((54 - numberOfCardsToDeal * (networkPlayers.Count - eliminatedPlayerCount)) >= (networkPlayers.Count - eliminatedPlayerCount))
            {
                // LAN variant of the backward walk; eligibility is read from allPlayersInfo
                // through CanSelectExchange.
                int tempIndex = dealerIndex - 1;
                while (!_isInGame)
                {
                    if (tempIndex < 0)
                    {
                        tempIndex = networkPlayers.Count - 1;
                    }
                    if (CanSelectExchange(tempIndex))
                    {
                        _isInGame = true;
                    }
                    else
                    {
                        tempIndex--;
                    }
                }
                Dealer.MakeDeck();

                int numberOfCardsToExchange = Dealer.currentDeck.Count / (networkPlayers.Count - eliminatedPlayerCount);
                // Everyone is told the deal is complete before the exchange question is sent.
                myNetworkView.RPC("DealDone", RPCMode.All);

                if (networkPlayers[tempIndex].ipAddress == Network.player.ipAddress)
                {
                    netPlayer.AskForExchangeUnet(numberOfCardsToExchange, numberOfCardsToDeal);
                }
                else
                {
                    myNetworkView.RPC("AskForExchangeUnet", networkPlayers[tempIndex], numberOfCardsToExchange, numberOfCardsToDeal);
                }
                string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
                myNetworkView.RPC("DisplayMessageAskForExchangeUnet", RPCMode.All, tempIndex, playersInfoJson);
            }
            else
            {
                ContinueGame();
                CentralVariables.IS_EXCHANGING_FINISHED = true;
            }
        }
    }

    /// <summary>
    /// Share of the rebuilt deck per active player, stored in the room as
    /// CURRENT_EXCHANGE_CARDS_COUNT.
    /// </summary>
    private int _numberOfCardsToExchange;

    /// <summary>
    /// Advances CURRENT_TURN to the next connected non-spectator seat and broadcasts the exchange
    /// panel for that turn, or, once all exchanges are counted, starts play. It is Photon-only and
    /// reads its position from room properties, so a new master can call it.
    /// </summary>
    void Exchange(int numberOfCards)
    {
        GetComponent<Players>().DidRedeal = true;
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
        if (!isExchangeDone)
        {
            Debug.Log("Game is not ended yet");
            // CURRENT_TURN starts at -1, so the first call yields turn 0; with four players turn 3
            // advances to 4 and wraps to 0.
            int nextTurn = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_TURN];
            Debug.Log("Found Turn from Room Properties: " + nextTurn);
            nextTurn++;
            Debug.Log("Incremented Turn: " + nextTurn);
            if (nextTurn >= gamePlayers.Count)
            {
                Debug.Log("Turn: " + nextTurn + " is exceeding count of playersArray: " + gamePlayers.Count);
                nextTurn = 0;
            }
            Debug.Log("Using Turn: " + nextTurn);
            CurrentTurnText.text = "Current turn: " + nextTurn;

            string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);

            Debug.Log("Looking for active player for turn: " + nextTurn + " among " + gamePlayers.Count + " Players");
            for (int i = 0; i < gamePlayers.Count; i++)
            {
                if (gamePlayers[i].Turn == nextTurn)
                {
                    Debug.Log("Player for Turn: " + nextTurn + " was found");
                    if (gamePlayers[i].isConnectedToGame && gamePlayers[i].IsSpectator) //player is a spectator
                    {
                        Debug.Log(nextTurn + " was of a spectator. skipping turn");
                        // Setting i to -1 makes the loop's i++ restart the scan at 0 for the new
                        // turn value, because turn numbers are not in list order.
                        i = -1;
                        nextTurn++;
                        if (nextTurn >= gamePlayers.Count)
                        {
                            Debug.Log("Turn: " + nextTurn + " is exceeding count of playersArray: " + gamePlayers.Count);
                            nextTurn = 0;
                        }
                    }
                    else if (gamePlayers[i].isConnectedToGame == false) //player has left game
                    {
                        Debug.Log(nextTurn + " was of a player not available in game. skipping turn");
                        i = -1;
                        nextTurn++;
                        if (nextTurn >= gamePlayers.Count)
                        {
                            Debug.Log("Turn: " + nextTurn + " is exceeding count of playersArray: " + gamePlayers.Count);
                            nextTurn = 0;
                        }
                    }
                    else
                    {
                        Debug.Log("Sending message to player to take turn for exchange " + numberOfCards);
                        // The turn number is broadcast to everyone; each client decides locally
                        // whether it is the one to exchange.
                        myPhotonView.RPC("ActiveExchangePanel", PhotonTargets.All, nextTurn, playersInfoJson, numberOfCards);
                        break;
                    }
                }
            }
            // The turn is written even when the scan found nobody, so the next call continues from
            // this value.
            roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_TURN, nextTurn);
            Debug.Log("CustomProperty SetCustomProperties Exchange");
            PhotonNetwork.room.SetCustomProperties(roomProps);
        }
        else
        {
            // isExchangeDone is cleared after starting play so the next deal begins an exchange
            // round afresh.
            ContinueGame();
            isExchangeDone = false;
        }
    }
    #endregion

    #region RE-DEAL
    /// <summary>
    /// Redeal set-up on the Internet master: it resets CURRENT_TURN and rebuilds the deck, turn
    /// list, players and dealer notice. It skips MakeDealer and SetTurnForAllPlayers, so the dealer
    /// and turn positions from the previous deal stay. The LAN branch repeats the full
    /// InitializeGame sequence.
    /// </summary>
    public void InitializeGameAfterRedeal()
    {
        Debug.Log("InitializeGameAfterRedeal");
        CentralVariables.ASK_FOR_REDEAL = false;
        isGameEnd = false;
        turnList.Clear();
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (PhotonNetwork.isMasterClient)
            {
                ResetGameTurn();
                MakeDealerDeck();
                MakeTurnList();
                CreatePlayers();
                SetDealer();
                GetDealer();
            }
            else
            {
                Debug.Log("Not a Master Client");
            }
        }
        else
        {
            if (Network.isServer)
            {
                if (isFirstGame)
                {
                    SetIndexForAllPlayer();
                }
                MakeDealer();
                MakeDealerDeck();
                MakeTurnList();
                SetTurnForAllPlayers();
                CreatePlayers();
                SetDealer();
                GetDealer();
            }
        }
    }


    #endregion

    #region PLAY-AGAIN

    /// <summary>
    /// Play-again entry point. It resets eliminations and sets seven cards, then (Photon) has every
    /// client rebuild its roster and the master broadcast the set-up RPCs, or (LAN) has the server
    /// do so; without a second player it shows the no-player message.
    /// </summary>
    public void StartnewGame()
    {
        eliminatedPlayerCount = 0;
        numberOfCardsToDeal = 7;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            Debug.Log("Starting new game...");
            if (GetConnectedPlayers().Count > 1)
            {
                myPhotonView.RPC("SavePhotonPlayersLocally", PhotonTargets.All);
            }
            
            // Only the master with at least one other connected player starts the reset; everyone
            // else sees the no-player message.
            if (PhotonNetwork.player.IsMasterClient && GetConnectedPlayers().Count > 1)
            {
                myPhotonView.RPC("SetCustomPropertiesAfterPlayAgain", PhotonTargets.All);
                SettingUpPlayersForPlayAgain();
            }
            else
            {
                menuMultiplayer.ShowNoPlayerForPlayAgain();
            }
        }
        else
        {
            if (Network.isServer && Network.connections.Length > 0)
            {
                SettingUpPlayersForPlayAgain();
            }
            else
            {
                menuMultiplayer.ShowNoPlayerForPlayAgain();
            }
        }
    }
    /// <summary>
    /// The play again callback.
    /// </summary>
    [PunRPC]
    public void RPC_PlayAgainCallBack()
    {
        // Counts play-again replies and, once every player in the room has answered, clears the
        // exchange flags and CARDS_COUNT and starts a fresh game with isFirstGame set, so indexes
        // and dealer are drawn anew.
        callBackCount++;
        if (callBackCount >= PhotonNetwork.playerList.Length)
        {
            isExchangeDone = false;
            isExchanging = false;
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            cardsCount = 0;
            roomProps.Add(ROOM_PROPERTIES_STRING.CARDS_COUNT, cardsCount);
            Debug.Log("CTest: setting: " + cardsCount);


            PhotonNetwork.room.SetCustomProperties(roomProps);
            callBackCount = 0;
            eliminatedPlayerCount = 0;
            isFirstGame = true;

            StartGame();
        }
        else
        {
            Debug.Log("Waiting for all players to respond for PlayAgain, current: " + callBackCount + " , total: " + PhotonNetwork.playerList.Length);
        }
    }

    /// <summary>
    /// The play again callback.
    /// </summary>
    [RPC]
    public void RPC_PlayAgainCallBackLAN()
    {
        // LAN counterpart that waits for a reply from every networkPlayers entry before resetting
        // and starting the next game.
        callBackCount++;
        if (callBackCount >= networkPlayers.Count)
        {
            isExchangeDone = false;
            isExchanging = false;
            cardsCount = 0;
            callBackCount = 0;
            eliminatedPlayerCount = 0;
            isFirstGame = true;
            StartGame();
        }
    }

    /// <summary>
    /// Broadcasts the play-again set-up from the master or server; LAN rebuilds networkPlayers
    /// first so the roster reflects current connections.
    /// </summary>
    public void SettingUpPlayersForPlayAgain()
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (PhotonNetwork.isMasterClient)
            {
                myPhotonView.RPC("SetUpForPlayAgain", PhotonTargets.All);
            }
        }
        else
        {
            if (Network.isServer)
            {
                MakeNetworkPlayers();
                myNetworkView.RPC("SetUpForPlayAgainLAN", RPCMode.All);
            }
        }
    }

    /// <summary>
    /// After 22 seconds on the game-end screen a new game is started; CheckForPlayAgain measures
    /// against the same 22 seconds when a new master takes over.
    /// </summary>
    IEnumerator PlayAgainCounter()
    {
        yield return new WaitForSeconds(22.0f);
        StartnewGame();
    }

    #endregion

    /// <summary>
    /// LAN redeal starts with the server broadcasting SetUpForRedealLAN; the replies arrive in
    /// RPC_SetUpForRedealCallBackUNET.
    /// </summary>
    public void DoRedealUnet()
    {
        if (Network.isServer)
        {
            myNetworkView.RPC("SetUpForRedealLAN", RPCMode.All);
        }
    }


    /// <summary>
    /// Once every LAN peer has answered, the state is reset with isFirstGame true and StartGame
    /// runs, so a LAN redeal draws a new random dealer.
    /// </summary>
    [RPC]
    public void RPC_SetUpForRedealCallBackUNET()
    {
        callBackCount++;
        if (callBackCount >= networkPlayers.Count)
        {
            isExchangeDone = false;
            isExchanging = false;
            cardsCount = 0;
            callBackCount = 0;
            eliminatedPlayerCount = 0;
            isFirstGame = true;
            StartGame();
        }
    }
    
    #region RESTART
    /// <summary>
    /// Photon redeal and restart path before cards are dealt: every client shows the restart state,
    /// the info buffer is flushed and refilled through GetPlayer, and the coroutine below proceeds
    /// once enough replies are counted.
    /// </summary>
    public void RESTART_BEFORE_DEALING()
    {
        Debug.Log("telling all available players to Restart before deal");
        myPhotonView.RPC("RestartingBeforeDeal", PhotonTargets.All);
        FlushAllPlayersInfo();
        Debug.Log("telling all available players to Restart before deal");
        myPhotonView.RPC("GetPlayer", PhotonTargets.All);
        StartCoroutine(DelayBeforeRestartingRoundBeforeDealing());
    }

    IEnumerator DelayBeforeRestartingRoundBeforeDealing()
    {
        Debug.Log("waiting for all players to send their info before we restart.");
        // callBackCount is raised by RPC_GetPlayersStateCallBack, so this waits until one reply
        // per connected player has arrived.
        while (callBackCount < GetConnectedPlayers().Count)
        {
            yield return null;
        }
        isExchangeDone = false;
        isExchanging = false;
        callBackCount = 0;
        myPhotonView.RPC("HideRestartingPopup", PhotonTargets.All);
         // A redeal keeps dealer and turn order through InitializeGameAfterRedeal; otherwise the
         // whole game set-up runs again through StartGame.
         if (isRedeal)
        {
            CentralVariables.IS_REDEAL = false;
            isRedeal = false;
            InitializeGameAfterRedeal();
        }
        else
        {
            StartGame();
        }
    }

    /// <summary>
    /// Starts a mid-round restart. isGameEnd stops the turn driver, and IS_RESTARTING_GAME stops
    /// SetCurrentGameTurn from going on to a round or game result; the replies are counted in
    /// RPC_RestartingGameCallBack.
    /// </summary>
    public void RESTART()
    {
        CentralVariables.IS_RESTARTING_GAME = true;
        isGameEnd = true;
        myPhotonView.RPC("RestartingGame", PhotonTargets.All);
    }

    [PunRPC]
    public void RPC_RestartingGameCallBack()
    {
        // After every player in the room has replied, the dealer is restored from
        // trackOfDealerIndex, player info is requested again, and RestartingGame waits for it
        // before RestartRound.
        restartCallBackCounter++;
        if (restartCallBackCounter >= PhotonNetwork.playerList.Length)
        {
            restartCallBackCounter = 0;
            dealerIndex = trackOfDealerIndex;
            FlushAllPlayersInfo();
            myPhotonView.RPC("GetPlayer", PhotonTargets.All);
            StartCoroutine(RestartingGame());
        }
    }

    IEnumerator RestartingGame()
    {
        // Spins each frame until one info entry per room player has arrived.
        while (allPlayersInfo.count < PhotonNetwork.playerList.Length)
        {
            yield return null;
        }
        RestartRound();
    }

    /// <summary>
    /// Rebuilds the round for the remaining players without choosing a new dealer at random, and
    /// deals CARDS_COUNT_FOR_MASTER cards each. The Photon branch re-indexes, shifts the dealer for
    /// the departed seat, rebuilds turns and deck, and recreates players.
    /// </summary>
    public void RestartRound()
    {
        cardsCount = 0;
        isFirstGame = false;
        turnList.Clear();
        numberOfCardsToDeal = CentralVariables.CARDS_COUNT_FOR_MASTER;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            SetIndexForAllPlayer();
            SetDealerIndexForRestartingRound();
            MakeTurnList();
            MakeDealerDeck();
            GetDealer();
            CreatePlayerAfterRestartingRound();
            // Clearing the flag re-opens RestartRoundCallBack for the next error-triggered
            // restart.
            isRoundRestarting = false;
        }
    }

    /// <summary>
    /// Scans allPlayersInfo twice: first for the current dealer's index, stored in
    /// trackOfDealerIndex, then for the first entry whose playerID is no longer in
    /// PhotonNetwork.playerList, whose index goes to indexOfDisconnectedPlayer.
    /// </summary>
    void GetIndexOfDisconnectedPlayer()
    {
        bool isplayerInGame = false;
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (allPlayersInfo.AllPlayersList[i].isDealer)
            {
                trackOfDealerIndex = allPlayersInfo.AllPlayersList[i].playerIndex;
                break;
            }
        }
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            isplayerInGame = false;
            for (int j = 0; j < PhotonNetwork.playerList.Length; j++)
            {
                if (allPlayersInfo.AllPlayersList[i].playerID == PhotonNetwork.playerList[j].ID)
                {
                    isplayerInGame = true;
                    break;
                }
            }
            if (!isplayerInGame)
            {
                indexOfDisconnectedPlayer = allPlayersInfo.AllPlayersList[i].playerIndex;
                break;
            }
        }
    }

    /// <summary>
    /// Moves the dealer down one seat when the departed seat was at or before it. With departed
    /// index 1 and dealer 3 the dealer becomes 2; with departed index 4 and dealer 3 nothing
    /// changes; if the dealer itself left, the previous seat deals.
    /// </summary>
    void SetDealerIndexForRestartingRound()
    {
        if (indexOfDisconnectedPlayer <= dealerIndex)
        {
            dealerIndex--;
        }
    }

    void DealCardsAfterRestartingRound()
    {
        myPhotonView.RPC("RemakeDeckAfterRestartingRound", PhotonTargets.All);
    }

    /// <summary>
    /// Photon-only counterpart of CreatePlayers that sizes the table from the full room player list
    /// and sends the rebuilt turn order.
    /// </summary>
    void CreatePlayerAfterRestartingRound()
    {
        numberOfPlayers = PhotonNetwork.playerList.Length;
        string[] turnListToStringArray = CentralVariables.ListToString(turnList);
        myPhotonView.RPC("SetPlayerAfterRestartRound", PhotonTargets.All, numberOfPlayers, turnListToStringArray);
    }

    /// <summary>
    /// The player created call back.
    /// </summary>
    [PunRPC]
    public void RPC_PlayerCreatedAfterRestartRoundCallBack()
    {
        // Uses an exact match with the room size; once all have answered, decks are remade for the
        // restarted round, info is refreshed and UI updated, and RestartGameAfterDelay resumes
        // turn play.
        replyCounter++;
        if (replyCounter == PhotonNetwork.playerList.Length)
        {
            replyCounter = 0;
            DealCardsAfterRestartingRound();
            FlushAllPlayersInfo();
            GetPlayersInfo();
            StartCoroutine(RestartGameAfterDelay());
        }
    }

    /// <summary>
    /// Waits for the refreshed info, clears the restart flags and popup, then starts GameLoop, so
    /// play resumes with the next turn rather than a new deal.
    /// </summary>
    IEnumerator RestartGameAfterDelay()
    {
        while (allPlayersInfo.count < PhotonNetwork.playerList.Length)
        {
            yield return null;
        }
        callBackCount = 0;
        isGameEnd = false;
        isPlaying = false;
        CentralVariables.IS_RESTARTING_GAME = false;
        myPhotonView.RPC("HideRestartingPopup", PhotonTargets.All);
        Debug.Log("RestartGameAfterDelay...");
        StartCoroutine(GameLoop());
    }

    /// <summary>
    /// Re-deals on the same dealer after all clients have reset their decks, called by RedealDelay.
    /// </summary>
    void RedealInitialization()
    {
        CentralVariables.IS_REDEAL = false;
        isGameEnd = false;
        isPlaying = false;
        MakeDealerDeck();        
        SetDealer();
        GetDealer();
    }
    
    /// <summary>
    /// Waits until every room player has called back, then clears the shared counter for the next
    /// wait.
    /// </summary>
    IEnumerator CallBackDelay()
    {
        while (callBackCount < PhotonNetwork.playerList.Length)
        {
            yield return null;
        }
        callBackCount = 0;
    }

    #endregion

    /// <summary>
    /// Starts the next round of the same game on the master or server: a new turn order from the
    /// current dealer and new turn positions, then turn play. No cards are dealt here, so the round
    /// continues with the hands still held.
    /// </summary>
    public void InitializeNextRound()
    {
        isGameEnd = false;
        turnList.Clear();
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (PhotonNetwork.isMasterClient)
            {
                MakeTurnList();
                SetTurnForAllPlayers();
                StartCoroutine(StartNextRoundAfterDelay());
            }
        }
        else
        {
            if (Network.isServer)
            {
                MakeTurnList();
                SetTurnForAllPlayers();
                // LAN collects fresh player info before play so GameLoopLAN can read isInGame and
                // playerTurn for each peer.
                FlushAllPlayersInfo();
                myNetworkView.RPC("GetPlayerUnet", RPCMode.All);
                StartCoroutine(StartNextRoundAfterDelay());
            }
        }
    }

    /// <summary>
    /// Photon waits a fixed second before the loop; LAN waits until every peer's info has arrived
    /// and then clears the shared counter.
    /// </summary>
    IEnumerator StartNextRoundAfterDelay()
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            yield return new WaitForSeconds(1f);
            StartCoroutine(GameLoop());
        }
        else
        {
            while (allPlayersInfo.count < networkPlayers.Count)
            {
                yield return null;
            }
            callBackCount = 0;
            StartCoroutine(GameLoopLAN());
        }
    }

    /// <summary>
    /// Returns isInGame of the entry whose playerIndex matches, and false when no entry matches, so
    /// unknown seats are never asked to exchange.
    /// </summary>
    bool CanSelectExchange(int _index)
    {
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (_index == allPlayersInfo.AllPlayersList[i].playerIndex)
            {
                if (allPlayersInfo.AllPlayersList[i].isInGame)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// LAN exchange driver that polls once per frame. handCount walks through turn positions,
    /// isExchanging lets only one exchange panel be open at a time, and RPC_ExchangeCallBackUnet
    /// advances handCount and clears isExchanging when that player is done.
    /// </summary>
    IEnumerator ExchangeUnet(int _numberOfCards)
    {
        bool _isInGame = true;
        handCount = 0;
        while (!isExchangeDone)
        {
            if (!isExchanging)
            {
                isExchanging = true;
                string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
                for (int i = 0; i < allPlayersInfo.count; i++)
                {
                    if (allPlayersInfo.AllPlayersList[i].playerTurn == handCount)
                    {
                        _isInGame = allPlayersInfo.AllPlayersList[i].isInGame;
                    }
                }
                // Players marked not in game are skipped by advancing handCount in the same frame;
                // passing the last position ends the exchange.
                if (_isInGame)
                {
                    myNetworkView.RPC("ActiveExchangePanelUnet", RPCMode.All, handCount, playersInfoJson, _numberOfCards);
                }
                else
                {
                    isExchanging = false;
                    handCount++;
                    if (handCount == networkPlayers.Count)
                        isExchangeDone = true;
                }
            }
            yield return null;
        }
        // After the last exchange the status message is hidden on all peers, play starts, and the
        // flag is cleared for the next deal.
        myNetworkView.RPC("HideStatusMessageUnet", RPCMode.All);
        ContinueGame();
        isExchangeDone = false;
    }

    /// <summary>
    /// The exchange callback.
    /// </summary>
    [RPC]
    public void RPC_ExchangeCallBackUnet()
    {
        // Counts one finished LAN exchange and moves handCount to the next position, ending the
        // exchange when all positions are passed.
        myNetworkView.RPC("AcknowledgExchangeUnet", RPCMode.All);
        handCount++;
        isExchanging = false;
        if (handCount == networkPlayers.Count)
        {
            isExchangeDone = true;
        }
        else
        {
            bool _isInGame = false;
            for (int i = 0; i < allPlayersInfo.count; i++)
            {
                if (allPlayersInfo.AllPlayersList[i].playerTurn == handCount)
                {
                    _isInGame = allPlayersInfo.AllPlayersList[i].isInGame;
                    break;
                }
            }
            // Skips at most one absent player here; ExchangeUnet's own loop skips any further
            // ones. With four players, if handCount is 3 and that player is absent, the exchange
            // ends and handCount resets to 0.
            if (!_isInGame)
            {
                if (handCount == networkPlayers.Count - 1)
                {
                    handCount = 0;
                    isExchangeDone = true;
                }
                else
                {
                    handCount++;
                }
            }
        }
    }

    /// <summary>
    /// Continues the game.
    /// </summary>
    void ContinueGame()
    {
        // Marks exchange selection as finished and starts the turn loop for the current transport,
        // keeping the coroutine handle so Redeal can stop it. The Internet path also records
        // STARTED in the room.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            SetGameStateInRoomProperties(GAME_STATE.STARTED);
            CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
            CentralVariables.IS_EXCHANGING_FINISHED = true;
            gameLoopCoroutine = StartCoroutine(GameLoop());
        }
        else
        {
            CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
            CentralVariables.IS_EXCHANGING_FINISHED = true;
            gameLoopCoroutine = StartCoroutine(GameLoopLAN());
        }
    }

    #region UNET
    /// <summary>
    /// Makes the network players.
    /// </summary>
    void MakeNetworkPlayers()
    {
        // Builds the LAN roster with the server at index 0 followed by each connection in
        // Network.connections order; all LAN seat indexes refer to this order.
        networkPlayers.Clear();
        networkPlayers.Add(Network.player);
        for (int i = 0; i < Network.connections.Length; i++)
        {
            networkPlayers.Add(Network.connections[i]);
        }
    }

    /// <summary>
    /// Overload that broadcasts SetDealerUnet through the given view with the current roster size.
    /// </summary>
    void SetDealer(NetworkView _networkview)
    {
        _networkview.RPC("SetDealerUnet", RPCMode.All, networkPlayers.Count);
    }

    /// <summary>
    /// Gets the player information.
    /// </summary>
    void GetPlayersInfo()
    {
        // Requests every client's state and then, through UpdateGameUI, syncs the collected buffer
        // and refreshes all UIs. Callers flush allPlayersInfo first so the wait in UpdateGameUI
        // counts only fresh replies.
        Debug.Log("Getting all players info");
        myPhotonView.RPC("GetPlayer", PhotonTargets.All);
        StartCoroutine(UpdateGameUI());
    }

    /// <summary>
    /// LAN counterpart: requests every peer's state and pushes the collected JSON to UpdateUIUnet
    /// once it is complete.
    /// </summary>
    void GetPlayerInfoUnet()
    {
        myNetworkView.RPC("GetPlayerUnet", RPCMode.All);
        StartCoroutine(UpdateGameUIUnet());
    }

    void SetTurnForAllPlayers(NetworkView _networkView)
    {
        int i = 0;
        GetComponent<Players>().SetTurnUnet(turnList[i], CentralVariables.IS_REDEAL_MULTIPLAYER, CentralVariables.ALLOW_OUTBURST);
        i++;
        foreach (NetworkPlayer player in Network.connections)
        {
            _networkView.RPC("SetTurnUnet", player, turnList[i]);
            i++;
        }
    }


    /// <summary>
    /// Overload of CreatePlayers that sends the roster size and JSON-wrapped turn order through the
    /// given view.
    /// </summary>
    void CreatePlayers(NetworkView _networkview)
    {
        numberOfPlayers = networkPlayers.Count;

        TurnListJson turnListJson = new TurnListJson();
        turnListJson.turnList = turnList;

        _networkview.RPC("SetPlayerUnet", RPCMode.All, numberOfPlayers, UtilsScript.GetJSONFromObject(turnListJson));
    }

    void DealCards(NetworkView _networkView)
    {
        while (numberOfCardsToDeal * numberOfPlayers > 54)
        {
            numberOfCardsToDeal--;
        }

        var cards = new CardsJson();
        for (int j = 0; j < 7; j++)
        {
            cards.cards.Add(Dealer.PopoutCardFromDeck());
        }
        GetComponent<Players>().GetCardsForDeckUnet(UtilsScript.GetJSONFromObject(cards));
        cards.cards.Clear();
        foreach (NetworkPlayer player in Network.connections)
        {
            for (int j = 0; j < 7; j++)
            {
                cards.cards.Add(Dealer.PopoutCardFromDeck());
            }
            _networkView.RPC("GetCardsForDeckUnet", player, UtilsScript.GetJSONFromObject(cards));
        }
    }
    /// <summary>
    /// Updates the game UI.
    /// </summary>
    /// <returns>The game UI.</returns>
    IEnumerator UpdateGameUI()
    {
        // Spins until one entry per connected player exists, then, one second apart, sends the
        // snapshot to SyncAllPlayersInfo and UpdateUI. Both use the same JSON captured before the
        // first delay.
        while (allPlayersInfo.count < GetConnectedPlayers().Count)
        {
            yield return null;
        }
        string _infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        yield return new WaitForSeconds(1f);
        myPhotonView.RPC("SyncAllPlayersInfo", PhotonTargets.All, _infoJson);
        yield return new WaitForSeconds(1f);
        Debug.Log("Telling all players to update their UI");
        myPhotonView.RPC("UpdateUI", PhotonTargets.All, _infoJson, true);
    }

    IEnumerator UpdateGameUIUnet()
    {
        while (allPlayersInfo.count < networkPlayers.Count)
        {
            yield return null;
        }
        string _infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        myNetworkView.RPC("UpdateUIUnet", RPCMode.All, _infoJson);
    }

    /// <summary>
    /// Starts the round-result sequence: the buffer is flushed, every player is asked for its
    /// state, and the coroutine sends the collected snapshot to the round-loser check on every
    /// client.
    /// </summary>
    void CheckForRoundLoser()
    {
        FlushAllPlayersInfo();
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            Debug.Log("Telling all players to send their info for CheckForRoundLoser");
            myPhotonView.RPC("GetPlayer", PhotonTargets.All);
            StartCoroutine(ShowGameResultUI());
        }
        else
        {
            myNetworkView.RPC("GetPlayerUnet", RPCMode.All);
            StartCoroutine(ShowRoundResultUnet());
        }
    }

    /// <summary>
    /// Same collect-then-broadcast pattern as CheckForRoundLoser, ending in the game-loser check.
    /// </summary>
    void CheckForGameLoser()
    {
        Debug.Log("Check For GAME Loser");
        FlushAllPlayersInfo();
        Debug.Log("Telling all players to send their info for CheckForGameLoser");
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            myPhotonView.RPC("GetPlayer", PhotonTargets.All);
        }
        else
        {
            myNetworkView.RPC("GetPlayerUnet", RPCMode.All);
        }
        StartCoroutine(ShowGameEndResultUI());
    }
    /// <summary>
    /// Collects all players info and tells every player to check for the game loser.
    /// </summary>
    IEnumerator ShowGameEndResultUI()
    {
        // Waits for every connected player's info, syncs it to all clients and, one second later,
        // triggers the game-loser check with the same snapshot. The LAN branch skips the sync and
        // delays and calls CheckForGameLoserUnet at once.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            Debug.Log("Waiting for all players info");
            while (allPlayersInfo.count < GetConnectedPlayers().Count)
            {
                yield return null;
            }
            Debug.Log("All players sent their info");
            yield return new WaitForSeconds(1f);
            string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
            myPhotonView.RPC("SyncAllPlayersInfo", PhotonTargets.All, infoJson);
            Debug.Log("sent sync players info call to other players: Total players: " + allPlayersInfo.count);
            yield return new WaitForSeconds(1f);
            Debug.Log("Checking game looser");
            myPhotonView.RPC("CheckForGameLoser", PhotonTargets.All, infoJson);
        }
        else
        {
            while (allPlayersInfo.count < networkPlayers.Count)
            {
                yield return null;
            }
            callBackCount = 0;
            string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
            myNetworkView.RPC("CheckForGameLoserUnet", RPCMode.All, infoJson);
        }
    }
    
    /// <summary>
    /// Round counterpart of ShowGameEndResultUI with a two-second gap between the sync and the
    /// CheckForRoundLoser broadcast.
    /// </summary>
    IEnumerator ShowGameResultUI()
    {
        while (allPlayersInfo.count < GetConnectedPlayers().Count)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        myPhotonView.RPC("SyncAllPlayersInfo", PhotonTargets.All, infoJson);
        Debug.Log("sent1 sync players info call to other players: Total players: " + allPlayersInfo.count);
        yield return new WaitForSeconds(2f);
        myPhotonView.RPC("CheckForRoundLoser", PhotonTargets.All, infoJson);
    }
    /// <summary>
    /// Collects all players info and tells every player to check for the round loser.
    /// </summary>
    IEnumerator ShowRoundResultUnet()
    {
        // LAN round result: waits for one entry per peer, clears the shared counter and broadcasts
        // the snapshot to CheckForRoundLoserUnet.
        while (allPlayersInfo.count < networkPlayers.Count)
        {
            yield return null;
        }
        callBackCount = 0;
        string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        myNetworkView.RPC("CheckForRoundLoserUnet", RPCMode.All, infoJson);
    }

    #endregion
    #region Kick Player

    /// <summary>
    /// Sets CURRENT_TURN back to -1 so the next SetCurrentGameTurn or Exchange call starts at turn
    /// 0.
    /// </summary>
    public void ResetGameTurn()
    {
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
        roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_TURN, -1);
        Debug.Log("CustomProperty SetCustomProperties ResetGameTurn");
        PhotonNetwork.room.SetCustomProperties(roomProps);
    }

    /// <summary>
    /// Received by a kicked client, which leaves the room through both the menu and the Players
    /// component.
    /// </summary>
    [PunRPC]
    public void KickPlayer()
    {
        GetComponent<MenuMultiplayer>().LeaveRoom();
        GetComponent<Players>().LeaveRoom();
    }

    /// <summary>
    /// Photon turn driver, started after each accepted hand and by the disconnect handlers. While
    /// the round runs it moves CURRENT_TURN to the next connected non-spectator and broadcasts
    /// PlayHand; once isGameEnd is set it records ENDED and picks the round or game result.
    /// </summary>
    public IEnumerator SetCurrentGameTurn()
    {
        // The first yield defers the work to the next frame, after the caller's own room-property
        // writes.
        yield return null;
        ExitGames.Client.Photon.Hashtable RoomCustomProperties = new ExitGames.Client.Photon.Hashtable();
        if (isGameEnd == false)
        {
            int turn = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_TURN];
            turn++;
            // CURRENT_TURN starts at -1, so the first call plays turn 0; with four seats turn 3
            // becomes 4 and wraps to 0.
            if (turn >= gamePlayers.Count)
            {
                turn = 0;
            }
            Debug.Log("Using Turn: " + turn);
            string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);

            for (int i = 0; i < gamePlayers.Count; i++)
            {
                // Yields once per scanned entry, so finding the next player can take as many
                // frames as the scan needs.
                yield return null;
                if (gamePlayers[i].Turn == turn)
                {
                    if (gamePlayers[i].isConnectedToGame && gamePlayers[i].IsSpectator) //player is a spectator
                    {
                        // i = -1 restarts the scan at 0 for the advanced turn value after a
                        // spectator or departed seat.
                        i = -1;
                        turn++;
                        if (turn >= gamePlayers.Count)
                        {
                            turn = 0;
                        }
                    }
                    else if (gamePlayers[i].isConnectedToGame == false) //player has left game
                    {
                        i = -1;
                        turn++;
                        if (turn >= gamePlayers.Count)
                        {
                            turn = 0;
                        }
                    }
                    else
                    {
                        Debug.Log("Sending message to players to take turn: " + turn);
                        // Each client receives the turn, the info snapshot and the seat's
                        // PlayerIndex and decides locally whether it must play.
                        myPhotonView.RPC("PlayHand", PhotonTargets.All, turn, playersInfoJson, gamePlayers[i].PlayerIndex);
                        PlayerToPlayHand = gamePlayers[i].photonPlayer;
                        break;
                    }
                }
            }
            CurrentTurnText.text = "Current turn: " + turn;
            Debug.Log("Current turn: " + turn);
            RoomCustomProperties.Add(ROOM_PROPERTIES_STRING.CURRENT_TURN, turn);
            PhotonNetwork.room.SetCustomProperties(RoomCustomProperties);
        }
        else
        {
            // A redeal or restart also sets isGameEnd; these flags stop it from going on to a
            // round or game result.
            if (!CentralVariables.IS_REDEAL && !CentralVariables.IS_RESTARTING_GAME)
            {
                SetGameStateInRoomProperties(GAME_STATE.ENDED);
                RoomCustomProperties.Add(ROOM_PROPERTIES_STRING.CURRENT_TURN, -1);
                PhotonNetwork.room.SetCustomProperties(RoomCustomProperties);

                cardsCount = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CARDS_COUNT];
                DeckViewMP fromDeck = GetComponent<Players>().myDeck;
                // When the running CARDS_COUNT reaches NUMBER_OF_CARDS_DEALT every dealt card has
                // been played and the game result runs; with 28 dealt, 28 played ends the game and
                // 20 only ends the round.
                if (cardsCount >= (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT])
                {
                    Debug.Log("Checking game looser");
                    Debug.Log("Cards: " + cardsCount + " , NoCD : " + (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT]);
                    CheckForGameLoser();
                }
                else
                {
                    Debug.Log("Checking round looser");
                    Debug.Log("Cards: " + cardsCount + " , NoCD : " + (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT]);
                    // The round result is delayed two seconds by CallRoundEndAfterDelay.
                    StartCoroutine(CallRoundEndAfterDelay(CheckForRoundLoser));
                }
            }
        }
    }

    /// <summary>
    /// Starts Photon turn play: hides status, announces the start, records PLAYING_HAND and kicks
    /// off the first turn. Later turns are driven by RPC_PlayHandCallBack, not by this coroutine,
    /// which finishes after one pass.
    /// </summary>
    IEnumerator GameLoop()
    {
        yield return new WaitForEndOfFrame();
        myPhotonView.RPC("HideStatusMessage", PhotonTargets.All);
        yield return new WaitForEndOfFrame();
        myPhotonView.RPC("GameStarted", PhotonTargets.All);
        SetGameStateInRoomProperties(GAME_STATE.PLAYING_HAND);
        StartCoroutine(SetCurrentGameTurn());
        numberOfPlayers = GetConnectedPlayers().Count;
        yield return null;
    }
    
    /// <summary>
    /// Runs the given action after a fixed two-second pause; used for the round-result checks.
    /// </summary>
    IEnumerator CallRoundEndAfterDelay(Action Callback)
    {
        yield return new WaitForSeconds(2f);
        Callback();
    }

    /// <summary>
    /// LAN turn driver that polls each frame. Turn cycles through positions, isPlaying blocks until
    /// RPC_PlayHandCallBackUnet clears it, and players not in game are skipped; when isGameEnd is
    /// set, the result is chosen from cardsCount against the total dealt.
    /// </summary>
    IEnumerator GameLoopLAN()
    {
        myNetworkView.RPC("GameStartedUnet", RPCMode.All);
        bool _isInGame = true;
        totalNumberOfCardsDealt = numberOfCardsToDeal * (networkPlayers.Count - eliminatedPlayerCount);
        // handCount starts at 1 because RPC_PlayHandCallBackUnet ends the round when it exceeds
        // the active count: with three active players it is 4 after the third hand.
        handCount = 1;
        Turn = 0;
        while (!isGameEnd)
        {
            if (!isPlaying)
            {
                if (Turn >= numberOfPlayers)
                {
                    Turn = 0;
                }
                string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
                for (int i = 0; i < allPlayersInfo.count; i++)
                {
                    if (allPlayersInfo.AllPlayersList[i].playerTurn == Turn)
                    {
                        _isInGame = allPlayersInfo.AllPlayersList[i].isInGame;
                    }
                }
                // Turn advances whether or not a hand was sent, so absent players cost one frame
                // each.
                if (_isInGame)
                {
                    isPlaying = true;
                    myNetworkView.RPC("PlayHandUnet", RPCMode.All, Turn, playersInfoJson);
                }
                Turn++;
            }
            yield return null;
        }
        if (!CentralVariables.IS_REDEAL && !CentralVariables.IS_RESTARTING_GAME)
        {
            if (cardsCount >= totalNumberOfCardsDealt)
            {
                CheckForGameLoser();
            }
            else
            {
                StartCoroutine(CallRoundEndAfterDelay(CheckForRoundLoser));
            }
        }
    }

    /// <summary>
    /// LAN answer to the exchange question; any positive count starts ExchangeUnet, and zero shows
    /// No Exchange and starts play.
    /// </summary>
    [RPC]
    public void RPC_AskForExchangeCallBackUnet(int _numberOfCards)
    {
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = _numberOfCards;
        if (_numberOfCards == 0)
        {
            GetComponent<Players>().CardsToExchange.text = string.Empty;
        }
        if (_numberOfCards > 0)
        {
            StartCoroutine(ExchangeUnet(_numberOfCards));
        }
        else
        {
            myNetworkView.RPC("HideStatusMessageUnet", RPCMode.All);
            myNetworkView.RPC("ShowNoExchangeUnet", RPCMode.All);
            ContinueGame();
        }
    }

    /// <summary>
    /// Shows the No Exchange notice and hides it after one second through PlayerUI, invoked by
    /// method name.
    /// </summary>
    [PunRPC]
    public void ShowNoExchange()
    {
        menuMultiplayer.PanelRoundFinish.SetActive(true);
        menuMultiplayer.LoserName.text = "No Exchange";
        GetComponent<PlayerUI>().Invoke("DeactiveRoundFinishPanel", 1f);
    }

    [RPC]
    public void ShowNoExchangeUnet()
    {
        menuMultiplayer.PanelRoundFinish.SetActive(true);
        menuMultiplayer.LoserName.text = "No Exchange";
        GetComponent<PlayerUI>().Invoke("DeactiveRoundFinishPanel", 1f);
    }

    /// <summary>
    /// The player state callback.
    /// </summary>
    [PunRPC]
    public void RPC_GetPlayersStateCallBack(string _playerInfoJson)
    {
        // A reply arriving when the buffer already holds an entry per room player is treated as
        // surplus. The buffer is flushed and, at most once per three-second window, GetPlayer is
        // sent again so the set is rebuilt from scratch; that reply is discarded.
        if (allPlayersInfo.AllPlayersList.Count >= PhotonNetwork.room.PlayerCount)
        {
            Debug.Log("AllPlayersList Count is greater remove this noww");
            FlushAllPlayersInfo();
            if (!isGetPlayersDataAgainCallSent)
            {
                isGetPlayersDataAgainCallSent = true;
                StartCoroutine(GetPlayersDataAgain());
            }
        }
        else
        {
            // Normal case: the reply is appended and both counters rise, which releases the
            // coroutines waiting on allPlayersInfo.count or callBackCount.
            PlayerInfo info = UtilsScript.GetValueFromJSON<PlayerInfo>(_playerInfoJson);
            allPlayersInfo.AllPlayersList.Add(info);
            allPlayersInfo.count++;
            callBackCount++;
        }
    }

    /// <summary>
    /// Clears its guard flag only after the repeat request, so surplus replies within those three
    /// seconds start no second request.
    /// </summary>
    IEnumerator GetPlayersDataAgain()
    {
        yield return new WaitForSeconds(3f);
        myPhotonView.RPC("GetPlayer", PhotonTargets.All);
        isGetPlayersDataAgainCallSent = false;
    }

    [RPC]
    public void RPC_GetPlayersStateCallBackUnet(string _playerInfoJson)
    {
        PlayerInfo info = UtilsScript.GetValueFromJSON<PlayerInfo>(_playerInfoJson);
        allPlayersInfo.AllPlayersList.Add(info);
        allPlayersInfo.count++;
        callBackCount++;
    }

    /// <summary>
    /// The play hand callback.
    /// </summary>
    [PunRPC]
    public void RPC_PlayHandCallBack(string _cardJson, int turn)
    {
        // Handles a played hand reported for a given turn. If the turn matches CURRENT_TURN, the
        // cards go to every client, the hand and card counts in the room are updated and the next
        // turn starts; a non-matching turn still goes to every client but advances nothing.
        Debug.Log("RPC_PlayHandCallBack : turn : " + turn + " ,  fromRoomProp : " + (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_TURN]);
        Debug.Log("RPC_PlayHandCallBack : currentHand fromRoomProp : " + (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT]);
        // Identical JSON right after the previous hand is ignored up to four times in a row; on
        // the fifth identical arrival it is processed and the counter resets.
        if (previousCardsJson.Equals(_cardJson))
        {
            Debug.Log("Duplicate Call identified at RPC_PlayHandCallBack, ignoring");
            noOfDuplicateCalls++;
            if(noOfDuplicateCalls < 5)
                return;
        }
        noOfDuplicateCalls = 0;
        
        previousCardsJson = _cardJson;
        if (turn == (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_TURN])
        {
            SelectedCardJson cardGot = UtilsScript.GetValueFromJSON<SelectedCardJson>(_cardJson);
            myPhotonView.RPC("MakeGameDeckAndCheckForLead", PhotonTargets.All, _cardJson);
            isPlaying = false;
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            int handCount = (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT];
            cardsCount = (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CARDS_COUNT];
            handCount++;
            Debug.Log("Got hand count: " + handCount);
            Debug.Log("Got cards count: " + cardsCount);
            // Example: a stored CARDS_COUNT of 10 and a two-card hand gives 12, written back below
            // for the game-end comparison in SetCurrentGameTurn.
            cardsCount = cardsCount + cardGot.cards.Count;
            // A negative total is replaced by the stored count plus one, so CARDS_COUNT stays
            // non-negative.
            if (cardsCount < 0)
            {

                int tempCardCount = (int) PhotonNetwork.room.customProperties[ROOM_PROPERTIES_STRING.CARDS_COUNT];
                tempCardCount++;
                cardsCount = tempCardCount;
            }
            Debug.Log("Updating cards count: " + cardsCount);

            roomProps.Add(ROOM_PROPERTIES_STRING.CARDS_COUNT, cardsCount);
            Debug.Log("CTest: setting: " + cardsCount);
             
            // With three active players, hands 1 and 2 continue the round; the third sets
            // isGameEnd and resets the hand count to 0, and SetCurrentGameTurn then takes its
            // round-end branch.
            if (handCount >= GetConnectedNonSpectatorPlayers().Count)
            {
                Debug.Log("Round is ended. Total players: " + GetConnectedNonSpectatorPlayers().Count + " hand_count: " + handCount);
                isGameEnd = true;
                handCount = 0;
            }
            roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT, handCount);
            PhotonNetwork.room.SetCustomProperties(roomProps);
            StartCoroutine(SetCurrentGameTurn());
        }
        else
        {
            Debug.LogError("Late Callback from player PlayHand....");
            // A late hand is still shown on every table so all clients see the same cards, but the
            // turn and counts are left as they are.
            myPhotonView.RPC("MakeGameDeckAndCheckForLead", PhotonTargets.All, _cardJson);
        }
        
    }

    /// <summary>
    /// Error recovery is requested only once a game has started.
    /// </summary>
    public void RestartRoundOnError()
    {
        if (!CentralVariables.IS_GAME_STARTED)
            return;

        AskMasterToRestartRound();
    }

    /// <summary>
    /// Shows a please-wait panel and asks the master client to restart the round.
    /// </summary>
    public void AskMasterToRestartRound()
    {
        
        menuMultiplayer.PanelPleaseWait.SetActive(true);
        myPhotonView.RPC("RestartRoundCallBack", PhotonTargets.MasterClient);
    }

    bool isRoundRestarting;
    
    /// <summary>
    /// The restart round callback.
    /// </summary>
    [PunRPC]
    public void RestartRoundCallBack()
    {
        // isRoundRestarting lets requests from several clients start only one restart;
        // RestartRound clears it.
        if (!isRoundRestarting)
        {
            isRoundRestarting = true;
            StartCoroutine(RoundRestartAfterDelay());
        }
    }

    /// <summary>
    /// The restart starts three seconds after the first request.
    /// </summary>
    IEnumerator RoundRestartAfterDelay()
    {
        yield return new WaitForSeconds(3f);
        RESTART();
    }

    /// <summary>
    /// The play hand callback.
    /// </summary>
    [RPC]
    public void RPC_PlayHandCallBackUnet(string _cardJson)
    {
        // LAN hand handler: it relays the cards, clears isPlaying so GameLoopLAN can move on, and
        // adds to the running hand and card counts.
        SelectedCardJson cardGot = UtilsScript.GetValueFromJSON<SelectedCardJson>(_cardJson);
        myNetworkView.RPC("MakeGameDeckUnet", RPCMode.All, _cardJson);
        isPlaying = false;
        handCount++;
        cardsCount = cardsCount + cardGot.cards.Count;
        if (handCount > networkPlayers.Count - eliminatedPlayerCount)
        {
            isGameEnd = true;
        }
    }

    /// <summary>
    /// The deal cards callback.
    /// </summary>
    [RPC]
    public void RPC_DealCallBackUnet()
    {
        // LAN dealer reply; the order of deal then exchange matches the Photon callback.
        DealCards();
        AskForExchange();
    }

    #endregion

    /// <summary>
    /// The player created call back.
    /// </summary>
    [PunRPC]
    public void RPC_PlayerCreatedCallBack()
    {
        // Counts seat-creation replies. Once every connected player has one, the info buffer is
        // refilled and the UI updated, and DelayAfterDeal clears the wait screens three seconds
        // later.
        replyCounter++;
        Debug.Log("RPC_PlayerCreatedCallBack: " + replyCounter + " Total players: " + GetConnectedPlayers().Count);
        if (replyCounter >= GetConnectedPlayers().Count)
        {
            FlushAllPlayersInfo();
            GetPlayersInfo();
            replyCounter = 0;
            StartCoroutine(DelayAfterDeal());
        }
    }

    [RPC]
    public void RPC_PlayerCreatedCallBackUnet()
    {
        // LAN counterpart that waits for a reply from every networkPlayers entry.
        replyCounter++;
        if (replyCounter >= networkPlayers.Count)
        {
            FlushAllPlayersInfo();
            GetPlayerInfoUnet();
            replyCounter = 0;
            StartCoroutine(DelayAfterDeal());
        }

    }

    /// <summary>
    /// The three-second wait gives the info requests time to complete before the wait screens close
    /// and the buffer is synced.
    /// </summary>
    IEnumerator DelayAfterDeal()
    {
        yield return new WaitForSeconds(3f);
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            myPhotonView.RPC("DeactivateWaitForPlayers", PhotonTargets.All);
            myPhotonView.RPC("SyncAllPlayersInfo", PhotonTargets.All, UtilsScript.GetJSONFromObject(allPlayersInfo));
        }
        else
        {
            myNetworkView.RPC("DeactivateWaitForPlayersUnet", RPCMode.All);
        }
    }

    /// <summary>
    /// The start next round callback.
    /// </summary>
    [PunRPC]
    public void RPC_StartNextRoundCallBack(int _index)
    {
        // The dealer for the next round is the seat before _index, wrapping 0 to the last seat:
        // with four players 0 becomes 3 and 2 becomes 1. InitializeNextRound then builds turns
        // starting after that seat.
        Debug.Log("RPC_StartNextRoundCallBack: Photon players count: " + gamePlayers.Count);
        if (_index == 0)
        {
            _index = gamePlayers.Count - 1;
        }
        else
        {
            _index--;
        }
        dealerIndex = _index;
        InitializeNextRound();
    }

    /// <summary>
    /// LAN counterpart with the same wrap on the networkPlayers count.
    /// </summary>
    [RPC]
    public void RPC_StartNextRoundCallBackUnet(int _index)
    {
        if (_index == 0)
        {
            _index = networkPlayers.Count - 1;
        }
        else
        {
            _index--;
        }
        dealerIndex = _index;
        InitializeNextRound();
    }

    /// <summary>
    /// Carries both RPC attributes, so either transport can call it; it updates the chip count of
    /// every entry with that player ID.
    /// </summary>
    [PunRPC]
    [RPC]
    public void RPC_UpdatePlayerChips(int playerId, int newChips)
    {
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (allPlayersInfo.AllPlayersList[i].playerID == playerId)
            {
                allPlayersInfo.AllPlayersList[i].playerChipsCount = newChips;
            }

        }
    }

    /// <summary>
    /// Counts end-of-game replies, one more elimination for each reply that reports one. After all
    /// connected players have answered, info is collected again and GameEndCal decides whether the
    /// match is over.
    /// </summary>
    [PunRPC]
    public void RPC_StartNextGameCallBack(int _index, bool isSomeoneEliminated, int _chipsDeducted)
    {
        Debug.Log("RPC_StartNextGameCallBack");
        if (isSomeoneEliminated)
        {
            eliminatedPlayerCount++;
        }

        nextGameCallBackCounter++;
        if (nextGameCallBackCounter >= GetConnectedPlayers().Count)
        {
            FlushAllPlayersInfo();
            myPhotonView.RPC("GetPlayer", PhotonTargets.All);
            StartCoroutine(GameEndCal(_chipsDeducted));
        }
    }

    /// <summary>
    /// nextGameCallBackCounter counts replies for both next-game callbacks and is reset in
    /// GameEndCal and GameEndCalUnet.
    /// </summary>
    int nextGameCallBackCounter;
    bool cContinue;
    [RPC]
    public void RPC_StartNextGameCallBackUnet(int _index, bool isSomeoneEliminated, int _chipsDeducted)
    {
        // LAN-side handler with a Photon branch as well; its threshold uses the full room list
        // rather than connected players.
        if (isSomeoneEliminated)
        {
            eliminatedPlayerCount++;
        }
        nextGameCallBackCounter++;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (nextGameCallBackCounter >= PhotonNetwork.playerList.Length)
            {
                FlushAllPlayersInfo();
                myPhotonView.RPC("GetPlayer", PhotonTargets.All);
                StartCoroutine(GameEndCal(_chipsDeducted));
            }
        }
        else
        {
            if (nextGameCallBackCounter >= networkPlayers.Count)
            {
                FlushAllPlayersInfo();
                myNetworkView.RPC("GetPlayerUnet", RPCMode.All);
                StartCoroutine(GameEndCalUnet(_chipsDeducted));
            }
        }
    }

    /// <summary>
    /// Sorts AllPlayersList in place by playerTurn, so allPlayersInfo's own order changes, and
    /// returns the playerIndex of the last leading player in turn order, or 0 when none is leading.
    /// Leaders at turns 1 and 3 give the one at turn 3.
    /// </summary>
    int GetDealerIndexForGameLosers()
    {
        int returnValueForDealer = 0;
        List<PlayerInfo> pList = allPlayersInfo.AllPlayersList;
        pList.Sort((x, y) => x.playerTurn - y.playerTurn);//Got Sorted Array
        for (int i = pList.Count - 1; i >= 0; i--)
        {
            if (pList[i].iAmLeading)
            {
                returnValueForDealer = pList[i].playerIndex;
                break;
            }
        }

        return returnValueForDealer;
    }

    /// <summary>
    /// Sorts the buffer by turn and returns the position in PhotonNetwork.playerList of the player
    /// at _localIndex, or 0 when that ID is not found; _localIndex must be inside the buffer.
    /// </summary>
    int GetPhotonIndexRelativeToLocalIndex(int _localIndex)
    {
        int indexRelativeToPhoton = 0;
        List<PlayerInfo> pList = allPlayersInfo.AllPlayersList;
        pList.Sort((x, y) => x.playerTurn - y.playerTurn);//Got Sorted Array
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (pList[_localIndex].playerID.Equals(PhotonNetwork.playerList[i].ID))
            {
                indexRelativeToPhoton = i;
            }
        }
        return indexRelativeToPhoton;
    }

    /// <summary>
    /// Game-end step on the Photon master. Once all info is in, a single remaining active player
    /// ends the match; otherwise CARDS_COUNT is reset, a dealer is picked from the leaders and
    /// moved off spectators or departed seats, and the next game is initialized with the deducted
    /// chips as the card count.
    /// </summary>
    IEnumerator GameEndCal(int _chipsDeducted)
    {
        Debug.Log("Waiting for all players to tell if they are elliminated or not");
        while (allPlayersInfo.count < GetConnectedPlayers().Count)
        {
            yield return null;
        }
        Debug.Log("All players responded");

        //add delay as callbacks can come a bit later
        yield return new WaitForSeconds(1f);

        // Both counters are cleared before anything that could start a new round of replies.
        nextGameCallBackCounter = 0;
        callBackCount = 0;
        
        Debug.Log("Checking if there are still players left to play");
        if (GetConnectedNonSpectatorPlayers().Count == 1 || GetConnectedNonSpectatorPlayers().Count == 0)
        {
            ShowGameEndUICal();
        }
        else
        {
            isFirstGame = false;
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            cardsCount = 0;
            roomProps.Add(ROOM_PROPERTIES_STRING.CARDS_COUNT, cardsCount);
            Debug.Log("CTest: setting: " + cardsCount);
            PhotonNetwork.room.SetCustomProperties(roomProps);

            // Since isFirstGame is now false, InitializeGame keeps this dealer instead of drawing
            // a random one and leaves NEW_DEALER alone.
            dealerIndex = GetDealerIndexForGameLosers();
            Debug.Log("Got Dealer index (LOOSER): " + dealerIndex);

            bool isDealerFound = false;
            while (!isDealerFound)
            {
                foreach (GamePlayer player in GetAllPlayers())
                {
                    Debug.Log("player index: " + player.PlayerIndex + " DealerIndex: " + dealerIndex);
                    if (player.PlayerIndex == dealerIndex)
                    {
                        // A spectator dealer hands the deal to the previous seat, wrapping below 0
                        // to the last connected index.
                        if (player.IsSpectator)
                        {
                            Debug.Log("player is spectator");
                            dealerIndex--;
                            if (dealerIndex < 0)
                                dealerIndex = GetConnectedPlayers().Count - 1;
                            Debug.Log("Checking for dealerindex: " + dealerIndex);
                        }
                        else if (player.isConnectedToGame == false)
                        {
                            Debug.Log("player has left game");
                            // A departed dealer is replaced by the Players component's new leader
                            // index.
                            dealerIndex = GetComponent<Players>().GetNewLeaderPlayerIndex();
                            if (dealerIndex < 0)
                                dealerIndex = GetConnectedPlayers().Count - 1;
                            Debug.Log("Checking for dealerindex: " + dealerIndex);
                        }
                        else
                        {
                            Debug.Log("player is NOT spectator");
                            isDealerFound = true;
                            break;
                        }
                    }
                }
            }

            Debug.Log("Dealer is decided as: " + dealerIndex);
            myPhotonView.RPC("ShowEliminationScreen", PhotonTargets.All);
            // The next game deals as many cards per player as chips were deducted, capped by
            // DealCards.
            numberOfCardsToDeal = _chipsDeducted;
            FlushAllPlayersInfo();
            InitializeGame();
        }
    }

    /// <summary>
    /// LAN counterpart. Both branches take the dealer from GetDealerIndexForGameLosers, and a
    /// dealer that CanBeADealer rejects moves back one seat, wrapping to the last one.
    /// </summary>
    IEnumerator GameEndCalUnet(int _chipsDeducted)
    {
        while (allPlayersInfo.count < networkPlayers.Count)
        {
            yield return null;
        }
        nextGameCallBackCounter = 0;
        callBackCount = 0;
        if (networkPlayers.Count - eliminatedPlayerCount == 1 || (networkPlayers.Count - eliminatedPlayerCount == 0))
        {
            ShowGameEndUICal();
        }
        else
        {
            isFirstGame = false;
            cardsCount = 0;
            if (MoreThanOneLoser())
            {
                dealerIndex = GetDealerIndexForGameLosers();
            }
            else
            {
                dealerIndex = GetDealerIndexForGameLosers();
            }

            if (!CanBeADealer())
            {
                dealerIndex--;
                if (dealerIndex < 0)
                {
                    dealerIndex = networkPlayers.Count - 1;
                }
            }

            myNetworkView.RPC("ShowEliminationScreenUnet", RPCMode.All);
            numberOfCardsToDeal = _chipsDeducted;
            
            InitializeGame();
        }
    }

    /// <summary>
    /// Older end-of-game sequence. After four seconds it checks whether at most one player is left;
    /// the first pass through the callBackCount gate chooses the dealer from leaders or _index,
    /// while later passes only reset the counter.
    /// </summary>
    IEnumerator GameEnd(int _index, int _chipsDeducted)
    {
        yield return new WaitForSeconds(4f);
        cContinue = false;
        if (eliminatedPlayerCount >= 1)
        {
            if (PhotonNetwork.playerList.Length - eliminatedPlayerCount == 1 || PhotonNetwork.playerList.Length - eliminatedPlayerCount == 0)
            {
                FlushAllPlayersInfo();
                myPhotonView.RPC("GetPlayer", PhotonTargets.All);
                StartCoroutine(ShowGameEndUI());
            }
        }
        callBackCount++;
        if (callBackCount < 2)
        {
            yield return new WaitForSeconds(2f);
            if (PhotonNetwork.playerList.Length - eliminatedPlayerCount == 1 || PhotonNetwork.playerList.Length - eliminatedPlayerCount == 0)
            {
                FlushAllPlayersInfo();
                myPhotonView.RPC("GetPlayer", PhotonTargets.All);
                StartCoroutine(ShowGameEndUI());
            }
            else
            {
                isFirstGame = false;
                cardsCount = 0;
                dealerIndex = _index;
                if (MoreThanOneLoser())
                {
                    for (int i = 0; i < allPlayersInfo.count; i++)
                    {
                        if (allPlayersInfo.AllPlayersList[i].iAmLeading)
                        {
                            dealerIndex = allPlayersInfo.AllPlayersList[i].playerIndex;
                            break;
                        }
                    }
                    if (PhotonNetwork.playerList[dealerIndex].CustomProperties["isSpectating"] != null && (bool)PhotonNetwork.playerList[dealerIndex].CustomProperties["isSpectating"])
                    {

                        if (dealerIndex - 1 < 0)
                        {
                            dealerIndex = PhotonNetwork.playerList.Length - 1;
                        }
                        else
                        {
                            dealerIndex = dealerIndex - 1;
                        }
                    }
                }
                else
                {
                    dealerIndex = _index;
                    if (PhotonNetwork.playerList[dealerIndex].CustomProperties["isSpectating"] != null && (bool)PhotonNetwork.playerList[dealerIndex].CustomProperties["isSpectating"])
                    {
                        if (dealerIndex - 1 >= 0)
                        {
                            dealerIndex = PhotonNetwork.playerList.Length - 1;
                        }
                        else
                        {
                            dealerIndex = dealerIndex - 1;
                        }
                    }
                }

                numberOfCardsToDeal = _chipsDeducted;
                FlushAllPlayersInfo();
                InitializeGame();
            }
        }
        else
        {
            yield return null;
            callBackCount = 0;
        }
    }

    /// <summary>
    /// True when more than one entry is flagged as leading.
    /// </summary>
    bool MoreThanOneLoser()
    {
        int count = 0;
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (allPlayersInfo.AllPlayersList[i].iAmLeading)
            {
                count++;
            }
        }
        if (count > 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Collects all players info and shows the game end UI.
    /// </summary>
    IEnumerator ShowGameEndUI()
    {
        // Waits for all info, clears the shared counter and shows the end screen on every client;
        // the Photon branch also starts the 22-second auto play-again timer.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            while (allPlayersInfo.count < PhotonNetwork.playerList.Length)
            {
                yield return null;
            }
            callBackCount = 0;
            string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
            StartCoroutine(PlayAgainCounter());
            myPhotonView.RPC("GameEndUI", PhotonTargets.All, infoJson);
        }
        else
        {
            while (allPlayersInfo.count < networkPlayers.Count)
            {
                yield return null;
            }
            callBackCount = 0;
            string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
            myNetworkView.RPC("GameEndUIUnet", RPCMode.All, infoJson);
        }
    }

    /// <summary>
    /// Sends the current buffer straight to the end screen without collecting again, and starts the
    /// auto play-again timer on both transports.
    /// </summary>
    void ShowGameEndUICal()
    {
        string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        Debug.Log("Sending GameEndUICall");
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            StartCoroutine(PlayAgainCounter());
            myPhotonView.RPC("GameEndUI", PhotonTargets.All, infoJson);
        }
        else
        {
            StartCoroutine(PlayAgainCounter());
            myNetworkView.RPC("GameEndUIUnet", RPCMode.All, infoJson);
        }
    }

    /// <summary>
    /// Clears both the list and its separate count, since waits compare count and the surplus check
    /// in RPC_GetPlayersStateCallBack compares the list length.
    /// </summary>
    void FlushAllPlayersInfo()
    {
        allPlayersInfo.AllPlayersList.Clear();
        allPlayersInfo.count = 0;
    }

    #region Update UI

    /// <summary>
    /// Switches the menu to the online panel; only the master client or LAN server sees the start
    /// button.
    /// </summary>
    void RoomJoinedUI()
    {
        FinishWaiting();
        UpdateConnectionsUI();
        menuMultiplayer.PanelLanServer.SetActive(false);
        menuMultiplayer.PanelMultiplayer.SetActive(false);
        menuMultiplayer.PanelOnline.SetActive(true);
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            if (PhotonNetwork.isMasterClient)
            {
                menuMultiplayer.ButtonStartGame.gameObject.SetActive(true);
            }
        }
        else
        {
            if (Network.isServer)
            {
                menuMultiplayer.ButtonStartGame.gameObject.SetActive(true);
            }
        }
    }
    #endregion

    #region DETECTING DISCONNECTION
    /// <summary>
    /// Returns isInGame for the entry matching dealerIndex, and true when none matches, so a dealer
    /// missing from the buffer is kept.
    /// </summary>
    bool CanBeADealer()
    {
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (dealerIndex == allPlayersInfo.AllPlayersList[i].playerIndex)
            {
                if (allPlayersInfo.AllPlayersList[i].isInGame)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }
    #endregion

    #region PlayerSelectionBoard
    /// <summary>
    /// Writes numbered names into the lobby slots: Photon nick names, or LAN connection addresses,
    /// which leave out the server itself. playerNamesUI needs one slot per entry listed.
    /// </summary>
    void UpdateConnectionsUI()
    {
        int count = 0;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                count = i + 1;
                menuMultiplayer.playerNamesUI[i].text = count + ". " + PhotonNetwork.playerList[i].NickName;

            }
        }
        else
        {
            for (int i = 0; i < Network.connections.Length; i++)
            {
                count = i + 1;
                menuMultiplayer.playerNamesUI[i].text = count + ". " + Network.connections[i].ipAddress;
            }
        }
    }
    #endregion
    #region HELPER PUBLIC METHODS
    /// <summary>
    /// Returns the same seven card values on every call for custom-card deals; the count does not
    /// follow numberOfCardsToDeal.
    /// </summary>
    List<int> DealCustomCards()
    {
        List<int> customCards = new List<int>();
        customCards.Add(1);
        customCards.Add(3);
        customCards.Add(27);
        customCards.Add(40);
        customCards.Add(42);
        customCards.Add(16);
        customCards.Add(9);
        return customCards;
    }

    /// <summary>
    /// Stops turn play and goes through RESTART_BEFORE_DEALING with isRedeal set, so the wait ends
    /// in InitializeGameAfterRedeal.
    /// </summary>
    [PunRPC]
    public void Redeal()
    {
        isGameEnd = true;
        isPlaying = false;
        isRedeal = true;
        StopCoroutine(gameLoopCoroutine);
        RESTART_BEFORE_DEALING();
    }

    /// <summary>
    /// LAN redeal: stops the LAN loop and lets the server start the redeal handshake.
    /// </summary>
    [RPC]
    public void RedealUnet()
    {
        isGameEnd = true;
        isPlaying = false;
        isRedeal = true;
        StopCoroutine(gameLoopCoroutine);
        DoRedealUnet();
    }

    /// <summary>
    /// The reset deck callback.
    /// </summary>
    [PunRPC]
    public void RPC_ResetDeckCallBack()
    {
        // After every room player has reset its deck, RedealInitialization runs one second later.
        replyCounter++;
        if (replyCounter == PhotonNetwork.playerList.Length)
        {
            replyCounter = 0;
            StartCoroutine(RedealDelay());
        }
    }

    IEnumerator RedealDelay()
    {
        yield return new WaitForSeconds(1f);
        RedealInitialization();
    }

    /// <summary>
    /// Calls the given action after the given number of seconds.
    /// </summary>
    IEnumerator Delay(Action method, float _delay)
    {
        yield return new WaitForSeconds(_delay);
        method();
    }

    #endregion

    #region Events
    
    /// <summary>
    /// Subscribes the handlers for the current transport only, removing each one first so that
    /// repeated calls, from Start and ConnectToServer, leave a single subscription.
    /// </summary>
    public void AddEvents()
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            photonManager.OnRoomJoinedEvent -= OnRoomJoined;
            photonManager.OnRoomJoinedFailedEvent -= OnRoomJoinedFailed;
            photonManager.OnPlayerConnectedEvent -= OnPlayerConnected;
            photonManager.OnPlayerDisconnectedEvent -= OnPlayerDisconnected;
            photonManager.OnMeDisconnectedEvent -= OnMeDisconnected;
            photonManager.OnMasterSwitchEvent -= OnMasterSwitched;
            photonManager.OnPlayerConnectedToPhotonServerEvent -= OnConnectedToPhotonServer;
            photonManager.OnFailedToConnectToPhotonEvent -= OnFailedToConnectToPhoton;
           
            photonManager.OnRoomJoinedFailedEvent += OnRoomJoinedFailed;
            photonManager.OnPlayerConnectedToPhotonServerEvent += OnConnectedToPhotonServer;
            photonManager.OnRoomJoinedEvent += OnRoomJoined;
            photonManager.OnPlayerConnectedEvent += OnPlayerConnected;
            photonManager.OnPlayerDisconnectedEvent += OnPlayerDisconnected;
            photonManager.OnMeDisconnectedEvent += OnMeDisconnected;
            photonManager.OnMasterSwitchEvent += OnMasterSwitched;
            photonManager.OnFailedToConnectToPhotonEvent += OnFailedToConnectToPhoton;
        }
        else
        {
            lanManager.OnLANServerInitializedEvent -= OnLANServerCreated;
            lanManager.OnConnectedToLANServerEvent -= OnPlayerConnectedToLAN;
            lanManager.OnServerDisconnectedEvent -= OnServerDisconnected;
            lanManager.OnConnectionErrorEvent -= OnConnectionError;
            lanManager.OnPlayerDisConnectedFromLANEvent -= OnPlayerDisconnectedFromLAN;

            lanManager.OnLANServerInitializedEvent += OnLANServerCreated;
            lanManager.OnConnectedToLANServerEvent += OnPlayerConnectedToLAN;
            lanManager.OnServerDisconnectedEvent += OnServerDisconnected;
            lanManager.OnConnectionErrorEvent += OnConnectionError;
            lanManager.OnPlayerDisConnectedFromLANEvent += OnPlayerDisconnectedFromLAN;
        }
    }

    /// <summary>
    /// Closes the waiting panel and shows a connection error.
    /// </summary>
    void OnFailedToConnectToPhoton()
    {
        FinishWaiting();
        menuMultiplayer.ShowError("Sorry, There was an error connecting to server.");
    }
    void OnConnectedToMaster()
    {
        FinishWaiting();
    }

    void OnConnectedToPhotonServer()
    {
    }

    /// <summary>
    /// Clears the deep-link flag before FinishWaiting, which would otherwise keep the waiting panel
    /// up.
    /// </summary>
    void OnRoomJoinedFailed()
    {
        CentralVariables.CAME_FROM_DEEPLINKING = false;
        Debug.Log("OnRoomJoinedFailed");
        FinishWaiting();

        menuMultiplayer.ShowError("Sorry, Room join failed");
    }

    /// <summary>
    /// This client lost its connection: invite channels are dropped and the lobby button loop
    /// stopped. A running game shows the disconnection popup; in the lobby the list is refreshed
    /// and start disabled under two players.
    /// </summary>
    void OnMeDisconnected()
    {
        InGameInvitesManaget.Instance.UnSubscribeAllChannels();
        if (SetPlayButtonCoroutine != null)
            StopCoroutine(SetPlayButtonCoroutine);
        FinishWaiting();
        if (CentralVariables.IS_GAME_STARTED)
        {
            if (isGameEnd == false)
            {
                menuMultiplayer.ShowDisconnectionPopup("You Got");
                menuMultiplayer.HideRestartingPopup();
            }
        }
        else
        {
            menuMultiplayer.UpdateConnectionsList();

            if (PhotonNetwork.playerList.Length < 2)
            {
                menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = false;
            }
        }
    }

    /// <summary>
    /// After a join, the client subscribes to the room's invite channel, publishes isSpectating =
    /// false, which the spectator checks later read, announces its ID and shows the online screen,
    /// with the start button only for the master.
    /// </summary>
    void OnRoomJoined()
    {
        InGameInvitesManaget.Instance.SubscribeToChannel(PhotonNetwork.room.Name);
        if (CentralVariables.IS_ROOM_CREATED_VIA_FACEBOOK)
        {
            CentralVariables.IS_ROOM_CREATED_VIA_FACEBOOK = false;
            menuMultiplayer.ShowRoomID();
        }
        else
        {
            menuMultiplayer.HideRoomID();
        }
        
        // Cleared before FinishWaiting so the waiting panel actually closes.
        CentralVariables.CAME_FROM_DEEPLINKING = false;
        ExitGames.Client.Photon.Hashtable playerProp = new ExitGames.Client.Photon.Hashtable();
        playerProp.Add("isSpectating", false);
        PhotonNetwork.SetPlayerCustomProperties(playerProp);
        CentralVariables.IS_ALREADY_IN_ROOM = true;
        myPhotonView.RPC("UpdateID", PhotonTargets.All);
        menuMultiplayer.UpdateConnectionsList();
        menuMultiplayer.ShowScreen(CentralVariables.Screen.ONLINE);
        if (PhotonNetwork.isMasterClient)
        {
            menuMultiplayer.ButtonStartGame.SetActive(true);
        }
        else
        {
            menuMultiplayer.ButtonStartGame.SetActive(false);
        }
        FinishWaiting();
    }

    /// <summary>
    /// The dealer left before dealing: the deal passes backwards to the nearest connected seat,
    /// wrapping below 0. With four seats and dealer 0, seat 3 is tried, then 2, and that seat is
    /// re-sent SetDealer before all clients are told the new dealer.
    /// </summary>
    void PlayerDealingCardsDisconnected()
    {
        Debug.Log("Player Going to deal cards Disconnected");
        Debug.Log("Dealer index locally stored : " + dealerIndex);
        dealerIndex--;
        if (dealerIndex < 0)
        {
            dealerIndex = gamePlayers.Count - 1;
        }
        Debug.Log("New Dealer: " + dealerIndex);
        bool found = false;
        while (!found)
        {
            if (gamePlayers[dealerIndex].isConnectedToGame)
            {
                found = true;
                Debug.Log("Setting new dealer: " + dealerIndex);
                myPhotonView.RPC("SetDealer", gamePlayers[dealerIndex].photonPlayer, -1);
                myPhotonView.RPC("WaitForDeal", PhotonTargets.All);
            }
            else
            {
                dealerIndex--;
                if (dealerIndex < 0)
                {
                    dealerIndex = gamePlayers.Count - 1;
                }
            }
        }
        myPhotonView.RPC("SetNewDealer", PhotonTargets.All, dealerIndex);
        Debug.Log("SetNewDealer : " + dealerIndex);

        string playersInfoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        Debug.Log("Telling all players to update their UI");
        myPhotonView.RPC("UpdateUI", PhotonTargets.All, playersInfoJson, false);
    }

    /// <summary>
    /// Only the dealer's deck view is refreshed, so a new master has a Dealer reference when the
    /// deal reply arrives.
    /// </summary>
    void PlayerWaitingForDealDisconnects()
    {
        Debug.Log("Player who was waiting or cards to deal disconnects");
        GetDealer();
    }

    /// <summary>
    /// Asks again; the departed player is already marked not connected, so AskForExchange's
    /// backward walk passes over it.
    /// </summary>
    void PlayerDecidingExchangeDisconnects()
    {
        Debug.Log("Player who was deciding to exchange disconnected");
        AskForExchange();
    }

    void PlayerWaitingForExchangeDecisionDisconnects()
    {
        Debug.Log("Player who was waiting ExchangeDecision disconnects");
    }

    /// <summary>
    /// Moves CURRENT_TURN past the departed player and prompts the next one.
    /// </summary>
    void PlayerWhoWasExchangingDisconnects()
    {
        Debug.Log("Player who was exchanging disconnected");
        Exchange((int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_EXCHANGE_CARDS_COUNT]);
    }

    /// <summary>
    /// Only on a master that just took over does this count one exchange completion through
    /// RPC_ExchangeCallBack.
    /// </summary>
    void PlayerWhoHaveExchangedDisconnects()
    {
        if (CentralVariables.IS_MASTERCLIENT_DISCONNECTED)
        {
            RPC_ExchangeCallBack();
        }
        Debug.Log("Player who have done exchange disconnects");
    }

    /// <summary>
    /// Only on a master that just took over does this restart the turn driver.
    /// </summary>
    void PlayerWhoHasToExchangeDisconnects()
    {
        if (CentralVariables.IS_MASTERCLIENT_DISCONNECTED)
        {
            StartCoroutine(SetCurrentGameTurn());
        }
        Debug.Log("Player who has to yet to exchange disconnects");
    }

    /// <summary>
    /// The departed player had already played this round, so CURRENT_HAND_COUNT drops by one to
    /// stay in step with the smaller active count; with four active and two hands played, 2 becomes
    /// 1 against three remaining players.
    /// </summary>
    void PlayerWhoAlreadyPlayedCardsDisconnects()
    {
        Debug.Log("Player who has played cards disconnects");
        ExitGames.Client.Photon.Hashtable _roomProps = new ExitGames.Client.Photon.Hashtable();
        int currentHandCount = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT];
        currentHandCount--;
        _roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT, currentHandCount);
        PhotonNetwork.room.SetCustomProperties(_roomProps);
        int countOfCardsPlayed = (int)PhotonNetwork.player.CustomProperties["NUMBER_OFCARDS_PLAYED"];
        if (currentHandCount > 0 && countOfCardsPlayed % currentHandCount != 0)
        {
            Debug.LogError("NOCD111: Issue: Spotted");
            int cardDeals = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_TO_DEAL];
        }
    }

    /// <summary>
    /// Advances the turn driver from its stored CURRENT_TURN.
    /// </summary>
    void PlayerDisconnectedBeforeTurnsStarted()
    {
        StartCoroutine(SetCurrentGameTurn());
    }

    /// <summary>
    /// Only the master advances to the next player.
    /// </summary>
    void PlayerPlayingCardsDisconnects(GamePlayer player)
    {
        Debug.Log("Player who was playing cards disconnects");
        if (PhotonNetwork.player.IsMasterClient == false)
        {
            return;
        }
        StartCoroutine(SetCurrentGameTurn());
    }

    /// <summary>
    /// The seat that would have ended the round left, so the round is ended here: isGameEnd is set
    /// and the hand count reset, and SetCurrentGameTurn then takes its round-end branch.
    /// </summary>
    void PlayerPlayingTheLastHandGotDisconnected()
    {
        Debug.Log("Player Playing the last hand got disconnected");
        ExitGames.Client.Photon.Hashtable _roomProps = new ExitGames.Client.Photon.Hashtable();
        isGameEnd = true;
        _roomProps.Add(ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT, 0);
        PhotonNetwork.room.SetCustomProperties(_roomProps);
        StartCoroutine(SetCurrentGameTurn());
    }

    /// <summary>
    /// Counts the departed seat's exchange as completed so the exchange can finish.
    /// </summary>
    void PlayerExchangingInTheLastGotDisconnected()
    {
        Debug.Log("Player Exchanging in the last got disconnected");
        RPC_ExchangeCallBack();
    }

    void PlayerWhoHasYetToPlayCardsDisconnects()
    {
        Debug.Log("Player Who Has Yet To Play Cards Disconnected");
    }

    void MasterClientDisconnectedBeforeInitiatingNextHandOrRound()
    {
        CheckForGameLoser();
    }

    /// <summary>
    /// Handle of the lobby SetPlayButton loop, stopped on disconnects and master switches before a
    /// new one starts.
    /// </summary>
    private Coroutine SetPlayButtonCoroutine;

    /// <summary>
    /// Called when any player disconnects
    /// </summary>
    /// <param name="_player">Player.</param>
    void OnPlayerDisconnected(PhotonPlayer _player)
    {
        // Handles another player leaving. In the lobby it refreshes the list; in a game it marks
        // the seat as gone, declares a winner when one player or none is left, adjusts the dealt
        // and played card totals in the room, and, on the master, runs the recovery for the stored
        // game state.
        Debug.Log("OnPlayerDisconnected");
        if (SetPlayButtonCoroutine != null)
        {
            StopCoroutine(SetPlayButtonCoroutine);
        }
        if (CentralVariables.IS_GAME_STARTED)
        {            
            if (!CentralVariables.IS_GAME_END)
            {
                #region Set Player as Disconnected in PlayerUI

                if (SetPlayerAsDisconnected != null)
                {
                    foreach (GamePlayer gp in gamePlayers)
                    {
                        if (gp.photonID == _player.ID)
                        {
                            SetPlayerAsDisconnected(_player, gp.PlayerIndex);
                        }
                    }
                }

                #endregion
                
                // The seat is marked not connected and its spectator flag cleared, so the Get*
                // filters drop it; a departed spectator also has its info entry marked spectator
                // and not in game.
                bool _isSpectator = false;
                foreach (GamePlayer player in gamePlayers)
                {
                    if (player.photonID == _player.ID)
                    {
                        Debug.Log("OnPlayerDisconnected Player " + player.PlayerIndex + " Left the game and changing player.isConnectedToGame to false");
                        if (player.IsSpectator)
                        {
                            Debug.Log("Disconnected Player Was spectator");
                            _isSpectator = true;
                            for (int i = 0; i < allPlayersInfo.count; i++)
                            {
                                if (allPlayersInfo.AllPlayersList[i].playerID == _player.ID)
                                {
                                    allPlayersInfo.AllPlayersList[i].isInGame = false;
                                    allPlayersInfo.AllPlayersList[i].isSpectator = true;
                                }
                            }
                        }

                        player.isConnectedToGame = false;
                        player.IsSpectator = false;
                    }
                }
                // Alone in the room: a non-spectator wins and a spectator is told everyone left.
                // IS_MASTERCLIENT_DISCONNECTED is cleared on this and each later early return.
                if (PhotonNetwork.room.PlayerCount == 1)
                {
                    foreach (GamePlayer player in gamePlayers)
                    {
                        if (player.photonID == PhotonNetwork.player.ID)
                        {
                            if (player.IsSpectator)
                            {
                                menuMultiplayer.ShowAllPlayersLeft();
                            }
                            else
                            {
                                CentralVariables.GAMES_WON_MULTI++;
                                menuMultiplayer.ActiveWinLoserPanelForLastPlayer(PhotonNetwork.player.NickName);
                            }
                            CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
                            return;
                        }
                    }
                }
                else
                {
                    var nonSpect = new List<GamePlayer>();
                    foreach (GamePlayer player in gamePlayers)
                    {
                        if (!player.IsSpectator && player.isConnectedToGame)
                        {
                            nonSpect.Add(player);
                        }
                    }
                    Debug.Log("NoN Spectator Count : " + GetConnectedNonSpectatorPlayers().Count);
                    // One active player left ends the match in that player's favour; zero shows
                    // the all-left screen.
                    if (GetConnectedNonSpectatorPlayers().Count == 1)
                    {
                        if (GetConnectedNonSpectatorPlayers()[0].photonID == PhotonNetwork.player.ID)
                        {
                            CentralVariables.GAMES_WON_MULTI++;
                            menuMultiplayer.ActiveWinLoserPanelForLastPlayer(PhotonNetwork.player.NickName);
                        }
                        else
                        {
                            menuMultiplayer.ActiveWinLoserPanelForLastPlayer(nonSpect[0].photonPlayer.NickName);
                        }
                        CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
                        return;
                    }
                    else if (GetConnectedNonSpectatorPlayers().Count == 0)
                    {
                        menuMultiplayer.ShowAllPlayersLeft();
                        CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
                        return;
                    }
                    else
                    {
                        Debug.Log("G");
                    }
                }

                ExitGames.Client.Photon.Hashtable _roomProps = PhotonNetwork.room.CustomProperties;

                Debug.Log("gamePlayers.Count: " + gamePlayers.Count);
                ExitGames.Client.Photon.Hashtable newProperty = new ExitGames.Client.Photon.Hashtable();
                int numberOfCardsDealtPlayerwise = 0;
                // The departed player's share is removed from the dealt total: 28 dealt at seven
                // cards each becomes 21.
                if (PhotonNetwork.room.CustomProperties.ContainsKey(ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT))
                {
                    numberOfCardsDealtPlayerwise = (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT];
                    if (PhotonNetwork.room.CustomProperties.ContainsKey(ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_TO_DEAL))
                        numberOfCardsDealtPlayerwise = numberOfCardsDealtPlayerwise - (int) PhotonNetwork.room.customProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_TO_DEAL];
                }
                int cardsTillNow = 0;
                if (PhotonNetwork.room.CustomProperties.ContainsKey(ROOM_PROPERTIES_STRING.CARDS_COUNT))
                {
                    cardsTillNow = (int) PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CARDS_COUNT];
                }

                // Counts 0 to 2: one when the turn has already passed the departed seat, one more
                // when the round state is ENDED.
                int numberOfCardsInOneHand_Normally = 0;
                foreach (var player in gamePlayers)
                {
                    if (player.photonID == _player.ID)
                    {
                        var currentTurn = (int) _roomProps[ROOM_PROPERTIES_STRING.CURRENT_TURN];
                        if (currentTurn > player.Turn)
                        {
                            numberOfCardsInOneHand_Normally++;
                        }
					
                        string gamestate = (string) _roomProps[ROOM_PROPERTIES_STRING.CURRENT_GAME_STATE];
                        if (gamestate.Equals(GAME_STATE.ENDED))
                        {
                            numberOfCardsInOneHand_Normally++;
                        }
                    }
                }
                // The local player's played-card count, one less when the turn has passed it; it
                // only appears in the log.
                int BonusCards = 0;
                foreach (var player in gamePlayers)
                {
                    if (player.photonID == PhotonNetwork.player.ID)
                    {
                        BonusCards = (int) PhotonNetwork.player.CustomProperties["NUMBER_OFCARDS_PLAYED"];
                        int turn = (int)_roomProps[ROOM_PROPERTIES_STRING.CURRENT_TURN];
                        if (turn > player.Turn)
                        {
                            BonusCards--;
                        }
                    }
                }
                Debug.Log("NoCD1 :" + cardsTillNow + " , " + BonusCards + "  , " + numberOfCardsInOneHand_Normally);
                int numberOfCardsPlayedTillLastRound = 0;
                if (PhotonNetwork.room.CustomProperties.ContainsKey(ROOM_PROPERTIES_STRING.Cards_Played_Till_Last_Round))
                {
                    numberOfCardsPlayedTillLastRound = (int) _roomProps[ROOM_PROPERTIES_STRING.Cards_Played_Till_Last_Round];
                }

                int cardsPlayedInLastRound = cardsTillNow;

                int lastRoundCardsDeduction = cardsPlayedInLastRound - numberOfCardsPlayedTillLastRound;

                // The active count already excludes the departed player, so +1 restores the table
                // size: 12 cards played before this round among four players gives 3 per player.
                int bonusCardsPerPlayer = numberOfCardsPlayedTillLastRound / (GetConnectedNonSpectatorPlayers().Count + 1);
                int numberOfCardsPlayedDuringLastRound = 0;
                // The guard ensures CURRENT_TURN is at least 1 for the division whenever Turn
                // values are non-negative, since the turn must be past the departed seat. Example:
                // 18 cards so far, 12 before this round and turn 3 give 6/3 = 2.
                if (numberOfCardsInOneHand_Normally > 0)
                {
                    var gamestate = (string) _roomProps[ROOM_PROPERTIES_STRING.CURRENT_GAME_STATE];
                    if (gamestate.Equals(GAME_STATE.ENDED))
                    {
                        numberOfCardsPlayedDuringLastRound = lastRoundCardsDeduction / (GetConnectedNonSpectatorPlayers().Count + 1);
                    }
                    else
                    {
                        numberOfCardsPlayedDuringLastRound = lastRoundCardsDeduction / (int) _roomProps[ROOM_PROPERTIES_STRING.CURRENT_TURN];
                    }             
                }

                if (_isSpectator == false)
                {
                    Debug.Log("NewLog1: " + numberOfCardsPlayedTillLastRound);
                    Debug.Log("NewLog2: " + cardsPlayedInLastRound);
                    Debug.Log("NewLog3: " + lastRoundCardsDeduction);
                    Debug.Log("NewLog4: " + bonusCardsPerPlayer);
                    Debug.Log("NewLog5: " + numberOfCardsPlayedDuringLastRound);
                }
                else
                {
                    Debug.Log("Disconnected Player was spectator, so no values update");
                }
                // The departed player's estimated share, earlier rounds plus this round, is taken
                // off the played total so it can still reach the reduced dealt total.
                cardsTillNow = cardsTillNow - (bonusCardsPerPlayer + numberOfCardsPlayedDuringLastRound);
                if (_isSpectator == false)
                {

                    newProperty.Add(ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT, numberOfCardsDealtPlayerwise);
                    newProperty.Add(ROOM_PROPERTIES_STRING.CARDS_COUNT, cardsTillNow);
                    // Only the master writes the corrected totals, and not when the departed
                    // player was a spectator.
                    if (PhotonNetwork.player.IsMasterClient)
                    {
                        Debug.Log("CTest: setting: " + cardsTillNow);
                        PhotonNetwork.room.SetCustomProperties(newProperty);
                    }
                }
                foreach (GamePlayer player in gamePlayers)
                {
                    if (player.photonID == _player.ID)
                    {
                        Debug.Log("OnPlayerDisconnected Player " + player.PlayerIndex + " Left the game");
                        player.isConnectedToGame = false;
                        leftPlayersInfo.AllPlayersList.Add(allPlayersInfo.AllPlayersList.Find(x => x.playerIndex == player.PlayerIndex));

                        // A local named dealerIndex hides the property inside this block, so the
                        // checks below use this NEW_DEALER snapshot.
                        int currentTurn = (int)_roomProps[ROOM_PROPERTIES_STRING.CURRENT_TURN];
                        int dealerIndex = (int)_roomProps[ROOM_PROPERTIES_STRING.NEW_DEALER];
                        string gameState = (string)_roomProps[ROOM_PROPERTIES_STRING.CURRENT_GAME_STATE];
                        int currentHandCount = (int)_roomProps[ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT];
                        Debug.Log("currentTurn: " + currentTurn);
                        Debug.Log("currentHandCount: " + currentHandCount);
                        Debug.Log("currentGameState: " + gameState);
                        Debug.Log("currentdealerIndex: " + dealerIndex);
                        // Non-master clients stop here; the recovery below runs only on the
                        // master.
                        if (!PhotonNetwork.player.IsMasterClient)
                        {
                            Debug.Log("I am not master so i wont do anything");
                            CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
                            return;
                        }
                        else
                        {
                            // A master that just took over refreshes its Dealer reference before
                            // any recovery touches the deck.
                            if (CentralVariables.IS_MASTERCLIENT_DISCONNECTED)
                            {
                                GetDealer();
                            }
                            switch (gameState)
                            {
                                case GAME_STATE.NOT_STARTED:
                                    // Before the deal, losing the dealer moves the deal, while
                                    // losing anyone else only refreshes the dealer view.
                                    if (player.PlayerIndex == dealerIndex)
                                        PlayerDealingCardsDisconnected();
                                    else
                                        PlayerWaitingForDealDisconnects();
                                    break;

                                case GAME_STATE.STARTED:
                                    break;

                                case GAME_STATE.DECIDING_EXCHANGE:
                                    if (_isSpectator)
                                        break;
                                    PlayerDecidingExchangeDisconnects();
                                    break;

                                case GAME_STATE.EXCHANGING:
                                    if (_isSpectator)
                                        break;
                                    // With no turn assigned yet the driver is started; otherwise
                                    // the departed seat's Turn, compared with the current turn,
                                    // picks the handler.
                                    if (currentTurn == -1)
                                    {
                                        StartCoroutine(SetCurrentGameTurn());
                                    }
                                    else
                                    {
                                        if (currentTurn == player.Turn)
                                        {
                                            if (currentTurn >= gamePlayers.Count)
                                            {
                                                PlayerExchangingInTheLastGotDisconnected();
                                            }
                                            else
                                            {
                                                PlayerWhoWasExchangingDisconnects();
                                            }
                                        }
                                        else if (currentTurn < player.Turn)
                                        {
                                            PlayerWhoHaveExchangedDisconnects();
                                        }
                                        else if (currentTurn > player.Turn)
                                        {
                                            PlayerWhoHasToExchangeDisconnects();
                                        }
                                    }
                                    break;

                                case GAME_STATE.PLAYING_HAND:
                                    if (_isSpectator)
                                        break;
                                    // Same comparison during hand play: the current player moving
                                    // on, one still to play, or one who already played and whose
                                    // hand must be uncounted.
                                    if (currentTurn == -1)
                                    {
                                        StartCoroutine(SetCurrentGameTurn());
                                    }
                                    else
                                    {
                                        if (currentTurn == player.Turn)
                                        {
                                            if (currentTurn >= gamePlayers.Count) // playing last hand
                                            {
                                                PlayerPlayingTheLastHandGotDisconnected();
                                            }
                                            else
                                            {
                                                PlayerPlayingCardsDisconnects(player);
                                            }
                                        }
                                        else if (currentTurn < player.Turn)
                                        {
                                            PlayerWhoHasYetToPlayCardsDisconnects();
                                        }
                                        else // currentTurn > player.Turn
                                        {
                                            PlayerWhoAlreadyPlayedCardsDisconnects();
                                        }
                                    }
                                    break;

                                case GAME_STATE.ENDED:
                                    if (_isSpectator)
                                        break;
                                    // A master that took over after the round ended re-runs
                                    // whichever result the played total calls for.
                                    cardsCount = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CARDS_COUNT];
                                    if (cardsCount >= (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.NUMBER_OF_CARDS_DEALT])
                                    {
                                        if (CentralVariables.IS_MASTERCLIENT_DISCONNECTED)
                                        {
                                            Debug.Log("Checking game looser");
                                            CheckForGameLoser();
                                        }
                                    }
                                    else
                                    {
                                        if (CentralVariables.IS_MASTERCLIENT_DISCONNECTED)
                                        {
                                            Debug.Log("Checking round looser");
                                            StartCoroutine(CallRoundEndAfterDelay(CheckForRoundLoser));
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }
                            CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
                            break;
                        }
                    }
                }
            }
            CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
            return;
        }
        else
        {
            // Lobby: a new master does not disable the button here; the list is refreshed and the
            // button loop restarted.
            if (!CentralVariables.IS_MASTERCLIENT_DISCONNECTED && PhotonNetwork.playerList.Length < 2)
            {
                menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = false;
            }
            menuMultiplayer.UpdateConnectionsList();
            Debug.Log("GAME NOT STARTED");
            SetPlayButtonCoroutine = StartCoroutine(SetPlayButton());
        }
        CentralVariables.IS_MASTERCLIENT_DISCONNECTED = false;
    }

    /// <summary>
    /// Hides the start button and flags the switch; IS_MASTERCLIENT_DISCONNECTED stays set until an
    /// OnPlayerDisconnected path clears it, and lets the new master take over recovery steps there.
    /// </summary>
    void OnMasterSwitched()
    {
        Debug.Log("New Master Client: " + PhotonNetwork.masterClient.NickName);
        menuMultiplayer.ButtonStartGame.SetActive(false);
        if (SetPlayButtonCoroutine != null)
        {
            Debug.Log("Stopping coroutine SetPlayButtonCoroutine");
            StopCoroutine(SetPlayButtonCoroutine);
        }
        CentralVariables.IS_MASTERCLIENT_DISCONNECTED = true;

        StartCoroutine(CheckForPlayAgain());
    }

    /// <summary>
    /// If this client is now master and play-again was pressed, the new game starts when 22 seconds
    /// from the press have passed: pressed 15 s ago, it waits 7 s more; pressed 30 s ago, it starts
    /// at once.
    /// </summary>
    IEnumerator CheckForPlayAgain()
    {
        yield return new WaitForSeconds(2f);
        if (PhotonNetwork.player.IsMasterClient && CentralVariables.IS_PLAYAGAIN_CLICKED)
        {
            var elapsedTicks = DateTime.Now.Ticks - CentralVariables.PlayAgainPressedTime.Ticks;
            var elapsedSpan = new TimeSpan(elapsedTicks);
            int timeToWaitMore = 22 - (int)elapsedSpan.TotalSeconds;
            if(timeToWaitMore > 0)
                yield return new WaitForSeconds(timeToWaitMore);
            StartnewGame();
        }
    }

    /// <summary>
    /// Keeps the start button in line with mastership and player count until the game starts;
    /// waitDelay stays 0, so the loop re-checks about once a frame.
    /// </summary>
    IEnumerator SetPlayButton()
    {
        menuMultiplayer.ButtonStartGame.SetActive(false);
        float waitDelay = 0;
        Debug.Log("CentralVariables.IS_GAME_STARTED: " + CentralVariables.IS_GAME_STARTED);
        while (!CentralVariables.IS_GAME_STARTED)
        {
            yield return new WaitForSeconds(waitDelay);
            if (PhotonNetwork.isMasterClient)
            {
                menuMultiplayer.ButtonStartGame.SetActive(true);
                if (PhotonNetwork.playerList.Length < 2)
                {
                    menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = false;
                }
                else
                {
                    menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = true;
                }
            }
            else
            {
                menuMultiplayer.ButtonStartGame.SetActive(false);   
            }
        }
    }

    /// <summary>
    /// True when at most one room player has isSpectating false; each player must have that
    /// property, as OnRoomJoined sets it.
    /// </summary>
    bool OnlyOnePlayerLeft()
    {
        int count = 0;
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            if (!(bool)player.CustomProperties["isSpectating"])
            {
                count++;
            }
        }
        if (count > 1)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// True if any room player is flagged spectating; players without the property count as not
    /// spectating.
    /// </summary>
    bool isSpectatorIntheList()
    {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList[i].CustomProperties["isSpectating"] != null && (bool)PhotonNetwork.playerList[i].CustomProperties["isSpectating"])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// During a game a join only hides the disconnection popup. In the lobby the start button is
    /// enabled once there are two Photon players or any LAN connection.
    /// </summary>
    void OnPlayerConnected()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.PlayerJoined);
        FinishWaiting();
        if (CentralVariables.IS_GAME_STARTED)
        {
            menuMultiplayer.HideDisconnectionPopup();
        }
        else
        {
            if (CentralVariables.CONNECTION_TYPE != CentralVariables.Connections.Internet)
            {
                myNetworkView.RPC("PlayerConnectionNotificationLAN", RPCMode.All);
            }
            if (Network.isServer)
            {
                CentralVariables.IS_PLAYER_CONNECTED = true;
                PlayerConnectionNotificationLAN();
            }
            menuMultiplayer.UpdateConnectionsList();
            if (PhotonNetwork.playerList.Length > 1)
            {
                menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = true;
                CentralVariables.IS_PLAYER_CONNECTED = true;
            }
            if (Network.connections.Length > 0)
            {
                menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = true;
            }
        }
    }

    /// <summary>
    /// Hosting succeeded: names are rebroadcast, the host screen shown and the start button enabled
    /// on the server.
    /// </summary>
    void OnLANServerCreated()
    {
        myNetworkView.RPC("PlayerConnectionNotificationLAN", RPCMode.All);
        FinishWaiting();
        menuMultiplayer.UpdateConnectionsList();
        menuMultiplayer.ShowScreen(CentralVariables.Screen.HOST);
        if (Network.isServer)
        {
            menuMultiplayer.ButtonStartGame.SetActive(true);
        }
    }

    /// <summary>
    /// Joined a LAN server: the online screen and player list are shown.
    /// </summary>
    void OnPlayerConnectedToLAN()
    {
        FinishWaiting();
        menuMultiplayer.ShowScreen(CentralVariables.Screen.ONLINE);
        menuMultiplayer.UpdateConnectionsList();
    }

    /// <summary>
    /// The server dropped: during a game the server-disconnection popup appears; in the lobby the
    /// separate server popup is shown.
    /// </summary>
    void OnServerDisconnected()
    {
        if (CentralVariables.IS_GAME_STARTED)
        {
            if (!CentralVariables.IS_GAME_END)
            {
                menuMultiplayer.ShowDisconnectionPopup("Server");
            }
            else
            {
                menuMultiplayer.ShowDisconnectionPopup("Server");
            }
        }
        else
        {
            menuMultiplayer.ShowServerDisconnectionPopup();

        }
    }

    /// <summary>
    /// During a game every peer is told a player left; in the lobby the server rebuilds the name
    /// lists and disables start when Network.connections has length 1.
    /// </summary>
    void OnPlayerDisconnectedFromLAN()
    {
        if (CentralVariables.IS_GAME_STARTED)
        {
            if (!CentralVariables.IS_GAME_END)
            {
                myNetworkView.RPC("PlayerDisconnectionLAN", RPCMode.All);
            }
        }
        else
        {
            menuMultiplayer.UpdateConnectionsList();
            if (Network.isServer)
            {
                myNetworkView.RPC("PlayerConnectionNotificationLAN", RPCMode.All);
                PlayerConnectionNotificationLAN();
                if (Network.connections.Length == 1)
                {
                    menuMultiplayer.ButtonStartGame.GetComponent<Button>().interactable = false;
                }
            }
        }
    }

    #region UNET NOTIFICATION CALLS

    /// <summary>
    /// In the lobby each receiving peer rebroadcasts its own nick so that every list is rebuilt.
    /// </summary>
    [RPC]
    public void PlayerDisconnectionLAN()
    {
        if (CentralVariables.IS_GAME_STARTED)
        {
            if (!CentralVariables.IS_GAME_END)
            {
                menuMultiplayer.ShowDisconnectionPopup("Player");
            }
        }
        else
        {
            myNetworkView.RPC("UpdatePlayerListUnet", RPCMode.All, CentralVariables.PLAYERS_NICK);
        }
    }

    /// <summary>
    /// Each peer clears its names and broadcasts its own nick, so every list is rebuilt from the
    /// replies.
    /// </summary>
    [RPC]
    public void PlayerConnectionNotificationLAN()
    {
        menuMultiplayer.ClearNamesList();
        myNetworkView.RPC("UpdatePlayerListUnet", RPCMode.All, CentralVariables.PLAYERS_NICK);
    }

    #endregion

    /// <summary>
    /// Shows the server-disconnection popup one second after it is started.
    /// </summary>
    IEnumerator delayAfterServerDisconnection()
    {
        yield return new WaitForSeconds(1.0f);
        menuMultiplayer.ShowDisconnectionPopup("Server");
    }

    /// <summary>
    /// A failed LAN connection falls back to hosting a LAN server on this device.
    /// </summary>
    void OnConnectionError(string error)
    {
        Debug.Log("OnConnectionError: " + error);
        FinishWaiting();
        HostLANServer();
    }

    IEnumerator UpdateProfileUI()
    {
        while (callBackCount < PhotonNetwork.playerList.Length)
        {
            yield return null;
            callBackCount = 0;
        }
        string infoJson = UtilsScript.GetJSONFromObject(allPlayersInfo);
        myPhotonView.RPC("UpdateProfileUI", PhotonTargets.All, infoJson);
    }

    #region Public Methods

    /// <summary>
    /// Each getter returns a new list built by filtering gamePlayers, so changing the returned list
    /// does not change the roster.
    /// </summary>
    public List<GamePlayer> GetNonSpectators()
    {
        return gamePlayers.Where(x => x.IsSpectator == false).ToList();
    }

    public List<GamePlayer> GetSpectators()
    {
        return gamePlayers.Where(x => x.IsSpectator == true).ToList();
    }

    public List<GamePlayer> GetConnectedPlayers()
    {
        return gamePlayers.Where(x => x.isConnectedToGame == true).ToList();
    }

    /// <summary>
    /// The active set used for hand counts, deal sizes and round end: connected and not spectating.
    /// </summary>
    public List<GamePlayer> GetConnectedNonSpectatorPlayers()
    {
        return gamePlayers.Where(x => x.isConnectedToGame == true && (!x.IsSpectator)).ToList();
    }

    public List<GamePlayer> GetAllPlayers()
    {
        return gamePlayers.ToList();
    }

    #endregion

    #endregion

    #endregion
}
