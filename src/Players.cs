/*
 * Runs one client's side of a multiplayer card game. It answers calls from the master over Photon
 * (the [PunRPC] methods) or over the legacy Unity network (the [RPC] methods, mostly suffixed Unet
 * or LAN), and CentralVariables.CONNECTION_TYPE chooses which path outgoing calls take. A game
 * runs a deal, an optional card exchange and then turns. Each request to the master is sent from a
 * coroutine that resends it every few seconds until an incoming call sets the matching
 * acknowledgement flag. Played hands arrive through MakeGameDeckAndCheckForLead, which updates who
 * leads and which cards are highest on the table; the round and game handlers then pick the next
 * leader, charge chips and report back to the master. State is shared through static
 * CentralVariables lists, Photon room properties (leader history, dealer, counters) and player
 * properties (the cards each player last played).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json;

public class Players : MonoBehaviour
{
    /// <summary>
    /// Fetched from the same GameObject in Start. Every panel, status text and player profile on
    /// screen is driven through it.
    /// </summary>
    public PlayerUI playerUI;
    /// <summary>
    /// Filled from CentralVariables.PLAYERS_NICK by InitializePlayerInfo when a game is set up,
    /// then copied into playerInfo.
    /// </summary>
    public string playerName = string.Empty;
    /// <summary>
    /// StartNextGame clears it when this player leads a lost game with no chips left. While it is
    /// false, the client shows no wait-for-deal panel and does not rebuild its hand when a round
    /// restarts.
    /// </summary>
    public bool isInGame = true;
    /// <summary>
    /// Shows "Cards to Exchange: n" after an exchange reply. GameStarted, the restart handlers and
    /// DonotExchange empty it.
    /// </summary>
    public Text CardsToExchange;
    [Header("Player")]
    public GameObject dealerPrefab;
    /// <summary>
    /// Instantiated for the table deck in InitializeGameDeck and for this player's hand in
    /// GetCardsForDeck and RemakeDeckAfterRestartingRound. Every copy is named "PlayerMP".
    /// </summary>
    public GameObject playerPrefab;
    /// <summary>
    /// Starts at CentralVariables.INITIAL_CHIPS_COUNT. SubtractChips lowers it when this player
    /// leads a lost game, and StartNextGame clamps it to zero.
    /// </summary>
    public int chipsCount;
    /// <summary>
    /// Carries the Photon calls; the NetworkView next to it carries the legacy-network calls. Which
    /// one a method uses follows CONNECTION_TYPE.
    /// </summary>
    private PhotonView myPhotonView;
    private NetworkView myNetworkView;
    /// <summary>
    /// Snapshot of this player's state. SetPlayerInfo refreshes it, and GetPlayer / GetPlayerUnet
    /// send it to the master as JSON.
    /// </summary>
    private PlayerInfo playerInfo;
    /// <summary>
    /// Dealer is this client's copy of the undealt cards, kept in step by the Sync and
    /// RemoveDealtCards calls. GameDeck holds the cards on the table, and myDeck is this player's
    /// hand.
    /// </summary>
    public DeckViewMP Dealer, GameDeck, myDeck;
    public HighlightCards highlightCards;

    public string PlayerProfilePicURL;
    /// <summary>
    /// Set when the master names this client dealer. WaitForDeal uses it to keep the wait panel off
    /// the dealer's screen. It is cleared once a played hand is acknowledged, and again on restarts
    /// and play-again.
    /// </summary>
    private bool iAmDealer;
    /// <summary>
    /// True from Play until the next MakeGameDeckAndCheckForLead, so that call knows the incoming
    /// hand is this player's own and judges the lead from this player's side.
    /// </summary>
    private bool iPlayedHand;
    /// <summary>
    /// iAmLeading stays true while this player's last hand stands above the table. It decides who
    /// pays chips in SubtractChips and who asks for the next round in StartNextRound.
    /// </summary>
    public bool iAmLeading, isMyTurn, isSpectator;

    /// <summary>
    /// Set when a countdown, not the player, ends a choice, so that ExchangeReply sends zero cards
    /// for it.
    /// </summary>
    private bool isAutoExchange = false;
    /// <summary>
    /// Set once the player answers the ask-for-exchange prompt, so the 40-second countdown does not
    /// answer for them.
    /// </summary>
    private bool isExchangeSelected = false;
    /// <summary>
    /// Set once this player exchanges or declines during their exchange turn, so ExchangeCountDown
    /// does not decline for them.
    /// </summary>
    private bool isExchangingCards = false;

    [Space]
    public Text CardMessage;
    public Text message;
    public GameObject PlayButton;
    /// <summary>
    /// Seat order assigned by SetTurn. Exchange turns are matched against it, and it is sent with
    /// each played hand.
    /// </summary>
    public int myTurn;
    private bool canPlay;
    /// <summary>
    /// playerId is the Photon (or LAN) player ID. myIndex is this player's position in
    /// MultiplayerManager.gamePlayers, as numbered by SetIndex.
    /// </summary>
    private int playerId, myIndex;
    /// <summary>
    /// Last turn number received in PlayHand. ResetPlayerIndication redraws the turn marker from
    /// it.
    /// </summary>
    public int currentTurn;

    public Image ExchangeTimerImage;
    public Image ExchangeTurnTimerImage;
    /// <summary>
    /// Handle to the running TimeOut coroutine, so MyTurn can stop an old timer before it starts a
    /// new one.
    /// </summary>
    Coroutine MyTurnCoroutine;

    /// <summary>
    /// Set by HideStatusMessage and by RedealOrNot. While it is true, PlayHand does not offer a
    /// redeal; PlayHand clears it again on this player's turn.
    /// </summary>
    public bool DidRedeal = false;
    /// <summary>
    /// Kept so that a manual Deal can stop the auto-deal timer.
    /// </summary>
    Coroutine AutodealCoroutine;
    public Button DealButton;
    public Image DealTimer;

    /// <summary>
    /// Each flag ends one resend loop: deal, exchange reply and exchange. Each is cleared when its
    /// loop starts and set by the incoming call that confirms the request.
    /// </summary>
    private bool isDealAcknowledged;
    private bool isExchangeReplyAcknowledged;
    private bool isExchangeAcknowledged;

    /// <summary>
    /// Copy of the cards chosen for an exchange. The acknowledgement loop refills its list from it
    /// if that list is found empty.
    /// </summary>
    private List<int> _cardsList;
    /// <summary>
    /// Cards drawn from Dealer in the last exchange. The hand highlights them after each exchange
    /// pass.
    /// </summary>
    private List<int> ExchangedCards;
    /// <summary>
    /// Every hand that reached the table in the current round, in arrival order. The lead checks
    /// compare against it, and ResetSelectedCards clears it.
    /// </summary>
    private List<CardsPlayedSoFar> cardsPlayedSoFar = new List<CardsPlayedSoFar>();
    /// <summary>
    /// The cards this player put down last in the current round. Play replaces them, and they are
    /// cleared between rounds and games.
    /// </summary>
    private List<int> myCard = new List<int>();
    private bool isFirstGame = true, isMyCardsGreaterThanMaster;
    /// <summary>
    /// Latest player list received from the master. It feeds status messages and dealer flags, and
    /// turns a Photon ID into a player index.
    /// </summary>
    public AllPlayersInfo _allPlayerInfo = new AllPlayersInfo();
    /// <summary>
    /// Handle to the end-of-game countdown, so RestartCountDown can replace it.
    /// </summary>
    Coroutine CountDownCoRoutine;
    /// <summary>
    /// JSON of the last hand handled by MakeGameDeckAndCheckForLead. A repeated delivery of the
    /// same message is dropped by comparing against it.
    /// </summary>
    private string previousCardsJson = string.Empty;
    /// <summary>
    /// Cleared when a played hand is sent and set when MakeGameDeckAndCheckForLead or
    /// MakeGameDeckUnet arrives, which ends the resend loop.
    /// </summary>
    private bool isTurnAcknowledged;
    /// <summary>
    /// Lets the first PlayHand of a game turn exchange selection off once. StartNextGame,
    /// RestartingBeforeDeal and SetUpForRedealLAN set it back to true.
    /// </summary>
    private bool doChange = true;

    #region Initialization and player data setup

    /// <summary>
    /// Runs once when the component starts: it resets the per-game data and caches the sibling
    /// components. The play button stays hidden until MyTurn shows it.
    /// </summary>
    void Start()
    {
        InitializePlayerData();
        playerInfo = new PlayerInfo();
        myPhotonView = GetComponent<PhotonView>();
        myNetworkView = GetComponent<NetworkView>();
        highlightCards = GetComponent<HighlightCards>();
        iPlayedHand = false;
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
        isFirstGame = true;
        playerUI = GetComponent<PlayerUI>();
        PlayButton.SetActive(false);
    }
    /// <summary>
    /// Empties the shared highest-card lists and tears down all three decks. Each deck's cards are
    /// deleted before its GameObject is destroyed.
    /// </summary>
    public void LeaveRoom()
    {
        playerInfo = null;
        CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
        CentralVariables.H_CARDS.Clear();
        GameDeck.DeleteCards();
        myDeck.DeleteCards();
        Dealer.DeleteCards();
        Destroy(GameDeck.gameObject);
        Destroy(myDeck.gameObject);
        Destroy(Dealer.gameObject);
    }
    /// <summary>
    /// Resets chips and seat state for a new game. Called from Start and from SetUpForPlayAgain /
    /// SetUpForPlayAgainLAN, which then reset further flags themselves.
    /// </summary>
    public void InitializePlayerData()
    {
        chipsCount = CentralVariables.INITIAL_CHIPS_COUNT;
        iAmLeading = false;
        myTurn = 0;
        isInGame = true;
        PlayerProfilePicURL = CentralVariables.PLAYER_DATA.Player_imageURL;
        isSpectator = false;

    }
    private void InitializePlayerInfo()
    {
        playerName = CentralVariables.PLAYERS_NICK;
        SetPlayerInfo();
    }

    /// <summary>
    /// Copies the local fields into playerInfo before it is serialized. Inside a Photon room the
    /// chat ID is the Facebook ID for Facebook logins and the player name otherwise; outside a
    /// room, as on LAN, it is this machine's IP address.
    /// </summary>
    private void SetPlayerInfo(bool updateChipsOnUI = false)
    {
        playerInfo.playerName = playerName;
        playerInfo.playerTurn = myTurn;
        playerInfo.playerIndex = myIndex;
        playerInfo.playerChipsCount = chipsCount;
        playerInfo.iAmLeading = iAmLeading;
        playerInfo.isInGame = isInGame;
        playerInfo.playerID = playerId;
        playerInfo.isSpectator = isSpectator;
        if (PhotonNetwork.room != null)
        {
            if (CentralVariables.PLAYER_DATA.isFacebookLogin)
            {
                playerInfo.playerChatID = CentralVariables.PLAYER_DATA.FacebookId;
            }
            else
            {
                playerInfo.playerChatID = CentralVariables.PLAYER_DATA.Player_name;
            }
        }
        else
        {
            playerInfo.playerChatID = Network.player.ipAddress;
        }
        playerInfo.isDealer = iAmDealer;
        playerInfo.playerImageURL = PlayerProfilePicURL;
        // With updateChipsOnUI set, writes the chip count into each profile entry whose photonID
        // equals this player's index.
        if (updateChipsOnUI)
        {
            for (int i = 0; i < playerUI.playerPositions_UI_Profiles.Length; i++)
            {
                if (playerUI.playerPositions_UI_Profiles[i].photonID == playerInfo.playerIndex)
                {
                    playerUI.playerPositions_UI_Profiles[i].textChips.text = playerInfo.playerChipsCount.ToString();
                }
            }
        }
    }
    /// <summary>
    /// Replaces the table deck for a new game. The old GameDeck and any object named "PlayerMP" are
    /// destroyed first so only the new copy remains; the new copy is then flagged as the table deck
    /// and placed at the table and highest-card positions.
    /// </summary>
    private void InitializeGameDeck()
    {

        if (GameDeck != null)
        {
            Destroy(GameDeck.gameObject);
        }
        GameObject g = GameObject.Find("PlayerMP");
        if (g != null)
        {
            Destroy(g);
        }

        GameObject DeckObject = Instantiate(playerPrefab);
        DeckObject.name = "PlayerMP";
        GameDeck = DeckObject.GetComponent<DeckViewMP>();
        GameDeck.Initialize();
        GameDeck.isGameDeck = true;
        GameDeck.SetDeckViewPosition(playerUI.gameDeckPosition);
        GameDeck.SetFirstCardPosition(playerUI.highestCardPosition);
    }
    #endregion Initialization and player data setup

    #region Exchange methods
    /// <summary>
    /// Broadcast while a player chooses whether to exchange. Its arrival also sets
    /// isDealAcknowledged, which ends the Deal resend loop on the dealer's client.
    /// </summary>
    [PunRPC]
    public void DisplayMessageAskForExchange(int _index, string _infoJson)
    {
        isDealAcknowledged = true;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        playerUI.StatusMessage(_allPlayerInfo, myIndex, _index, "Choosing");
    }
    [RPC]
    public void DisplayMessageAskForExchangeUnet(int _index, string _infoJson)
    {
        isDealAcknowledged = true;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        playerUI.StatusMessage(_allPlayerInfo, myIndex, _index, "Choosing");
    }
    /// <summary>
    /// Besides hiding the status text, sets DidRedeal, which stops PlayHand from offering a redeal
    /// until PlayHand clears the flag.
    /// </summary>
    [PunRPC]
    public void HideStatusMessage()
    {
        DidRedeal = true;
        playerUI.HideStatusMessage(_allPlayerInfo, myIndex);
    }
    /// <summary>
    /// On LAN the status message is keyed by turn rather than by index, and DidRedeal is left
    /// unchanged.
    /// </summary>
    [RPC]
    public void HideStatusMessageUnet()
    {
        playerUI.HideStatusMessage(_allPlayerInfo, myTurn);
    }
    /// <summary>
    /// Asks this player whether to exchange, and its arrival counts as acknowledgement of the deal.
    /// The allowed count is capped at the number of cards dealt: 5 allowed with 3 dealt is lowered
    /// step by step to 3, while 2 allowed with 3 dealt stays 2.
    /// </summary>
    [PunRPC]
    public void AskForExchange(int _numberOfCardsPlayerCanExchange, int _numberOfCardsToDeal)
    {
        isDealAcknowledged = true;
        if (CentralVariables.isVibrationAllowed)
        {
            Handheld.Vibrate();
        }
        isExchangeSelected = false;
        {
            while (_numberOfCardsPlayerCanExchange > _numberOfCardsToDeal)
            {
                _numberOfCardsPlayerCanExchange -= 1;
            }

            playerUI.SetMaximumCardsToExchange(_numberOfCardsPlayerCanExchange);
            playerUI.ActiveAskForExchangePanel();
        }
        

        // The 40-second countdown answers with zero cards if the player has not chosen by then.
        StartCoroutine (AskForExchangeCountDown());
    }

    /// <summary>
    /// Waits 40 seconds. If isExchangeSelected is still false, it marks the reply as automatic and
    /// calls ExchangeReply, which then sends zero cards.
    /// </summary>
    IEnumerator AskForExchangeCountDown()
    {
        AskForExchangeCountDownAnimation();
        yield return new WaitForSeconds(40f);
        if (!isExchangeSelected)
        {
            isAutoExchange = true;
            ExchangeReply();
        }
    }
    /// <summary>
    /// Tweens the timer fill from 1 to 0 over the same 40 seconds and sets it back to full when
    /// done.
    /// </summary>
    private void AskForExchangeCountDownAnimation()
    {
        LeanTween.value(this.gameObject, (float value) =>
        {
            ExchangeTimerImage.fillAmount = value;
        }, 1, 0, 40f).setOnComplete(() =>
        {
            ExchangeTimerImage.fillAmount = 1;
        });
    }

    /// <summary>
    /// During this player's exchange turn, waits MultiplayerManager.AutoExchangeTimer seconds. If
    /// the player has neither exchanged nor declined by then, it declines for them.
    /// </summary>
    IEnumerator ExchangeCountDown()
    {
        ExchangeCountDownAnimation();
        yield return new WaitForSeconds(MultiplayerManager.AutoExchangeTimer);
        if (!isExchangingCards)
        {
            isAutoExchange = true;
            DonotExchange();
        }
    }
    /// <summary>
    /// The turn timer fill is animated over a fixed 40 seconds, independent of AutoExchangeTimer.
    /// </summary>
    private void ExchangeCountDownAnimation()
    {
        LeanTween.value(this.gameObject, (float value) =>
        {
            ExchangeTurnTimerImage.fillAmount = value;
        }, 1, 0, 40f).setOnComplete(() =>
        {
            ExchangeTurnTimerImage.fillAmount = 1;
        });
    }

    /// <summary>
    /// LAN acknowledgement of the deal; it ends the GetAcknowledgementOfDealFromMaster loop.
    /// </summary>
    [RPC]
    void DealDone()
    {
        isDealAcknowledged = true;
    }
    /// <summary>
    /// LAN form of AskForExchange with the same cap. It neither vibrates nor sets the deal
    /// acknowledgement.
    /// </summary>
    [RPC]
    public void AskForExchangeUnet(int _numberOfCardsPlayerCanExchange, int _numberOfCardsToDeal)
    {
        isExchangeSelected = false;
        {
            while (_numberOfCardsPlayerCanExchange > _numberOfCardsToDeal)
            {
                _numberOfCardsPlayerCanExchange -= 1;
            }

            playerUI.SetMaximumCardsToExchange(_numberOfCardsPlayerCanExchange);
            playerUI.ActiveAskForExchangePanel();
        }
        StartCoroutine (AskForExchangeCountDown());
    }

    /// <summary>
    /// Starts an exchange of the given cards. The list is copied first, so later changes to the
    /// caller's list do not alter the cards the acknowledgement loop works on.
    /// </summary>
    public void DoExchange(List<int> _cards)
    {
        isExchangingCards = true;
        _cardsList = new List<int>(_cards);
        StartCoroutine(GetExchangeAcknowledge(true, _cardsList));
    }

    /// <summary>
    /// Sent back by the master once it has the exchange callback; it ends the
    /// GetExchangeAcknowledge loop.
    /// </summary>
    [PunRPC]
    void AcknowledgExchange()
    {
        isExchangeAcknowledged = true;
    }
    [RPC]
    void AcknowledgExchangeUnet()
    {
        isExchangeAcknowledged = true;
    }

    /// <summary>
    /// Repeats the callback until the master acknowledges it. The cards are exchanged on the first
    /// pass only, so a slow acknowledgement draws no further cards.
    /// </summary>
    IEnumerator GetExchangeAcknowledge(bool DidExchange, List<int> _cards)
    {
        // The loop begins one frame after it is started. Clearing the flag keeps an
        // acknowledgement from an earlier exchange from ending it at once.
        yield return null;
        isExchangeAcknowledged = false;
        bool exchanged = false;
        while (!isExchangeAcknowledged)
        {
            // With DidExchange, the hand is changed and the exchanged cards are highlighted.
            // Without it (a decline), only the panel and status are cleared. Both branches then
            // report to the master.
            if (DidExchange)
            {
                if(_cards.Count <= 0)
                {
                    _cards = new List<int>(_cardsList);
                }
                // Photon path: the callback goes to the master client.
                if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                {
                    playerUI.DeactiveExchangePanel();
                    if (!exchanged) Exchange(_cards);
                    myPhotonView.RPC("RPC_ExchangeCallBack", PhotonTargets.MasterClient);
                    isMyTurn = false;
                    CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
                    playerUI.ResetExchangeSlider();
                    myDeck.MakeDeck();
                    myDeck.ShowCard();
                    myDeck.highlightExchangedCards(ExchangedCards);
                    GetComponent<InputManagerMP>().selectedCard.Clear();
                }
                else
                {
                    playerUI.DeactiveExchangePanel();
                    if (!exchanged) Exchange(_cards);
                    // LAN path: a host calls its own MultiplayerManager directly, while a client
                    // sends the call to the server.
                    if (Network.isServer)
                    {
                        GetComponent<MultiplayerManager>().RPC_ExchangeCallBackUnet();
                    }
                    else
                    {
                        myNetworkView.RPC("RPC_ExchangeCallBackUnet", RPCMode.Server);
                    }
                    isMyTurn = false;
                    CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
                    playerUI.ResetExchangeSlider();
                    myDeck.MakeDeck();
                    myDeck.ShowCard();
                    myDeck.highlightExchangedCards(ExchangedCards);
                    GetComponent<InputManagerMP>().selectedCard.Clear();
                }
                // Marks the exchange as done, so later passes only repeat the callback and the UI
                // reset.
                exchanged = true;
            }
            else
            {
                if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                {
                    playerUI.ResetExchangeSlider();
                    playerUI.DeactiveExchangePanel();
                    myPhotonView.RPC("RPC_ExchangeCallBack", PhotonTargets.MasterClient);
                    isMyTurn = false;
                    playerUI.HideStatusMessage(_allPlayerInfo, myIndex);
                    CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
                    myDeck.MakeDeck();
                    myDeck.ShowCard();
                    GetComponent<InputManagerMP>().selectedCard.Clear();
                }
                else
                {
                    playerUI.ResetExchangeSlider();
                    playerUI.DeactiveExchangePanel();
                    if (Network.isServer)
                    {
                        GetComponent<MultiplayerManager>().RPC_ExchangeCallBackUnet();
                    }
                    else
                    {
                        myNetworkView.RPC("RPC_ExchangeCallBackUnet", RPCMode.Server);
                    }
                    isMyTurn = false;
                    playerUI.HideStatusMessage(_allPlayerInfo, myTurn);
                    CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
                    myDeck.MakeDeck();
                    myDeck.ShowCard();
                    GetComponent<InputManagerMP>().selectedCard.Clear();
                }
            }

            // Waits 1 second, checks, then waits 2 more, so the callback is resent about every 3
            // seconds until acknowledged.
            if (!isExchangeAcknowledged)
            {
                yield return new WaitForSeconds(1);
            }
            else
            {
                break;
            }
            if (!isExchangeAcknowledged)
            {
                yield return new WaitForSeconds(2);
            }
            else
            {
                break;
            }
        }
    }
    /// <summary>
    /// Declines the exchange turn: clears the label and the input manager's card counter, then runs
    /// the acknowledgement loop with no cards. The decline branch of that loop never reads the
    /// list.
    /// </summary>
    public void DonotExchange()
    {
        isExchangingCards = true;
        CardsToExchange.text = string.Empty;
        GetComponent<InputManagerMP>().cardCounter = 0;
        StartCoroutine(GetExchangeAcknowledge(false, null));
    }
    /// <summary>
    /// Removes the given cards from the hand, shuffles this client's Dealer and draws one card from
    /// it for each card given, so giving away 2 cards draws 2. The new hand is saved to
    /// CARDS_TRACK. The drawn cards go to the other clients, who remove them from their own Dealer
    /// copies.
    /// </summary>
    public void Exchange(List<int> _cards)
    {
        myDeck.PopOutCardsFromDeck(_cards);
        myDeck.MakeDeck();
        Dealer.ShuffleDeck();
        ExchangedCards = new List<int>();
        for (int i = 0; i < _cards.Count; i++)
        {
            ExchangedCards.Add(Dealer.PopoutCardFromDeck());
            myDeck.PushInCardToDeck(ExchangedCards[i]);
        }
        SaveCards(myDeck.GetAllCards());
        CardsJson cardsJson = new CardsJson { cards = ExchangedCards };
        string selectedCards = UtilsScript.GetJSONFromObject(cardsJson);
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            myPhotonView.RPC("SyncDealerDeckAfterExchange", PhotonTargets.Others, selectedCards);
        }
        else
        {
            myNetworkView.RPC("SyncDealerDeckAfterExchangeUnet", RPCMode.Others, selectedCards);
        }
        myDeck.MakeDeck();
        myDeck.ShowCard();
        // On Photon the status message is also hidden by index; the turn-keyed hide after it runs
        // on both networks.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            playerUI.HideStatusMessage(_allPlayerInfo, myIndex);
        }
        playerUI.HideStatusMessage(_allPlayerInfo, myTurn);
    }
    /// <summary>
    /// Broadcast for each exchange turn, and every client shows whose turn it is. Only the client
    /// whose myTurn equals _turn opens the exchange panel, reopens isExchangingCards and starts the
    /// exchange countdown. IS_EXCHANGING_FINISHED stays false until PlayHand sets it.
    /// </summary>
    [PunRPC]
    void ActiveExchangePanel(int _turn, string _infoJson, int _numberOfCardsToExchange)
    {
        CentralVariables.IS_EXCHANGING_FINISHED = false;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        Debug.Log("ActiveExchangePanel _allPlayerInfo.AllPlayersList.Count: " + _allPlayerInfo.AllPlayersList.Count);
        Debug.Log("ActiveExchangePanel turn: ." + _turn + " , myTurn: " + myTurn);
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = _numberOfCardsToExchange;
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.PlayIndicationOn_Exchange(_allPlayerInfo, myTurn, _turn);
        playerUI.StatusMessage(_allPlayerInfo, myTurn, _turn, "Exchanging");
        if (_turn == myTurn)
        {
            if (CentralVariables.isVibrationAllowed)
            {
                Handheld.Vibrate();
            }
            CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
            playerUI.DeactiveExchangeButton();
            playerUI.ActiveExchangePanel(_numberOfCardsToExchange);
            isMyTurn = true;

            isExchangingCards = false;

            StartCoroutine(ExchangeCountDown());
        }
    }
    /// <summary>
    /// Turns exchange card selection off on this client.
    /// </summary>
    [PunRPC]
    void SetExchangeVariable()
    {
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
    }
    /// <summary>
    /// LAN form of ActiveExchangePanel. The turn marker is drawn from currentTurn with the older
    /// indication method, and there is no vibration.
    /// </summary>
    [RPC]
    public void ActiveExchangePanelUnet(int _turn, string _infoJson, int _numberOfCardsToExchange)
    {
        CentralVariables.IS_EXCHANGING_FINISHED = false;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = _numberOfCardsToExchange;
        playerUI.PlayIndicationOnOLD(currentTurn, _allPlayerInfo, myTurn);
        playerUI.StatusMessage(_allPlayerInfo, myTurn, _turn, "Exchanging");
        if (_turn == myTurn)
        {
            CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
            playerUI.DeactiveExchangeButton();
            playerUI.ActiveExchangePanel(_numberOfCardsToExchange);
            isMyTurn = true;

            isExchangingCards = false;

            StartCoroutine(ExchangeCountDown());
        }
    }

    /// <summary>
    /// Sends the answer to the ask-for-exchange prompt, from the button or from the countdown, and
    /// turns ALLOW_REDEAL off. An automatic answer forces the count to zero. The count is stored in
    /// NUMBER_OF_CARDS_TO_EXCHANGE before the resend loop starts.
    /// </summary>
    public void ExchangeReply()
    {
        CentralVariables.ALLOW_REDEAL = false;
        isExchangeSelected = true;
        playerUI.DeactiveAskForExchangePanel();
        if (isAutoExchange)
        {
            isAutoExchange = false;
            playerUI.numberOfCardsToExchange = 0;
        }
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = playerUI.numberOfCardsToExchange;
        StartCoroutine(GetExchangeReplyAcknowledge());
    }
    /// <summary>
    /// Resends the reply about every 3 seconds until isExchangeReplyAcknowledged is set.
    /// </summary>
    IEnumerator GetExchangeReplyAcknowledge()
    {
        yield return null;
        isExchangeReplyAcknowledged = false;
        while (!isExchangeReplyAcknowledged)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                // A count above zero is also broadcast to every client, this one included, and the
                // ShowNumberOfCardsToExchange handler then sets the flag. A zero count sends only
                // the callback, so the loop runs until an incoming ShowNumberOfCardsToExchange or
                // GameStarted sets the flag.
                if (playerUI.numberOfCardsToExchange > 0)
                {
                    myPhotonView.RPC("RPC_AskForExchangeCallBack", PhotonTargets.MasterClient, true, playerUI.numberOfCardsToExchange);
                    myPhotonView.RPC("ShowNumberOfCardsToExchange", PhotonTargets.All, playerUI.numberOfCardsToExchange);
                }
                else
                {
                    myPhotonView.RPC("RPC_AskForExchangeCallBack", PhotonTargets.MasterClient, false, playerUI.numberOfCardsToExchange);
                }
            }
            else
            {
                // On a LAN host the master methods are called directly; a LAN client sends both
                // calls over the network.
                if (Network.isServer)
                {
                    GetComponent<MultiplayerManager>().RPC_AskForExchangeCallBackUnet(playerUI.numberOfCardsToExchange);
                    ShowNumberOfCardsToExchangeUnet(playerUI.numberOfCardsToExchange);
                }
                else
                {
                    myNetworkView.RPC("RPC_AskForExchangeCallBackUnet", RPCMode.Server, playerUI.numberOfCardsToExchange);
                    myNetworkView.RPC("ShowNumberOfCardsToExchangeUnet", RPCMode.All, playerUI.numberOfCardsToExchange);
                }
            }
            if (!isExchangeReplyAcknowledged)
            {
                yield return new WaitForSeconds(1);
            }
            else
            {
                break;
            }
            if (!isExchangeReplyAcknowledged)
            {
                yield return new WaitForSeconds(2);
            }
            else
            {
                break;
            }
        }

    }
    /// <summary>
    /// Besides setting the label (blank for zero), its arrival ends the exchange-reply resend loop.
    /// </summary>
    [PunRPC]
    public void ShowNumberOfCardsToExchange(int number)
    {
        isExchangeReplyAcknowledged = true;
        if (number == 0)
        {
            CardsToExchange.text = string.Empty;
        }
        else
        {
            CardsToExchange.text = "Cards to Exchange: " + number;
        }
    }
    [RPC]
    public void ShowNumberOfCardsToExchangeUnet(int number)
    {
        isExchangeReplyAcknowledged = true;
        if (number == 0)
        {
            CardsToExchange.text = string.Empty;
        }
        else
        {
            CardsToExchange.text = "Cards to Exchange: " + number;
        }
    }

    /// <summary>
    /// Declines the exchange prompt with one callback carrying zero. Unlike ExchangeReply, it has
    /// no resend loop.
    /// </summary>
    public void DontExchangeReply()
    {
        isExchangeSelected = true;
        playerUI.DeactiveAskForExchangePanel();
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = 0;
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            myPhotonView.RPC("RPC_AskForExchangeCallBack", PhotonTargets.MasterClient, false, 0);
        }
        else
        {
            if (!Network.isServer)
            {
                myNetworkView.RPC("RPC_AskForExchangeCallBackUnet", RPCMode.Server, 0);
            }
            else
            {
                GetComponent<MultiplayerManager>().RPC_AskForExchangeCallBackUnet(0);
            }
        }
    }

    /// <summary>
    /// Removes from this client's Dealer the cards another player drew in an exchange, so each
    /// client's dealer copy holds the same undealt cards.
    /// </summary>
    [PunRPC]
    public void SyncDealerDeckAfterExchange(string cardsJson)
    {
        CardsJson dealCards = UtilsScript.GetValueFromJSON<CardsJson>(cardsJson);
        Dealer.PopOutCardsFromDeck(dealCards.cards);
        Dealer.MakeDeck();
    }
    [RPC]
    public void SyncDealerDeckAfterExchangeUnet(string cardsJson)
    {
        CardsJson dealCards = UtilsScript.GetValueFromJSON<CardsJson>(cardsJson);
        Dealer.PopOutCardsFromDeck(dealCards.cards);
        Dealer.MakeDeck();
    }
    #endregion
    public DeckViewMP GetDeck()
    {
        return myDeck;
    }
    /// <summary>
    /// Fills the hand from a card list, records the list in CARDS_TRACK so the hand can be rebuilt
    /// after a restart, and lays the hand out face up.
    /// </summary>
    private void MakeDeck(List<int> _cards)
    {
        for (int i = 0; i < _cards.Count; i++)
        {
            myDeck.PushInCardToDeck(_cards[i]);
        }
        SaveCards(_cards);
        myDeck.isPlayer = true;
        myDeck.MakeDeck();
        myDeck.ShowCard();
    }
    /// <summary>
    /// Appends a leader to the leader history in the room properties, using LeaderCount as the next
    /// slot. With LeaderCount 2, the index is written under "LPI2" and LeaderCount becomes 3. The
    /// count and the slot are sent in two separate property updates.
    /// </summary>
    public void SetLastLeaderPlayerIndexInRoom(int _playerIndex)
    {
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        int count = GetCountForLeadersIndexes();
        IncreamentLeadersIndexes();
        ht.Add("LPI" + count, _playerIndex);
        GetComponent<MultiplayerManager>().CurrentDealerTextInRoom.text = "Current Dealer In Room : " + _playerIndex;
        PhotonNetwork.room.SetCustomProperties(ht);
    }
    /// <summary>
    /// Reads the newest leader entry ("LPI" plus LeaderCount minus one) and removes it from the
    /// history. It returns -1 when that entry is missing, and a stored value that does not parse
    /// yields 0, as int.TryParse does.
    /// </summary>
    public static int GetLastLeaderPlayerIndexFromRoom()
    {
        int playerIndex = -1;
        int count = GetCountForLeadersIndexes();
        if (PhotonNetwork.room.CustomProperties.ContainsKey("LPI" + (count - 1).ToString()))
        {
            int.TryParse(PhotonNetwork.room.CustomProperties["LPI" + (count - 1).ToString()].ToString(), out playerIndex);
            DecreamentLeadersIndexes();
        }
        return playerIndex;
    }


    /// <summary>
    /// Reads the entry "LPI" plus (_count - 1) without removing it. A _count of 0 looks up "LPI-1",
    /// which SetLastLeaderPlayerIndexInRoom never writes, so the result is -1.
    /// </summary>
    public static int GetLastLeaderPlayerIndex(int _count)
    {
        int playerIndex = -1;
        if (PhotonNetwork.room.CustomProperties.ContainsKey("LPI" + (_count - 1).ToString()))
        {
            int.TryParse(PhotonNetwork.room.CustomProperties["LPI" + (_count - 1).ToString()].ToString(), out playerIndex);
        }
        return playerIndex;
    }
    /// <summary>
    /// Returns 0 when the room has no LeaderCount yet.
    /// </summary>
    public static int GetCountForLeadersIndexes()
    {
        int count = 0;
        if (PhotonNetwork.room.CustomProperties.ContainsKey("LeaderCount"))
        {
            int.TryParse(PhotonNetwork.room.CustomProperties["LeaderCount"].ToString(), out count);
        }
        return count;
    }
    /// <summary>
    /// Reads LeaderCount, adds one and writes it back.
    /// </summary>
    public static void IncreamentLeadersIndexes()
    {
        int count = 0;
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        count = GetCountForLeadersIndexes();
        count++;
        ht.Add("LeaderCount", count);
        PhotonNetwork.room.SetCustomProperties(ht);
    }
    /// <summary>
    /// Drops the newest entry and lowers LeaderCount by one, without going below zero.
    /// </summary>
    public static void DecreamentLeadersIndexes()
    {
        int count = 0;
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        count = GetCountForLeadersIndexes();
        DeleteLeaderPlayerKeyAtIndex(count - 1);
        if (count > 0)
            count--;
        ht.Add("LeaderCount", count);
        PhotonNetwork.room.SetCustomProperties(ht);
    }
    /// <summary>
    /// Removes the key from this client's copy of the room's custom properties.
    /// </summary>
    private static void DeleteLeaderPlayerKeyAtIndex(int _indexCount)
    {
        if (PhotonNetwork.room.CustomProperties.ContainsKey("LPI" + _indexCount))
        {
            PhotonNetwork.room.CustomProperties.Remove("LPI" + _indexCount);
        }
    }

    /// <summary>
    /// Clears the leader history: each LPI slot below LeaderCount is removed, then LeaderCount is
    /// set to 0.
    /// </summary>
    public static void ReIntializeLeaderIndexesInRoom()
    {
        int count = GetCountForLeadersIndexes();
        for (int i = 0; i < count; i++)
        {
            DeleteLeaderPlayerKeyAtIndex(i);
        }
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        ht.Add("LeaderCount", 0);
        PhotonNetwork.room.SetCustomProperties(ht);
    }

    /// <summary>
    /// Handles each hand the master puts on the table, on every client. It ends this client's play
    /// resend loop and decides whether this client now leads. It then updates the shared
    /// highest-card lists used for the glow, records the hand in cardsPlayedSoFar and adds its
    /// cards to the table deck.
    /// </summary>
    [PunRPC]
    public void MakeGameDeckAndCheckForLead(string _cardJson)
    {
        // A call with the same cards as the previous one is a duplicate and is ignored.
        if (previousCardsJson.Equals(_cardJson))
        {
            Debug.Log("Duplicate Call identified at MakeGameDeckAndCheckForLead, ignoring");
            return;
        }
        previousCardsJson = _cardJson;

        isTurnAcknowledged = true;
        SelectedCardJson selectedCardsJson = UtilsScript.GetValueFromJSON<SelectedCardJson>(_cardJson);
        // A non-empty cardsPlayedSoFar means someone has already played this round, so the new
        // hand is judged against the earlier ones.
        if (cardsPlayedSoFar.Count > 0)
        {
            Debug.Log("----->  1");
            if (iPlayedHand)
            {
                Debug.Log("-----> I played");

                // This player's hand leads if, position by position, it is not below any earlier
                // hand of the round, or if it is one of the two special combinations. The leader
                // is then added to the room's leader history.
                if (MyCardsAreGreater() || IsAllFiveOfSpades(myCard) || IsAllThreeOfClubs(myCard))
                {
                    Debug.Log("-----> I am leading");

                    iAmLeading = true;
                    SetLastLeaderPlayerIndexInRoom(myIndex);
                    CentralVariables.H_CARDS.Clear();
                    CentralVariables.H_CARDS.AddRange(selectedCardsJson.cards);
                    CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
                    CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
                    CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
                    CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(selectedCardsJson.cards);
                    CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);
                }
                else
                {
                    Debug.Log("-----> VISUAL BUG >>> i am not leading");
                    // Not leading: the glow still moves to these cards if they are at least the
                    // current highest cards at every position.
                    CheckForHighestCardVisual(selectedCardsJson.cards);
                    iAmLeading = false;
                }

                CardsPlayedSoFar obj = new CardsPlayedSoFar();
                obj.cardsPlayed = selectedCardsJson.cards;
                cardsPlayedSoFar.Add(obj);
            }
            else
            {
                Debug.Log("----->  other player played");

                // Another player's hand can only take the lead away from this client; a client
                // that is not leading keeps iAmLeading false here.
                if (iAmLeading)
                {
                    Debug.Log("-----> I am leading");

                    // On the last hand, a hand equal in value to this player's leaves the lead
                    // unchanged. Any other hand keeps this player leading when it is not above
                    // theirs at any position. On other hands, this player stays leading when one
                    // of their positions is strictly above the played hand, or when their hand is
                    // a special combination.
                    if (CentralVariables.IS_LAST_HAND)
                    {
                        if (!CardsAreEqual(selectedCardsJson.cards))
                        {
                            if (MyCardsAreGreaterOrEqualThanCardsPlayed(selectedCardsJson.cards) || IsAllFiveOfSpades(myCard) || IsAllThreeOfClubs(myCard))
                            {
                                iAmLeading = true;
                            }
                            else
                            {
                                iAmLeading = false;
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("-----> cards are EQUAL");
                        if (MyCardsAreGreaterThanCardsPlayed(selectedCardsJson.cards) || IsAllFiveOfSpades(myCard) || IsAllThreeOfClubs(myCard))
                        {
                            iAmLeading = true;
                        }
                        else
                        {
                            iAmLeading = false;
                        }
                    }
                }
                else
                {

                }
                //setting the highest cards list for visual glow
                if (CardsPlayedAreGreater(selectedCardsJson.cards) || IsAllFiveOfSpades(selectedCardsJson.cards) || IsAllThreeOfClubs(selectedCardsJson.cards))
                {
                    // Reached when the new hand is strictly above every earlier hand at every
                    // position, or is a special combination; it then becomes the highest cards.
                    Debug.Log("-----> Cards are greater");

                    CentralVariables.H_CARDS.Clear();
                    CentralVariables.H_CARDS.AddRange(selectedCardsJson.cards);
                    CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
                    CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
                    CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
                    CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(selectedCardsJson.cards);
                    CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);
                }
                else
                {
                    Debug.Log("-----> VISUAL BUG >>> Cards are not greater");

                    CheckForHighestCardVisual(selectedCardsJson.cards);
                }
                //saving the cards played
                CardsPlayedSoFar obj = new CardsPlayedSoFar();
                obj.cardsPlayed = selectedCardsJson.cards;
                cardsPlayedSoFar.Add(obj);
            }
        }
        else
        {
            // First hand of the round: whoever played it leads, and its cards become the highest
            // cards without any comparison.
            Debug.Log("----->  2");
            if (iPlayedHand)
            {
                // Only the first leader of this round clears the LPI history of the previous
                // round, before it records itself, so no other client's reset can undo the record.
                ReIntializeLeaderIndexesInRoom();
                iAmLeading = true;
                SetLastLeaderPlayerIndexInRoom(myIndex);
            }
            else
            {
                // other players play in the game
                iAmLeading = false;
            }
            CentralVariables.H_CARDS.Clear();
            CentralVariables.H_CARDS.AddRange(selectedCardsJson.cards);
            CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
            CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
            CardsPlayedSoFar obj = new CardsPlayedSoFar();
            // The first hand is sorted before it is stored, so later position-by-position
            // comparisons line up with it.
            selectedCardsJson.cards = CentralVariables.BubbleSort(selectedCardsJson.cards);
            obj.cardsPlayed = selectedCardsJson.cards;
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(selectedCardsJson.cards);
            CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);

            cardsPlayedSoFar.Add(obj);
        }
        // Every hand, whatever the lead outcome, is sorted and added to the table deck. The
        // one-shot flags are then cleared so the next hand starts clean.
        selectedCardsJson.cards = CentralVariables.BubbleSort(selectedCardsJson.cards);
        for (int i = 0; i < selectedCardsJson.cards.Count; i++)
        {
            GameDeck.PushInCardToDeck(selectedCardsJson.cards[i]);
        }
        GameDeck.MakeDeck();
        GameDeck.ShowCard();
        myDeck.MakeDeck();
        myDeck.ShowCard();
        CentralVariables.SWAP_HIGHEST_CARD_POSITION = false;
        CentralVariables.IS_SMALLESTCARDS_PLAYED = false;
        iPlayedHand = false;
    }

    /// <summary>
    /// Moves the glow to the played cards when, after both lists are sorted, each position is at
    /// least the current highest card at that position. For example, sorted values [8,6] against
    /// [7,6] pass at both positions and replace them, while [8,5] fails at the second. With no
    /// highest cards recorded, nothing changes.
    /// </summary>
    private void CheckForHighestCardVisual(List<int> _selectedCards)
    {
        _selectedCards = CentralVariables.BubbleSort(_selectedCards);
        CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);


        bool isgreat = false;

        if (CentralVariables.H_CARDS.Count > 0)
        {
            for (int i = 0; i < _selectedCards.Count; i++)
            {
                if (CardsValue.GetValueOfCard(_selectedCards[i]) >= CardsValue.GetValueOfCard(CentralVariables.H_CARDS[i]))
                {
                    isgreat = true;
                }
                else
                {
                    isgreat = false;
                    break;
                }
            }
        }

        if (isgreat)
        {
            CentralVariables.H_CARDS.Clear();
            CentralVariables.H_CARDS.AddRange(_selectedCards);
            CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
            CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(_selectedCards);
            CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);
        }
    }
    /// <summary>
    /// Keeps whichever list has the higher first card after sorting; a tie returns the selected
    /// cards.
    /// </summary>
    private List<int> GetTheHighestCards(List<int> _selectedCards, List<CardsPlayedSoFar> _cardsPlayedSoFar)
    {
        _selectedCards = CentralVariables.BubbleSort(_selectedCards);
        List<int> tempCards = new List<int>();
        tempCards.AddRange(CentralVariables.H_CARDS);
        tempCards = CentralVariables.BubbleSort(tempCards);
        if (CardsValue.GetValueOfCard(_selectedCards[0]) >= CardsValue.GetValueOfCard(tempCards[0]))
        {
            return _selectedCards;
        }
        return tempCards;
    }
    /// <summary>
    /// Replaces both shared highest-card lists with the given cards, sorted, and marks the
    /// highest-card position for swapping.
    /// </summary>
    private void SetHighCardsForGameDeck(List<int> _cardsPlayed)
    {
        CentralVariables.H_CARDS.Clear();
        CentralVariables.H_CARDS.AddRange(_cardsPlayed);
        CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
        CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;

        CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
        CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(_cardsPlayed);
        CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);
    }

    /// <summary>
    /// Removes dealt cards from this client's Dealer copy without redrawing it.
    /// </summary>
    [PunRPC]
    public void RemoveDealtCardsFromDealer(string cardsJson)
    {
        CardsJson dealCards = UtilsScript.GetValueFromJSON<CardsJson>(cardsJson);
        Dealer.PopOutCardsFromDeck(dealCards.cards);
    }
    [RPC]
    public void RemoveDealtCardsFromDealerUnet(string cardsJson)
    {
        CardsJson dealCards = UtilsScript.GetValueFromJSON<CardsJson>(cardsJson);
        Dealer.PopOutCardsFromDeck(dealCards.cards);
    }
    /// <summary>
    /// Stores the tracked card count that a client reports during RestartingGame.
    /// </summary>
    [PunRPC]
    public void GetTrackedCardsCountForMaster(int _count)
    {
        CentralVariables.CARDS_COUNT_FOR_MASTER = _count;
        Debug.Log("Cards Track Count ---> " + CentralVariables.CARDS_COUNT_FOR_MASTER);
    }
    /// <summary>
    /// After a round restart, rebuilds this player's hand from CARDS_TRACK, the last saved hand. It
    /// removes those cards from this client's Dealer and tells the other clients to remove them
    /// too. Players who are out of the game do nothing.
    /// </summary>
    [PunRPC]
    public void RemakeDeckAfterRestartingRound()
    {
        Debug.Log("DEAL CARDS AFTER RESTARTING...");
        if (isInGame)
        {
            Debug.Log("IS IN GAME");

            if (myDeck != null)
            {
                Destroy(myDeck.gameObject);
            }

            myDeck = null;

            GameObject g = GameObject.Find("PlayerMP");
            if (g != null)
            {
                Destroy(g);
            }

            GameObject DeckObject = Instantiate(playerPrefab);
            DeckObject.name = "PlayerMP";
            myDeck = DeckObject.GetComponent<DeckViewMP>();

            myDeck.Initialize();
            myDeck.SetDeckViewPosition(GameObject.FindGameObjectWithTag("PlayerDeckPos0").transform);

            MakeDeck(CentralVariables.CARDS_TRACK);

            // MakeDeck has already saved the list; saving what the deck now holds keeps
            // CARDS_TRACK equal to the rebuilt hand.
            SaveCards(myDeck.GetAllCards());
            Dealer.PopOutCardsFromDeck(CentralVariables.CARDS_TRACK);

            playerUI.HideDealer();
            CardsJson dealCards = new CardsJson { cards = CentralVariables.CARDS_TRACK };
            string selectedCards = UtilsScript.GetJSONFromObject(dealCards);
            myPhotonView.RPC("SyncDealerDeckAfterRestartingRound", PhotonTargets.Others, selectedCards);
        }
        else
        {
            Debug.Log("IS NOT IN GAME");
        }
    }
    [PunRPC]
    public void SyncDealerDeckAfterRestartingRound(string _cardsJson)
    {
        CardsJson dealCards = UtilsScript.GetValueFromJSON<CardsJson>(_cardsJson);
        Dealer.PopOutCardsFromDeck(dealCards.cards);
    }
    /// <summary>
    /// Hides the restart panel after 1.5 seconds.
    /// </summary>
    [PunRPC]
    public void HideRestartingPopup()
    {
        StartCoroutine(delayForRestartPopup());
    }

    IEnumerator delayForRestartPopup()
    {
        yield return new WaitForSeconds(1.5f);
        playerUI.HideRestartPanel();
    }

    #region Deal methods
    /// <summary>
    /// Stops the auto-deal timer if one has been started.
    /// </summary>
    public void StopAutoDeal()
    {
        if (AutodealCoroutine != null)
        {
            StopCoroutine(AutodealCoroutine);
        }
    }
    /// <summary>
    /// Deals, either by hand or from AutoDeal. The auto timer is stopped so it cannot deal a second
    /// time, then the deal request is resent until acknowledged.
    /// </summary>
    public void Deal()
    {
        Debug.Log("Now Deal");
        StopAutoDeal();
        playerUI.DeactiveDealPanel();
        StartCoroutine(GetAcknowledgementOfDealFromMaster());
    }
    /// <summary>
    /// Resends the deal request about every 3 seconds (1 plus 2). The loop ends when
    /// isDealAcknowledged is set by DisplayMessageAskForExchange, AskForExchange or GameStarted, or
    /// on LAN by DealDone, DisplayMessageAskForExchangeUnet or GameStartedUnet.
    /// </summary>
    IEnumerator GetAcknowledgementOfDealFromMaster()
    {
        yield return null;
        isDealAcknowledged = false;
        while (!isDealAcknowledged)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                PhotonView.Get(this).RPC("RPC_DealCallBack", PhotonTargets.MasterClient);
            }
            else
            {
                if (!Network.isServer)
                {
                    GetComponent<NetworkView>().RPC("RPC_DealCallBackUnet", RPCMode.Server);
                }
                else
                {
                    GetComponent<MultiplayerManager>().RPC_DealCallBackUnet();
                }
            }
            if (!isDealAcknowledged)
            {
                yield return new WaitForSeconds(1);
            }
            else
            {
                break;
            }
            if (!isDealAcknowledged)
            {
                yield return new WaitForSeconds(2);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Re-enables the deal button and starts the auto-deal timer.
    /// </summary>
    public void StartAutoDealTimer()
    {
        DealButton.interactable = true;
        AutodealCoroutine = StartCoroutine(AutoDeal());
    }

    /// <summary>
    /// Waits a second and then until both waiting panels are closed. It then runs the deal timer
    /// bar for AutoDealTimer seconds, disables the button and deals one second later. With
    /// AutoDealTimer at 10 and the panels already closed, the deal happens about 12 seconds after
    /// the start.
    /// </summary>
    public IEnumerator AutoDeal()
    {

        yield return new WaitForSeconds(1);
        yield return new WaitUntil(()=> !GetComponent<MenuMultiplayer>().PanelWaitForDeal.activeSelf);
        yield return new WaitUntil(()=> !GetComponent<MenuMultiplayer>().PanelWaitingForPlayers.activeSelf);
        LeanTween.value(DealTimer.gameObject, (float obj) => DealTimer.fillAmount = obj, 1, 0, MultiplayerManager.AutoDealTimer);
        yield return new WaitForSeconds(MultiplayerManager.AutoDealTimer);
        DealButton.interactable = false;
        yield return new WaitForSeconds(1);
        Deal();
    }


    /// <summary>
    /// Builds a fresh full dealer deck at the dealer position for a new deal, removing any old one
    /// and any leftover object named "DealerMP", and restarts the background music.
    /// </summary>
    [PunRPC]
    public void MakeDealerDeck()
    {
        SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        CentralVariables.IS_GAME_END = false;
        if (Dealer != null)
        {
            Destroy(Dealer.gameObject);
        }
        GameObject g = GameObject.Find("DealerMP");
        if (g != null)
        {
            Destroy(g);
        }

        GameObject DealerObject = Instantiate(dealerPrefab);
        DealerObject.name = "DealerMP";

        Dealer = DealerObject.GetComponent<DeckViewMP>();

        Dealer.Initialize();
        Dealer.SetDeckViewPosition(playerUI.dealerPosition);
        Dealer.MakeDeck();
    }
    public void SetAllPlayersInfo(AllPlayersInfo info)
    {
        _allPlayerInfo = info;
    }
    /// <summary>
    /// An index of -1 makes this client the dealer without any lookup. Otherwise every entry's
    /// isDealer flag is cleared and set on the entry with that index, and finding the index also
    /// opens the deal panel here.
    /// </summary>
    [PunRPC]
    //Receive trigger from the master to display those players the dealer dialog popup
    public void SetDealer(int playerIndex)
    {
        Debug.Log("SetDealer: playerIndex: " + playerIndex);
        if (playerIndex == -1)
        {
            playerUI.ActiveDealPanel();
            iAmDealer = true;
        }
        else
        {
            Debug.Log("Playerindex: " + playerIndex);
            Debug.Log("_allPlayerInfo.AllPlayersList.Count: " + _allPlayerInfo.AllPlayersList.Count);
            for (int i = 0; i < _allPlayerInfo.AllPlayersList.Count; i++)
            {
                _allPlayerInfo.AllPlayersList[i].isDealer = false;
            }

            for (int i = 0; i < _allPlayerInfo.AllPlayersList.Count; i++)
            {
                Debug.Log("player" + i + " : " + _allPlayerInfo.AllPlayersList[i].playerIndex);
                if (playerIndex == _allPlayerInfo.AllPlayersList[i].playerIndex)
                {
                    _allPlayerInfo.AllPlayersList[i].isDealer = true;
                    playerUI.ActiveDealPanel();
                    iAmDealer = true;
                }
            }
        }

    }
    [PunRPC]
    //Reset our dealer flags from Master trigger 
    public void SetNewDealer(int playerIndex)
    {
        // Every entry's isDealer flag is cleared, then set on the entry whose playerIndex matches.
        // No panel opens here.
        Debug.Log("Playerindex: " + playerIndex);
        Debug.Log("_allPlayerInfo.AllPlayersList.Count: " + _allPlayerInfo.AllPlayersList.Count);
        for (int i = 0; i < _allPlayerInfo.AllPlayersList.Count; i++)
        {
            _allPlayerInfo.AllPlayersList[i].isDealer = false;
        }
        // Mark this way the actual dealer for the round
        for (int i = 0; i < _allPlayerInfo.AllPlayersList.Count; i++)
        {
            Debug.Log("player" + i + " : " + _allPlayerInfo.AllPlayersList[i].playerIndex);
            if (playerIndex == _allPlayerInfo.AllPlayersList[i].playerIndex)
            {
                _allPlayerInfo.AllPlayersList[i].isDealer = true;
            }
        }
    }
    /// <summary>
    /// LAN form of MakeDealerDeck.
    /// </summary>
    [RPC]
    public void MakeDealerDeckUnet()
    {
        SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        CentralVariables.IS_GAME_END = false;
        if (Dealer != null)
        {
            Destroy(Dealer.gameObject);
        }
        GameObject g = GameObject.Find("DealerMP");
        if (g != null)
        {
            Destroy(g);
        }

        GameObject DealerObject = Instantiate(dealerPrefab);
        DealerObject.name = "DealerMP";

        Dealer = DealerObject.GetComponent<DeckViewMP>();

        Dealer.Initialize();
        Dealer.SetDeckViewPosition(playerUI.dealerPosition);
        Dealer.MakeDeck();
    }
    /// <summary>
    /// LAN dealer assignment: opens the deal panel here without checking any index.
    /// </summary>
    [RPC]
    public void SetDealerUnet()
    {
        playerUI.ActiveDealPanel();
        iAmDealer = true;
    }

    /// <summary>
    /// The panel is hidden first and shown again only for players who are neither dealer nor out of
    /// the game, so a repeated call still leaves the right state.
    /// </summary>
    [PunRPC]
    public void WaitForDeal()
    {
        playerUI.DeactiveWaitForDealPanel();
        if (!iAmDealer && isInGame)
        {
            playerUI.ActiveWaitForDealPanel();
        }
    }
    [RPC]
    public void WaitForDealerUnet()
    {
        if (!iAmDealer && isInGame)
        {
            playerUI.ActiveWaitForDealPanel();
        }
    }
    public void FinishWaitForDeal()
    {
        playerUI.DeactiveWaitForDealPanel();
    }
    #endregion Deal methods

    /// <summary>
    /// Clears the spectator flag on every local GamePlayer and on this player, and publishes
    /// isSpectating false in this player's Photon properties.
    /// </summary>
    [PunRPC]
    public void SetCustomPropertiesAfterPlayAgain()
    {
        foreach (GamePlayer gamePlayer in GetComponent<MultiplayerManager>().gamePlayers)
        {
            gamePlayer.IsSpectator = false;
        }
        isSpectator = false;
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props.Add("isSpectating", false);
        PhotonNetwork.player.SetCustomProperties(props);
    }

    #region Player setup and turn assignment
    [PunRPC]
    public void UpdateID()
    {
        playerId = PhotonNetwork.player.ID;
    }
    /// <summary>
    /// Reports this player's state to the master. The isInGame value sent is derived from the chips
    /// (zero or fewer means out); the local isInGame field is not changed.
    /// </summary>
    [PunRPC]
    public void GetPlayer()
    {
        SetPlayerInfo(true);
        if (playerInfo.playerChipsCount <= 0)
        {
            playerInfo.isInGame = false;
        }
        else
        {
            playerInfo.isInGame = true;
        }
        string playerInfoJson = UtilsScript.GetJSONFromObject(playerInfo);
        PhotonView.Get(this).RPC("RPC_GetPlayersStateCallBack", PhotonTargets.MasterClient, playerInfoJson);
    }
    [RPC]
    public void GetPlayerUnet()
    {
        SetPlayerInfo();
        string playerInfoJson = UtilsScript.GetJSONFromObject(playerInfo);
        if (Network.isServer)
        {
            GetComponent<MultiplayerManager>().RPC_GetPlayersStateCallBackUnet(playerInfoJson);
        }
        else
        {
            myNetworkView.RPC("RPC_GetPlayersStateCallBackUnet", RPCMode.Server, playerInfoJson);
        }
    }
    /// <summary>
    /// Sets up this client at the start of a game. It resets the game-state flags, updates the
    /// player counts and the table deck, zeroes this player's NUMBER_OFCARDS_PLAYED property and
    /// tells the master the player is ready.
    /// </summary>
    [PunRPC]
    public void SetPlayer(int _numberOfPlayers, string[] _turnList)
    {
        CentralVariables.IS_PLAYAGAIN_CLICKED = false;
        CentralVariables.IS_GAME_STARTED = true;
        CentralVariables.IS_AUTO_CONNECT = true;
        CentralVariables.IS_CARDS_DEALT = false;
        SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);

        Debug.Log("Setting number of players: " + _numberOfPlayers);
        playerUI.numberOfPlayers = _numberOfPlayers;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;
        playerUI.UpdateGamePlayUI();
        InitializeGameDeck();
        InitializePlayerInfo();

        if (isInGame)
        {
            playerUI.ActivateWaitForPlayerPanel("Shuffling cards....");
        }

        PhotonView photonView = PhotonView.Get(this);
        ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
        properties.Add("NUMBER_OFCARDS_PLAYED", 0);
        PhotonNetwork.player.SetCustomProperties(properties);
        photonView.RPC("RPC_PlayerCreatedCallBack", PhotonTargets.MasterClient);
    }
    /// <summary>
    /// Setup for a restarted round. The lead and dealer flags are cleared before the master is
    /// told.
    /// </summary>
    [PunRPC]
    public void SetPlayerAfterRestartRound(int _numberOfPlayers, string[] _turnList)
    {
        playerUI.menuMultiplayer.PanelPleaseWait.SetActive(false);
        playerUI.UpdateGamePlayUI();
        InitializeGameDeck();
        iAmLeading = false;
        iAmDealer = false;

        InitializePlayerInfo();
        myPhotonView.RPC("RPC_PlayerCreatedAfterRestartRoundCallBack", PhotonTargets.MasterClient);
    }
    /// <summary>
    /// Rebuilds the player profiles and chip stacks from the master's player list, laid out around
    /// this player's index.
    /// </summary>
    [PunRPC]
    public void UpdateUI(string _playersInfoJson, bool includeLeftPlayers)
    {
        AllPlayersInfo _playersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_playersInfoJson);
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;

        playerUI.GetAllPlayersInfoAndUpdateUI(_playersInfo, myIndex, includeLeftPlayers);
        playerUI.MakeChipsForEachPlayer(_playersInfo, myIndex);
    }
    /// <summary>
    /// LAN form; the layout is keyed by turn.
    /// </summary>
    [RPC]
    public void UpdateUIUnet(string _playersInfoJson)
    {
        Debug.Log("LAN: UpdateUIUnet: " + _playersInfoJson);
        AllPlayersInfo _playersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_playersInfoJson);

        playerUI.GetAllPlayersInfoAndUpdateUI(_playersInfo, myTurn);
        playerUI.MakeChipsForEachPlayer(_playersInfo, myTurn);
    }
    /// <summary>
    /// Delays the turn update by half a second, in a coroutine.
    /// </summary>
    [PunRPC]
    public void SetTurn(string PlayerTurnsJSON, bool _isredeal, bool allowOutburst)
    {
        StartCoroutine(SetTurnAfterDelay(PlayerTurnsJSON, _isredeal, allowOutburst));
    }
    /// <summary>
    /// Turns arrive as JSON that maps player index to turn number: {"0":2,"1":0} gives player 0
    /// turn 2 and player 1 turn 0. Players missing from the map keep their old turn. After another
    /// half second, players who have left get their turns too; then the redeal and outburst
    /// settings are stored and the chip display is refreshed.
    /// </summary>
    IEnumerator SetTurnAfterDelay(string PlayerTurnsJSON, bool _isredeal, bool allowOutburst)
    {
        yield return new WaitForSeconds(.5f);
        Dictionary<int, int> PlayerTurns = JsonConvert.DeserializeObject<Dictionary<int, int>>(PlayerTurnsJSON);
        List<GamePlayer> players = GetComponent<MultiplayerManager>().gamePlayers;
        foreach (GamePlayer player in players)
        {
            if (PlayerTurns.ContainsKey(player.PlayerIndex))
            {
                player.Turn = PlayerTurns[player.PlayerIndex];
            }
            if (player.PlayerIndex == myIndex)
            {
                myTurn = player.Turn;
                GetComponent<MultiplayerManager>().PlayerTurnText.text = "Turn: " + myTurn;
            }
        }

        yield return new WaitForSeconds(.5f);
        AllPlayersInfo LeftPlayersInfo = GetComponent<MultiplayerManager>().leftPlayersInfo;
        Debug.Log("LeftPlayersInfo Count: " + LeftPlayersInfo.count);
        if (LeftPlayersInfo != null && LeftPlayersInfo.AllPlayersList != null && LeftPlayersInfo.AllPlayersList.Count > 0)
        {
            foreach (PlayerInfo player in LeftPlayersInfo.AllPlayersList)
            {
                Debug.Log("Test# 2 :" + player.playerID + " , " + player.playerIndex);
                if (PlayerTurns.ContainsKey(player.playerIndex))
                {
                    player.playerTurn = PlayerTurns[player.playerIndex];
                }
            }
        }


        CentralVariables.IS_REDEAL_MULTIPLAYER = _isredeal;
        CentralVariables.ALLOW_OUTBURST = allowOutburst;

        SetPlayerInfo(true);
    }
    /// <summary>
    /// Numbers MultiplayerManager.gamePlayers by list position and takes as myIndex the position
    /// whose photonID is this player's. With this player third in the list, myIndex is 2. If the ID
    /// is not found, myIndex stays 0.
    /// </summary>
    [PunRPC]
    public void SetIndex()
    {
        myIndex = 0;
        playerId = PhotonNetwork.player.ID;
        List<GamePlayer> players = GetComponent<MultiplayerManager>().gamePlayers;
        for (int i = 0; i < players.Count; i++)
        {
            players[i].PlayerIndex = i;
            if (players[i].photonID == playerId)
            {
                myIndex = players[i].PlayerIndex;
            }
        }
        GetComponent<MultiplayerManager>().PlayerIDText.text = "PlayerID: " + playerId;
        GetComponent<MultiplayerManager>().PlayerIndexText.text = "PlayerIndex: " + myIndex;
    }
    /// <summary>
    /// LAN: the server sends the index and ID directly.
    /// </summary>
    [RPC]
    public void SetIndexUNET(int _index, int _id)
    {
        myIndex = _index;
        playerId = _id;
        Debug.Log("INDEX LAN: " + myIndex);
        Debug.Log("ID LAN: " + playerId);
    }
    /// <summary>
    /// Receives this player's dealt cards. The old hand and any object named "PlayerMP" are
    /// destroyed, and a new hand is created at the position of the "PlayerDeckPos0" tag and filled.
    /// The wait-for-deal panel and the dealer are then hidden.
    /// </summary>
    [PunRPC]
    public void GetCardsForDeck(string _cardsJson)
    {
        if (myDeck != null)
        {
            Destroy(myDeck.gameObject);
            myDeck = null;
        }

        GameObject g = GameObject.Find("PlayerMP");
        if (g != null)
        {
            Destroy(g);
        }

        GameObject DeckObject = Instantiate(playerPrefab);
        DeckObject.name = "PlayerMP";
        myDeck = DeckObject.GetComponent<DeckViewMP>();

        myDeck.Initialize();
        myDeck.SetDeckViewPosition(GameObject.FindGameObjectWithTag("PlayerDeckPos0").transform);

        CardsJson cardsJson = UtilsScript.GetValueFromJSON<CardsJson>(_cardsJson);
        FinishWaitForDeal();
        MakeDeck(cardsJson.cards);
        playerUI.HideDealer();
    }
    /// <summary>
    /// Called on every client for each turn, and all clients update the turn marker. Only the
    /// client whose myIndex matches _playerIndex gets the turn. On the first turn (_turn 0), with
    /// redeal enabled, a qualifying hand and no redeal yet, the redeal choice is offered instead of
    /// the timed turn.
    /// </summary>
    [PunRPC]
    public void PlayHand(int _turn, string _infoJson, int _playerIndex)
    {
        playerUI.IsMyTurn = false;
        playerUI.TurnTapToExtendOFF();
        playerUI.PanelOutburst.SetActive(false);
        // doChange lets the first turn of a game turn exchange selection off; later turns skip
        // this.
        if (doChange)
        {
            doChange = false;
            CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
        }
        CentralVariables.IS_EXCHANGING_FINISHED = true;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        currentTurn = _turn;
        Debug.Log("Current Turn -> " + currentTurn + " My Turn -> " + myTurn);
        CentralVariables.IS_HAND_PLAYED = false;
        playerUI.HideRestartPanel();
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().gamePlayers.Count;
        playerUI.PlayIndicationOn(_playerIndex, _allPlayerInfo, myTurn);
        if (myIndex == _playerIndex)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1f);
            highlightCards.ShowCardsPlayerCanPlay(myDeck);
            if (CentralVariables.isVibrationAllowed)
            {
                Handheld.Vibrate();
            }
            isMyTurn = true;
            canPlay = true;
            {
                if (_turn == 0 && CentralVariables.IS_REDEAL_MULTIPLAYER && CheckForReDeal() && !DidRedeal)
                {
                    DidRedeal = false;
                    playerUI.ActiveRedealPanel();
                }
                else
                {
                    DidRedeal = false;
                    MyTurn();
                }
            }
        }
        // The redeal setting is cleared after every PlayHand, so only the first turn received can
        // offer a redeal.
        CentralVariables.IS_REDEAL_MULTIPLAYER = false;
    }
    /// <summary>
    /// Counts the cards with value 3 in family 4 and with value 5 in family 1. The hand qualifies
    /// for a redeal with exactly two such cards.
    /// </summary>
    private bool CheckForReDeal()
    {
        List<int> allCards = myDeck.GetAllCards();
        int redealCount = 0;
        for (int i = 0; i < allCards.Count; i++)
        {
            if ((CardsValue.GetValueOfCard(allCards[i]) == 3 && CardsValue.GetFamilyOfCard(allCards[i]) == 4) ||
                (CardsValue.GetValueOfCard(allCards[i]) == 5 && CardsValue.GetFamilyOfCard(allCards[i]) == 1))
            {
                redealCount++;
            }
        }
        if (redealCount == 2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// LAN round end. If anyone leads, every client shows that player's lead and moves on.
    /// Otherwise the hand with the highest first card is found, and the client whose own first card
    /// matches it takes the lead and broadcasts its name. First cards of values 9, 12 and 7 pick
    /// the hand with 12.
    /// </summary>
    [RPC]
    public void CheckForRoundLoserUnet(string _info)
    {
        SaveCards(myDeck.GetAllCards());
        string msg = string.Empty;
        AllPlayersInfo allPlayersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_info);
        bool leadExists = false;
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (allPlayersInfo.AllPlayersList[i].iAmLeading)
            {
                leadExists = true;
            }
        }
        if (leadExists)
        {
            for (int i = 0; i < allPlayersInfo.count; i++)
            {
                if (allPlayersInfo.AllPlayersList[i].iAmLeading)
                {
                    msg = allPlayersInfo.AllPlayersList[i].playerName + "'s Lead";
                }
            }
            playerUI.ActiveRoundFinishPanel(msg);
            CentralVariables.IS_HAND_PLAYED = true;
            StartCoroutine(StartNextRound());
        }
        else
        {
            for (int i = 0; i < cardsPlayedSoFar.Count; i++)
            {
                cardsPlayedSoFar[i].cardsPlayed = CentralVariables.BubbleSort(cardsPlayedSoFar[i].cardsPlayed);
            }
            myCard = CentralVariables.BubbleSort(myCard);
            List<int> highestCards = cardsPlayedSoFar[0].cardsPlayed;
            for (int i = 0; i < cardsPlayedSoFar.Count; i++)
            {
                if (CardsValue.GetValueOfCard(highestCards[0]) < CardsValue.GetValueOfCard(cardsPlayedSoFar[i].cardsPlayed[0]))
                {
                    highestCards.Clear();
                    highestCards = cardsPlayedSoFar[i].cardsPlayed;
                }
            }

            Debug.Log("MYCARD ---> " + myCard[0] + " HCARD ---> " + highestCards[0]);

            if (myCard[0] == highestCards[0])
            {
                iAmLeading = true;
                msg = CentralVariables.PLAYER_DATA.Player_name;
                myNetworkView.RPC("ShowRoundWinnerNameUnet", RPCMode.Others, CentralVariables.PLAYER_DATA.Player_name);
                playerUI.ActiveRoundFinishPanel(msg);

                StartCoroutine(StartNextRound());
            }
        }
    }

    [RPC]
    public void ShowRoundWinnerNameUnet(string _name)
    {

        playerUI.ActiveRoundFinishPanel(_name + "'s Lead");
        StartCoroutine(StartNextRound());
    }

    /// <summary>
    /// Photon round end. If the list has a leader, the last leader listed is named and passed with
    /// its Photon ID to StartNextRound. If not, the leader history is walked back from the newest
    /// entry to the first connected player. If none is left, the leader is picked from the played
    /// cards.
    /// </summary>
    [PunRPC]
    public void CheckForRoundLoser(string _info)
    {
        SaveCards(myDeck.GetAllCards());
        string msg = string.Empty;
        AllPlayersInfo allPlayersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_info);
        bool leadExists = false;
        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (allPlayersInfo.AllPlayersList[allPlayersInfo.count - 1 - i].iAmLeading)
            {
                leadExists = true;
                break;
            }
        }
        if (leadExists)
        {
            // Master only: copies the room's running card count into Cards_Played_Till_Last_Round.
            ExitGames.Client.Photon.Hashtable lostRoundHash = new ExitGames.Client.Photon.Hashtable();
            int cardsPlayedTillLastRound = (int)PhotonNetwork.room.CustomProperties[ROOM_PROPERTIES_STRING.CARDS_COUNT];
            lostRoundHash.Add(ROOM_PROPERTIES_STRING.Cards_Played_Till_Last_Round, cardsPlayedTillLastRound);
            if (PhotonNetwork.player.IsMasterClient)
                PhotonNetwork.room.SetCustomProperties(lostRoundHash);

            Debug.LogError("--- Leader FOUND ---");
            int newLeaderPlayerIndex = -1;
            int newLeaderPhotonId = -1;
            for (int i = 0; i < allPlayersInfo.count; i++)
            {
                if (allPlayersInfo.AllPlayersList[i].iAmLeading)
                {
                    msg = allPlayersInfo.AllPlayersList[i].playerName + "'s Lead";
                    newLeaderPlayerIndex = allPlayersInfo.AllPlayersList[i].playerIndex;
                    newLeaderPhotonId = allPlayersInfo.AllPlayersList[i].playerID;
                }
            }

            playerUI.ActiveRoundFinishPanel(msg);
            StartCoroutine(StartNextRound(newLeaderPlayerIndex, newLeaderPhotonId));
        }
        else
        {
            Debug.LogError("--- NOT Leader ---");
            // With LeaderCount 3, LPI2 belonging to a disconnected player and LPI1 to a connected
            // one, the loop stops at LPI1. An empty history gives -1 at once.
            int count = GetCountForLeadersIndexes();
            int newleaderplayerindex = GetLastLeaderPlayerIndex(count);
            while (!checkIfThePlayerIsConnected(newleaderplayerindex) && newleaderplayerindex != -1)
            {
                count--;
                newleaderplayerindex = GetLastLeaderPlayerIndex(count);
            }
            if (newleaderplayerindex == -1)
            {
                for (int i = 0; i < cardsPlayedSoFar.Count; i++)
                {
                    cardsPlayedSoFar[i].cardsPlayed = CentralVariables.BubbleSort(cardsPlayedSoFar[i].cardsPlayed);
                }
                // tempList refers to cardsPlayedSoFar itself, so removing a hand here also removes
                // it from cardsPlayedSoFar.
                List<CardsPlayedSoFar> tempList = new List<CardsPlayedSoFar>();
                tempList = cardsPlayedSoFar;
                myCard = CentralVariables.BubbleSort(myCard);
                List<int> highestCards = new List<int>();
                int indexToRemove = 0;
                while (newleaderplayerindex == -1 && tempList.Count > 0)
                {
                    highestCards = tempList[0].cardsPlayed;
                    indexToRemove = 0;
                    // Single-card hands: the highest card is found. If it is this player's own,
                    // the lead goes to this player; otherwise it goes to the other player whose
                    // _cards property holds it. If no connected player holds it, that hand is
                    // dropped and the search repeats.
                    if (highestCards.Count <= 1)
                    {

                        for (int i = 0; i < tempList.Count; i++)
                        {
                            if (CardsValue.GetValueOfCard(highestCards[0]) < CardsValue.GetValueOfCard(tempList[i].cardsPlayed[0]))
                            {
                                highestCards = tempList[i].cardsPlayed;
                                indexToRemove = i;
                            }
                        }

                        if (myCard[0] == highestCards[0])
                        {
                            newleaderplayerindex = myIndex;
                        }
                        else
                        {
                            newleaderplayerindex = CheckIfTheHighestCardBelongsToAnyConnectedPlayer(highestCards);
                            if (newleaderplayerindex == -1)
                            {
                                tempList.RemoveAt(indexToRemove);
                            }
                        }
                    }
                    else
                    {
                        // Multi-card hands: a connected player whose published cards are not below
                        // any hand takes the lead. Failing that, the hand returned by
                        // FindIndexOfHighestPairs is dropped and the search repeats, and the
                        // master's player becomes leader when that call returns -1.
                        for (int i = 0; i < tempList.Count; i++)
                        {
                            for (int j = 0; j < tempList[i].cardsPlayed.Count; j++)
                            {
                                Debug.Log("Cards Played :: i = " + i + " Card = " + tempList[i].cardsPlayed[j]);
                            }
                        }
                        for (int i = 0; i < myCard.Count; i++)
                        {
                            Debug.Log("Cards Played Mine:: i = " + i + " Card = " + myCard[i]);
                        }
                        newleaderplayerindex = CheckIfCardsAreGreaterBelongsToAnyConnectedPlayer(tempList);
                        if (newleaderplayerindex == -1)
                        {
                            Debug.LogError("Leader Not Found");
                            int index = FindIndexOfHighestPairs(tempList);
                            if (index == -1)
                            {
                                Debug.LogError("Making The Master The New Leader...");
                                newleaderplayerindex = GetPlayerIndexRelativeToPhoton(PhotonNetwork.masterClient.ID);
                            }
                            else
                            {
                                Debug.Log("Removing Index : " + index);
                                tempList.RemoveAt(index);
                            }
                        }
                        Debug.LogError("Leaderx Found To Be :" + newleaderplayerindex);
                    }
                }
            }
            // Only the client chosen as leader announces itself and starts the next round; the
            // others start theirs when ShowRoundWinnerName arrives.
            if (newleaderplayerindex == myIndex)
            {
                iAmLeading = true;

                msg = CentralVariables.PLAYER_DATA.Player_name + "'s Lead";
                myPhotonView.RPC("ShowRoundWinnerName", PhotonTargets.Others, CentralVariables.PLAYER_DATA.Player_name);
                playerUI.ActiveRoundFinishPanel(msg);

                StartCoroutine(StartNextRound());
            }
            else
            {
                Debug.LogError("Leader index found: " + newleaderplayerindex + " but not my index: " + myIndex);
            }
        }
    }

    /// <summary>
    /// Runs the same search as the no-leader branch of CheckForRoundLoser and returns the new
    /// leader's index without showing anything. It can remove hands from cardsPlayedSoFar, because
    /// tempList is that list.
    /// </summary>
    public int GetNewLeaderPlayerIndex()
    {
        Debug.LogError("--- NOT Leader ---");
        int count = GetCountForLeadersIndexes();
        int newleaderplayerindex = GetLastLeaderPlayerIndex(count);
        while (!checkIfThePlayerIsConnected(newleaderplayerindex) && newleaderplayerindex != -1)
        {
            Debug.Log("LastLeader index: " + newleaderplayerindex);
            Debug.Log(" myIndex: " + myIndex);
            count--;
            newleaderplayerindex = GetLastLeaderPlayerIndex(count);
        }
        if (newleaderplayerindex == -1)
        {
            for (int i = 0; i < cardsPlayedSoFar.Count; i++)
            {
                cardsPlayedSoFar[i].cardsPlayed = CentralVariables.BubbleSort(cardsPlayedSoFar[i].cardsPlayed);
            }
            List<CardsPlayedSoFar> tempList = cardsPlayedSoFar;
            myCard = CentralVariables.BubbleSort(myCard);
            List<int> highestCards = new List<int>();
            int indexToRemove = 0;
            while (newleaderplayerindex == -1 && tempList.Count > 0)
            {
                highestCards = tempList[0].cardsPlayed;
                indexToRemove = 0;
                if (highestCards.Count <= 1)
                {

                    for (int i = 0; i < tempList.Count; i++)
                    {
                        if (CardsValue.GetValueOfCard(highestCards[0]) < CardsValue.GetValueOfCard(tempList[i].cardsPlayed[0]))
                        {
                            highestCards = tempList[i].cardsPlayed;
                            indexToRemove = i;
                        }
                    }

                    if (myCard[0] == highestCards[0])
                    {
                        newleaderplayerindex = myIndex;
                    }
                    else
                    {
                        newleaderplayerindex = CheckIfTheHighestCardBelongsToAnyConnectedPlayer(highestCards);
                        if (newleaderplayerindex == -1)
                        {
                            tempList.RemoveAt(indexToRemove);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        Debug.Log("Cards played so far at :" + i + " are " + tempList[i].cardsPlayed.Count);
                        for (int j = 0; j < tempList[i].cardsPlayed.Count; j++)
                        {
                            Debug.Log("Cards Played :: i = " + i + " Card = " + tempList[i].cardsPlayed[j]);
                        }
                    }
                    for (int i = 0; i < myCard.Count; i++)
                    {
                        Debug.Log("Cards Played Mine:: i = " + i + " Card = " + myCard[i]);
                    }
                    newleaderplayerindex = CheckIfCardsAreGreaterBelongsToAnyConnectedPlayer(tempList);
                    if (newleaderplayerindex == -1)
                    {
                        Debug.LogError("Leader Not Found");
                        int index = FindIndexOfHighestPairs(tempList);
                        if (index == -1)
                        {
                            Debug.LogError("Making The Master The New Leader...");
                            newleaderplayerindex = GetPlayerIndexRelativeToPhoton(PhotonNetwork.masterClient.ID);
                        }
                        else
                        {
                            Debug.Log("Removing Index : " + index);
                            tempList.RemoveAt(index);
                        }
                    }
                    Debug.LogError("Leader Found To Be :" + newleaderplayerindex);
                }
            }
        }
        Debug.Log("NEW LEADER INDEX: " + newleaderplayerindex);
        return newleaderplayerindex;
    }
    /// <summary>
    /// Returns the first hand that, at each position, is not below the same position of every later
    /// hand. The last hand has no later hands and so qualifies, which means -1 comes back only for
    /// an empty list. For hands of values [9,9], [10,10] and [8,8], the first fails against the
    /// second and the second passes against the third, so 1 is returned.
    /// </summary>
    public int FindIndexOfHighestPairs(List<CardsPlayedSoFar> _cardsPlayedSoFar)
    {
        int indexForRemove = -1;
        bool CardsAreGreat = true;
        for (int i = 0; i < _cardsPlayedSoFar.Count; i++)
        {
            List<int> tempCardsPlayed = _cardsPlayedSoFar[i].cardsPlayed;
            tempCardsPlayed = CentralVariables.BubbleSortA(tempCardsPlayed);
            for (int j = i + 1; j < _cardsPlayedSoFar.Count; j++)
            {
                List<int> tempLaterCardsPlayed = _cardsPlayedSoFar[j].cardsPlayed;
                tempLaterCardsPlayed = CentralVariables.BubbleSortA(tempLaterCardsPlayed);
                for (int k = 0; k < _cardsPlayedSoFar[i].cardsPlayed.Count; k++)
                {
                    if (CardsValue.GetValueOfCard(tempCardsPlayed[k]) < CardsValue.GetValueOfCard(tempLaterCardsPlayed[k]))
                    {
                        CardsAreGreat = false;
                        break;
                    }
                }
            }
            if (CardsAreGreat)
            {
                indexForRemove = i;
                break;
            }
            CardsAreGreat = true;
        }
        return indexForRemove;
    }
    /// <summary>
    /// Collects, for each Photon player, as many "_cards" properties as there are cards in a hand,
    /// and returns the index of the first player who has them all and whose cards are not below any
    /// of the hands.
    /// </summary>
    public int CheckIfCardsAreGreaterBelongsToAnyConnectedPlayer(List<CardsPlayedSoFar> _highestCards)
    {
        bool cardsAreGreater = false;
        int playerIndex = -1;
        List<int> playerCards = new List<int>();
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            playerCards.Clear();
            for (int j = 0; j < _highestCards[0].cardsPlayed.Count; j++)
            {
                if (PhotonNetwork.playerList[i].CustomProperties.ContainsKey("_cards" + j))
                {
                    playerCards.Add((int)PhotonNetwork.playerList[i].CustomProperties["_cards" + j]);
                }
            }
            // The number of keys read follows the first hand's size, so a player who published
            // fewer cards is skipped. playerList includes the local player, who can be returned
            // too.
            cardsAreGreater = playerCards.Count == _highestCards[0].cardsPlayed.Count && MyCardsAreGreater(playerCards, _highestCards);
            if (cardsAreGreater)
            {
                playerIndex = GetPlayerIndexRelativeToPhoton(PhotonNetwork.playerList[i].ID);
                return playerIndex;
            }
        }
        return playerIndex;
    }
    /// <summary>
    /// True when each sorted position of _myCards is at least the same position in every hand. Any
    /// exception during the comparison, such as a hand shorter than _myCards, counts as false.
    /// </summary>
    private bool MyCardsAreGreater(List<int> _myCards, List<CardsPlayedSoFar> _cardsPlayedSoFar)
    {
        _myCards = CentralVariables.BubbleSortA(_myCards);
        try
        {
            for (int i = 0; i < _cardsPlayedSoFar.Count; i++)
            {
                List<int> tempCardsPlayed = _cardsPlayedSoFar[i].cardsPlayed;
                tempCardsPlayed = CentralVariables.BubbleSortA(tempCardsPlayed);
                for (int j = 0; j < _myCards.Count; j++)
                {
                    if (CardsValue.GetValueOfCard(_myCards[j]) < CardsValue.GetValueOfCard(tempCardsPlayed[j]))
                    {
                        return false;
                    }
                }
            }
        }
        catch (Exception)
        {

            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks against the connected players who are not spectators, so -1, or an index held by a
    /// spectator or a departed player, gives false.
    /// </summary>
    private bool checkIfThePlayerIsConnected(int _playerIndex)
    {


        List<GamePlayer> connectedPlayers = GetComponent<MultiplayerManager>().GetConnectedNonSpectatorPlayers();
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].PlayerIndex == _playerIndex)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// On a client that did not take the lead, shows the announced leader and starts the next
    /// round.
    /// </summary>
    [PunRPC]
    public void ShowRoundWinnerName(string _name)
    {

        playerUI.ActiveRoundFinishPanel(_name + "'s Lead");
        StartCoroutine(StartNextRound());
    }

    /// <summary>
    /// Game end on Photon. The penalty is the value of the last card in H_CARDS. Each leading
    /// player still in the game gets a line, walking the list from the end: with 20 chips and a
    /// penalty of 9 the line ends "11 remaining.", and with 5 chips it ends "see ya next time.".
    /// This client then pays its own penalty if it leads, and the next game starts after the panel
    /// is shown.
    /// </summary>
    [PunRPC]
    public void CheckForGameLoser(string _info)
    {
        AllPlayersInfo allPlayersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_info);
        int remainingChips = 0;
        string lossMessage = string.Empty;

        remainingChips = CardsValue.GetValueOfCard(CentralVariables.H_CARDS[CentralVariables.H_CARDS.Count - 1]);

        for (int i = 0; i < allPlayersInfo.count; i++)
        {
            if (allPlayersInfo.AllPlayersList[allPlayersInfo.count - 1 - i].iAmLeading && allPlayersInfo.AllPlayersList[allPlayersInfo.count - 1 - i].isInGame)
            {
                lossMessage += allPlayersInfo.AllPlayersList[allPlayersInfo.count - 1 - i].playerName + " got stuck for " + remainingChips + ", ";
                if ((allPlayersInfo.AllPlayersList[allPlayersInfo.count - 1 - i].playerChipsCount - remainingChips) <= 0)
                {
                    lossMessage += "see ya next time.\n";
                }
                else
                {
                    lossMessage += (allPlayersInfo.AllPlayersList[allPlayersInfo.count - 1 - i].playerChipsCount - remainingChips) + " remaining.\n";
                }
            }
        }

        SubtractChips();

        Debug.Log("Looser string: " + lossMessage);
        // An empty message means no leading player still in the game was in the list.
        if (lossMessage == null || lossMessage.Equals(string.Empty))
        {
            lossMessage = "Loser has left the game.";
        }
        playerUI.ActiveGameFinishPanel(lossMessage, remainingChips.ToString());
        CentralVariables.IS_LAST_HAND = false;
        CentralVariables.IS_REDEAL_MULTIPLAYER = CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING;
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.PlayIndicationOFF(allPlayersInfo, myIndex);
        StartCoroutine(StartNextGame(allPlayersInfo, remainingChips));
    }
    /// <summary>
    /// LAN form. It lists leaders in list order and also reports this client's new chip count to
    /// the server.
    /// </summary>
    [RPC]
    public void CheckForGameLoserUnet(string _info)
    {
        AllPlayersInfo allPlayersInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_info);
        string lossMessage = string.Empty;

        int remainingChips = CardsValue.GetValueOfCard(CentralVariables.H_CARDS[CentralVariables.H_CARDS.Count - 1]);
        for (int i = 0; i < allPlayersInfo.count; i++)
        {

            if (allPlayersInfo.AllPlayersList[i].iAmLeading && allPlayersInfo.AllPlayersList[i].isInGame)
            {
                lossMessage += allPlayersInfo.AllPlayersList[i].playerName + " got stuck for " + remainingChips + ", ";
                if ((allPlayersInfo.AllPlayersList[i].playerChipsCount - remainingChips) <= 0)
                {
                    lossMessage += "see ya next time.\n";
                }
                else
                {
                    lossMessage += (allPlayersInfo.AllPlayersList[i].playerChipsCount - remainingChips) + " remaining.\n";
                }
            }

        }
        SubtractChips();
        remainingChips = CardsValue.GetValueOfCard(CentralVariables.H_CARDS[CentralVariables.H_CARDS.Count - 1]);
        Debug.Log("Remaining Chips: " + remainingChips);
        playerUI.ActiveGameFinishPanel(lossMessage, remainingChips.ToString());

        if (Network.isServer)
        {
            GetComponent<MultiplayerManager>().RPC_UpdatePlayerChips(playerId, chipsCount);
        }
        else
        {
            myNetworkView.RPC("RPC_UpdatePlayerChips", RPCMode.Server, playerId, chipsCount);
        }
        CentralVariables.IS_LAST_HAND = false;
        CentralVariables.IS_REDEAL_MULTIPLAYER = CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING;
        playerUI.PlayIndicationOFF(allPlayersInfo, myTurn);
        StartCoroutine(StartNextGame(allPlayersInfo, remainingChips));
    }
    /// <summary>
    /// Only a leading player who is still in the game pays, by the value of the last card in
    /// H_CARDS.
    /// </summary>
    private void SubtractChips()
    {
        if (iAmLeading && isInGame)
        {
            chipsCount -= CardsValue.GetValueOfCard(CentralVariables.H_CARDS[CentralVariables.H_CARDS.Count - 1]);
        }
    }

    /// <summary>
    /// After 4 seconds, clears the table and the hand, then reports to the master. A leader with no
    /// chips left is put out, marked as spectator and reports the previous seat with true. A leader
    /// with chips left reports its own index with false, and every other client reports -1 with
    /// false. The chips deducted are sent in each case.
    /// </summary>
    private IEnumerator StartNextGame(AllPlayersInfo _info, int _chipsDeducted)
    {
        yield return new WaitForSeconds(4f);
        myCard.Clear();

        doChange = true;

        GameDeck.DeleteCards();
        GameDeck.ResetDeck();
        GameDeck.MakeDeck();
        ResetSelectedCards();
        myDeck.DeleteCards();
        playerUI.DeactiveGameFinishPanel();
        List<GamePlayer> connectedgameplayers = GetComponent<MultiplayerManager>().GetConnectedPlayers();
        playerUI.ResetPlayerProfileUI();
        if (iAmLeading && isInGame)
        {
            if (chipsCount <= 0)
            {
                chipsCount = 0;
                int idx = myIndex;
                // isInGame is still true at this point, so a loss is always counted before the
                // player is put out.
                if (isInGame)
                {
                    CentralVariables.GAMES_LOST_MULTI++;
                }
                isInGame = false;
                // Previous seat, wrapping around: with 4 connected players, index 0 gives 3 and
                // index 2 gives 1.
                if (idx == 0)
                {
                    idx = connectedgameplayers.Count - 1;
                }
                else
                {
                    idx--;
                }
                if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                {
                    ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                    props.Add("isSpectating", true);
                    foreach (GamePlayer connectedplayer in connectedgameplayers)
                    {
                        if (connectedplayer.photonID == PhotonNetwork.player.ID)
                        {
                            connectedplayer.photonPlayer.SetCustomProperties(props);
                            connectedplayer.IsSpectator = true;
                            isSpectator = true;
                            break;
                        }
                    }
                    PhotonNetwork.player.SetCustomProperties(props);

                    // The seat before the eliminated player is sent, not the player's own index.
                    myPhotonView.RPC("RPC_StartNextGameCallBack", PhotonTargets.MasterClient, idx, true, _chipsDeducted);
                    Debug.Log("Loser Index: " + idx);
                }
                else
                {
                    if (Network.isServer)
                    {
                        GetComponent<MultiplayerManager>().RPC_StartNextGameCallBackUnet(idx, true, _chipsDeducted);
                    }
                    else
                    {
                        myNetworkView.RPC("RPC_StartNextGameCallBackUnet", RPCMode.Server, idx, true, _chipsDeducted);
                    }
                }
            }
            else
            {
                if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                    myPhotonView.RPC("RPC_StartNextGameCallBack", PhotonTargets.MasterClient, myIndex, false, _chipsDeducted);
                else
                {
                    if (Network.isServer)
                    {
                        GetComponent<MultiplayerManager>().RPC_StartNextGameCallBackUnet(myIndex, false, _chipsDeducted);
                    }
                    else
                    {
                        myNetworkView.RPC("RPC_StartNextGameCallBackUnet", RPCMode.Server, myIndex, false, _chipsDeducted);
                    }
                }
            }
        }
        else
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                myPhotonView.RPC("RPC_StartNextGameCallBack", PhotonTargets.MasterClient, -1, false, _chipsDeducted);
            else
            {
                if (Network.isServer)
                {
                    GetComponent<MultiplayerManager>().RPC_StartNextGameCallBackUnet(-1, false, _chipsDeducted);
                }
                else
                {
                    myNetworkView.RPC("RPC_StartNextGameCallBackUnet", RPCMode.Server, -1, false, _chipsDeducted);
                }
            }
        }
    }

    /// <summary>
    /// A player with no chips sees the elimination panel. The others see the shuffling panel, which
    /// is hidden again by method name after 11 seconds.
    /// </summary>
    [PunRPC]
    public void ShowEliminationScreen()
    {
        if (chipsCount <= 0)
        {
            playerUI.ActiveEliminationPanel(true);
        }
        else
        {
            playerUI.ActivateWaitForPlayerPanel("Shuffling cards...");
            playerUI.Invoke("DeactivateWaitForPlayerPanel", 11);
        }
    }
    [RPC]
    public void ShowEliminationScreenUnet()
    {
        if (chipsCount <= 0)
        {
            playerUI.ActiveEliminationPanel(true);
        }
        else
        {
            playerUI.ActivateWaitForPlayerPanel("Shuffling cards...");
            playerUI.Invoke("DeactivateWaitForPlayerPanel", 11);
        }
    }

    /// <summary>
    /// Flags that this hand holds more cards than the count the master reports.
    /// </summary>
    [PunRPC]
    public void SyncCardsCount(int masterCardCount)
    {
        if (myDeck.currentDeck.Count > masterCardCount)
        {
            isMyCardsGreaterThanMaster = true;
        }
    }
    /// <summary>
    /// After 3 seconds, clears the table and the played hands. On Photon with a leader passed in,
    /// the master alone records that leader as NEW_DEALER and asks itself to start the round.
    /// Otherwise a leading client still in the game records itself and asks the master. Last, when
    /// myDeck.values holds one entry, the last hand is marked, which changes the tie rule in
    /// MakeGameDeckAndCheckForLead.
    /// </summary>
    private IEnumerator StartNextRound(int _leaderIndex = -1, int _photonID = -1)
    {
        yield return new WaitForSeconds(3f);
        myCard.Clear();

        GameDeck.DeleteCards();
        GameDeck.ResetDeck();
        GameDeck.MakeDeck();
        ResetSelectedCards();
        playerUI.DeactiveRoundFinishPanel();
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _leaderIndex != -1)
        {
            if (PhotonNetwork.player.IsMasterClient)
            {
                PhotonView photonView = PhotonView.Get(this);
                Debug.Log("Starting next round");
                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                props.Add(ROOM_PROPERTIES_STRING.NEW_DEALER, _photonID);
                PhotonNetwork.room.SetCustomProperties(props);

                photonView.RPC("RPC_StartNextRoundCallBack", PhotonTargets.MasterClient, _leaderIndex);
            }
        }
        else if (iAmLeading && isInGame)// if i am leading the round
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                PhotonView photonView = PhotonView.Get(this);
                Debug.Log("Starting next round");
                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                props.Add(ROOM_PROPERTIES_STRING.NEW_DEALER, PhotonNetwork.player.ID);
                PhotonNetwork.room.SetCustomProperties(props);

                photonView.RPC("RPC_StartNextRoundCallBack", PhotonTargets.MasterClient, myIndex);
            }
            else
            {
                if (Network.isServer)
                {
                    GetComponent<MultiplayerManager>().RPC_StartNextRoundCallBackUnet(myIndex);
                }
                else
                {
                    myNetworkView.RPC("RPC_StartNextRoundCallBackUnet", RPCMode.Server, myIndex);
                }
            }
        }
        else
        {
            Debug.LogError("The Player is not leading the game...");
        }
        if (myDeck.values.Count == 1)
        {
            CentralVariables.IS_LAST_HAND = true;
        }
    }
    /// <summary>
    /// 18 seconds after game end, disconnects and loads the main menu in two cases. The first is
    /// when play again was not clicked and the master did not disconnect first. The second is when
    /// it was clicked but fewer than two players remain; on LAN that count is the connections plus
    /// this machine.
    /// </summary>
    private IEnumerator playAgainCounter()
    {
        yield return new WaitForSeconds(18);
        if (!CentralVariables.IS_PLAYAGAIN_CLICKED && !CentralVariables.IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN)
        {
            Debug.Log("PLAY AGAIN NOT CLICKED. GOING TO MAIN MENU");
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
        else if (CentralVariables.IS_PLAYAGAIN_CLICKED && (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet ? PhotonNetwork.room.PlayerCount : Network.connections.Length + 1) < 2)
        {
            Debug.Log("No Player in the room.");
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
    }

    /// <summary>
    /// Replaces the running end-of-game countdown with a new 20-second one.
    /// </summary>
    [PunRPC]
    public void RestartCountDown()
    {
        StopCoroutine(CountDownCoRoutine);
        CountDownCoRoutine = StartCoroutine(CountDown(20));
    }

    /// <summary>
    /// Prints every value from _time down to 0, one per second, so a start of 20 prints 21 values.
    /// </summary>
    IEnumerator CountDown(int _time)
    {
        while (_time >= 0)
        {
            playerUI.PrintTimer(_time);
            yield return new WaitForSeconds(1);
            _time--;
        }
    }
    /// <summary>
    /// Game end on Photon. The winner is the last listed player with chips left, scanning as many
    /// entries as there are Photon players. When nobody has chips, it is the last player still in
    /// the game. A win by this player is counted, with extra counts for ending on exactly 1 or 36
    /// chips. The play-again timer and the countdown start after the panel is shown.
    /// </summary>
    [PunRPC]
    public void GameEndUI(string _info)
    {
        int count = 0;
        string name = "default";
        bool nameFound = false;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_info);
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (_allPlayerInfo.AllPlayersList[i].playerChipsCount > 0)
            {
                nameFound = true;
                name = _allPlayerInfo.AllPlayersList[i].playerName;
                Debug.Log("Winner Name1 : " + name);
                if (name == CentralVariables.PLAYERS_NICK)
                {
                    CentralVariables.GAMES_WON_MULTI++;
                    if (chipsCount == 1)
                    {
                        CentralVariables.ONE_CHIP_WIN++;
                    }
                    else if (chipsCount == 36)
                    {
                        CentralVariables.ALL_CHIPS_WIN++;
                        Debug.Log("CentralVariables.ALL_CHIPS_WIN :" + CentralVariables.ALL_CHIPS_WIN);
                    }
                }
            }
        }
        Debug.Log("New1: GameEndUI");
        playerUI.MakeChipsForEachPlayer(_allPlayerInfo, myIndex);
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;
        playerUI.GetAllPlayersInfoAndUpdateUI(_allPlayerInfo, myIndex, true);
        if (!nameFound)
        {
            for (int i = 0; i < _allPlayerInfo.count; i++)
            {
                if (!_allPlayerInfo.AllPlayersList[i].isInGame)
                {
                    count++;
                }
                else
                {
                    name = _allPlayerInfo.AllPlayersList[i].playerName;
                    Debug.Log("Winner Name : " + name);
                    if (name == CentralVariables.PLAYERS_NICK)
                    {
                        CentralVariables.GAMES_WON_MULTI++;
                        if (chipsCount == 1)
                        {
                            CentralVariables.ONE_CHIP_WIN++;
                        }
                        else if (chipsCount == 36)
                        {
                            CentralVariables.ALL_CHIPS_WIN++;
                            Debug.Log("CentralVariables.ALL_CHIPS_WIN :" + CentralVariables.ALL_CHIPS_WIN);
                        }
                    }
                }
            }
        }

        // count rises only in the fallback scan, so a draw needs that scan to find every player in
        // the list out of the game.
        if (count == _allPlayerInfo.count)
        {
            playerUI.ActiveDrawPanel();
        }
        else
        {
            playerUI.ActiveWinLoserPanel(name);
        }
        StartCoroutine(playAgainCounter());
        CountDownCoRoutine = StartCoroutine(CountDown(20));
        CentralVariables.IS_GAME_END = true;
    }
    /// <summary>
    /// LAN form, which picks the winner from isInGame alone.
    /// </summary>
    [RPC]
    public void GameEndUIUnet(string _info)
    {
        int count = 0;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_info);
        playerUI.MakeChipsForEachPlayer(_allPlayerInfo, myTurn);
        playerUI.GetAllPlayersInfoAndUpdateUI(_allPlayerInfo, myTurn);
        string name = string.Empty;
        for (int i = 0; i < _allPlayerInfo.count; i++)
        {
            if (!_allPlayerInfo.AllPlayersList[i].isInGame)
            {
                count++;
            }
            else
            {
                name = _allPlayerInfo.AllPlayersList[i].playerName;
                if (name == CentralVariables.PLAYERS_NICK)
                {
                    CentralVariables.GAMES_WON_MULTI++;
                    if (chipsCount == 1)
                    {
                        CentralVariables.ONE_CHIP_WIN++;
                        Debug.Log("CentralVariables.ALL_CHIPS_WIN :" + CentralVariables.ALL_CHIPS_WIN);
                    }
                    else if (chipsCount == 36)
                    {
                        CentralVariables.ALL_CHIPS_WIN++;
                    }
                }
            }
        }
        if (count == _allPlayerInfo.count)
        {
            playerUI.ActiveDrawPanel();
        }
        else
        {
            playerUI.ActiveWinLoserPanel(name);
        }
        StartCoroutine(playAgainCounter());
        StartCoroutine(CountDown(20));
        CentralVariables.IS_GAME_END = true;
    }
    /// <summary>
    /// Clears the round's played hands and HIGHEST_CARDS_PLAYED; H_CARDS is left as it is.
    /// </summary>
    private void ResetSelectedCards()
    {
        cardsPlayedSoFar.Clear();
        CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
    }
    /// <summary>
    /// Sent when the game starts. It ends both the deal and the exchange-reply resend loops and
    /// blanks the exchange label.
    /// </summary>
    [PunRPC]
    public void GameStarted()
    {
        isExchangeReplyAcknowledged = true;
        isDealAcknowledged = true;
        CentralVariables.IS_CARDS_DEALT = true;
        CardsToExchange.text = string.Empty;
    }
    [RPC]
    public void GameStartedUnet()
    {
        isExchangeReplyAcknowledged = true;
        isDealAcknowledged = true;
        CentralVariables.IS_CARDS_DEALT = true;
        CardsToExchange.text = string.Empty;
    }
    /// <summary>
    /// Restarts a game in progress. StopAllCoroutines halts every timer and resend loop, and the
    /// table and hand are cleared. The room's turn, card and hand counters are reset. Players still
    /// in the game tell the master how many cards they had tracked before this client confirms the
    /// restart.
    /// </summary>
    [PunRPC]
    public void RestartingGame()
    {
        StopAllCoroutines();
        CardsToExchange.text = string.Empty;
        Debug.Log("RESTARTING GAME...");
        myCard.Clear();
        PlayButton.SetActive(false);
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.PlayIndicationOFF(_allPlayerInfo, myIndex);
        playerUI.numberOfPlayers = GetComponent<MultiplayerManager>().GetConnectedPlayers().Count;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;
        playerUI.ResetPlayerProfileUI();
        GameDeck.DeleteCards();
        GameDeck.ResetDeck();
        GameDeck.MakeDeck();

        ResetSelectedCards();
        myDeck.DeleteCards();
        GetComponent<InputManagerMP>().selectedCard.Clear();
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props.Add(ROOM_PROPERTIES_STRING.CURRENT_TURN, -1);
        props.Add("NUMBER_OFCARDS_PLAYED", 0);
        props.Add(ROOM_PROPERTIES_STRING.CURRENT_HAND_COUNT, 0);
        PhotonNetwork.room.SetCustomProperties(props);

        if (isInGame)
        {
            Debug.Log("CentralVariables.CARDS_TRACK.Count --> " + CentralVariables.CARDS_TRACK.Count);
            myPhotonView.RPC("GetTrackedCardsCountForMaster", PhotonTargets.MasterClient, CentralVariables.CARDS_TRACK.Count);
        }
        myPhotonView.RPC("RPC_RestartingGameCallBack", PhotonTargets.MasterClient);
    }
    /// <summary>
    /// Puts this client back to its pre-deal state: all deal and exchange panels closed, the dealer
    /// flag cleared, dealer, table and hand emptied, and exchange selection turned on.
    /// </summary>
    [PunRPC]
    public void RestartingBeforeDeal()
    {
        CardsToExchange.text = string.Empty;
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
        CentralVariables.IS_REDEAL_MULTIPLAYER = CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING;
        myCard.Clear();
        PlayButton.SetActive(false);
        playerUI.numberOfPlayers = GetComponent<MultiplayerManager>().GetConnectedPlayers().Count;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;
        playerUI.ResetPlayerProfileUI();
        playerUI.DeactiveWaitForDealPanel();
        playerUI.DeactiveDealPanel();
        playerUI.DeactiveAskForExchangePanel();
        playerUI.DeactiveExchangePanel();
        playerUI.DeactiveExchangeButton();
        playerUI.DeactiveGameFinishPanel();
        iAmDealer = false;
        isFirstGame = true;
        doChange = true;
        GetComponent<InputManagerMP>().selectedCard.Clear();
        Dealer.DeleteCards();
        GameDeck.DeleteCards();
        ResetSelectedCards();
        if (myDeck != null)
        {
            myDeck.DeleteCards();
        }
    }
    /// <summary>
    /// Shows the waiting screen while the other players decide on play again.
    /// </summary>
    [PunRPC]
    public void WaitForPlayAgain()
    {
        playerUI.ResetPlayerProfileUI();
        playerUI.DeactiveWinLoserPanel();
        playerUI.ActiveWaitForPlayAgain(true);
    }
    /// <summary>
    /// Full reset for play again: chips back to the starting count, the lead, dealer and spectator
    /// flags cleared, and decks and played hands emptied; then the master is told.
    /// </summary>
    [PunRPC]
    public void SetUpForPlayAgain()
    {


        CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
        CentralVariables.IS_PLAYAGAIN_CLICKED = false;
        playerUI.numberOfPlayers = GetComponent<MultiplayerManager>().GetConnectedPlayers().Count;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;
        playerUI.DeactiveWinLoserPanel();
        playerUI.DeactiveDrawPanel();
        playerUI.DeactiveWaitForPlayAgain();
        playerUI.ResetPlayerProfileUI();
        playerUI.ShowNoPlayerForPlayAgain(false);
        InitializePlayerData();
        iAmDealer = false;
        iAmLeading = false;
        isFirstGame = true;
        isSpectator = false;
        chipsCount = CentralVariables.INITIAL_CHIPS_COUNT;
        Dealer.DeleteCards();
        GameDeck.DeleteCards();
        ResetSelectedCards();
        GetComponent<InputManagerMP>().selectedCard.Clear();
        myCard.Clear();
        myPhotonView.RPC("RPC_PlayAgainCallBack", PhotonTargets.MasterClient);
    }
    /// <summary>
    /// LAN play-again reset; the player count is the connections plus this machine.
    /// </summary>
    [RPC]
    public void SetUpForPlayAgainLAN()
    {
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
        CentralVariables.IS_PLAYAGAIN_CLICKED = false;
        myCard.Clear();
        playerUI.numberOfPlayers = Network.connections.Length + 1;
        playerUI.DeactiveWinLoserPanel();
        playerUI.DeactiveWaitForPlayAgain();
        playerUI.ResetPlayerProfileUI();
        InitializePlayerData();
        iAmDealer = false;
        iAmLeading = false;
        isFirstGame = true;
        chipsCount = CentralVariables.INITIAL_CHIPS_COUNT;
        Dealer.DeleteCards();
        GameDeck.DeleteCards();
        ResetSelectedCards();
        GetComponent<InputManagerMP>().selectedCard.Clear();
        if (Network.isServer)
        {
            GetComponent<MultiplayerManager>().RPC_PlayAgainCallBackLAN();
        }
        else
        {
            myNetworkView.RPC("RPC_PlayAgainCallBackLAN", RPCMode.Server);
        }
    }
    /// <summary>
    /// LAN reset before a redeal, in the same way as RestartingBeforeDeal, after which the server
    /// is told.
    /// </summary>
    [RPC]
    public void SetUpForRedealLAN()
    {
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
        CentralVariables.IS_REDEAL_MULTIPLAYER = CentralVariables.IS_REDEAL_MULTIPLAYER_SETTING;
        myCard.Clear();
        doChange = true;
        PlayButton.SetActive(false);
        playerUI.numberOfPlayers = Network.connections.Length + 1;
        playerUI.ResetPlayerProfileUI();
        playerUI.DeactiveWaitForDealPanel();
        playerUI.DeactiveDealPanel();
        playerUI.DeactiveAskForExchangePanel();
        playerUI.DeactiveExchangePanel();
        playerUI.DeactiveExchangeButton();
        playerUI.DeactiveGameFinishPanel();
        Dealer.DeleteCards();
        GameDeck.DeleteCards();
        ResetSelectedCards();
        if (myDeck != null)
        {
            myDeck.DeleteCards();
        }
        if (Network.isServer)
        {
            GetComponent<MultiplayerManager>().RPC_SetUpForRedealCallBackUNET();
        }
        else
        {
            myNetworkView.RPC("RPC_SetUpForRedealCallBackUNET", RPCMode.Server);
        }
    }
    /// <summary>
    /// Redraws the profiles from a fresh player list, including players who have left.
    /// </summary>
    [PunRPC]
    public void UpdateProfileUI(string infoJson)
    {
        Debug.Log("New1: UpdateProfileUI");
        playerUI.numberOfPlayers = GetComponent<MultiplayerManager>().GetConnectedPlayers().Count;
        playerUI.totalNumberOfPlayers = GetComponent<MultiplayerManager>().GetAllPlayers().Count;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(infoJson);
        Debug.Log("UpdateProfileUI _allPlayerInfo.AllPlayersList.Count: " + _allPlayerInfo.AllPlayersList.Count);
        playerUI.ResetPlayerProfileUI();
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.GetAllPlayersInfoAndUpdateUI(_allPlayerInfo, myIndex, true);
    }
    [RPC]
    public void DisplayNamesUnet()
    {

    }
    /// <summary>
    /// LAN form of GetCardsForDeck.
    /// </summary>
    [RPC]
    public void GetCardsForDeckUnet(string _cardsJson)
    {

        if (myDeck != null)
        {
            Destroy(myDeck.gameObject);
            myDeck = null;
        }

        GameObject g = GameObject.Find("PlayerMP");
        if (g != null)
        {
            Destroy(g);
        }

        GameObject DeckObject = Instantiate(playerPrefab);
        DeckObject.name = "PlayerMP";
        myDeck = DeckObject.GetComponent<DeckViewMP>();

        myDeck.Initialize();
        myDeck.SetDeckViewPosition(GameObject.FindGameObjectWithTag("PlayerDeckPos0").transform);

        CardsJson cardsJson = UtilsScript.GetValueFromJSON<CardsJson>(_cardsJson);
        FinishWaitForDeal();
        MakeDeck(cardsJson.cards);
        playerUI.HideDealer();
    }
    /// <summary>
    /// LAN game setup. The waiting panel is shown without checking isInGame, and the server is told
    /// the player is ready.
    /// </summary>
    [RPC]
    public void SetPlayerUnet(int _numberOfPlayers, string _turnListJson)
    {
        CentralVariables.IS_GAME_STARTED = true;
        SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        Debug.Log("Setting up Player...");
        playerUI.numberOfPlayers = _numberOfPlayers;
        TurnListJson ListOfTurns = UtilsScript.GetValueFromJSON<TurnListJson>(_turnListJson);
        playerUI.UpdateGamePlayUI();
        InitializeGameDeck();
        InitializePlayerInfo();
        playerUI.ActivateWaitForPlayerPanel("Shuffling cards....");
        if (Network.isServer)
        {
            GetComponent<MultiplayerManager>().RPC_PlayerCreatedCallBackUnet();
        }
        else
        {
            GetComponent<NetworkView>().RPC("RPC_PlayerCreatedCallBackUnet", RPCMode.Server);
        }
    }
    /// <summary>
    /// LAN turn assignment: the turn arrives as a plain number and playerInfo is refreshed.
    /// </summary>
    [RPC]
    public void SetTurnUnet(int _turn, bool _isredeal, bool allowOutburst)
    {
        myTurn = _turn;
        CentralVariables.IS_REDEAL_MULTIPLAYER = _isredeal;
        CentralVariables.ALLOW_OUTBURST = allowOutburst;
        SetPlayerInfo();
    }

    /// <summary>
    /// LAN form of MakeGameDeckAndCheckForLead. It has no duplicate check and keeps no leader
    /// history in the room.
    /// </summary>
    [RPC]
    public void MakeGameDeckUnet(string _cardJson)
    {
        isTurnAcknowledged = true;
        SelectedCardJson selectedCardsJson = UtilsScript.GetValueFromJSON<SelectedCardJson>(_cardJson);
        if (cardsPlayedSoFar.Count > 0)
        {
            if (iPlayedHand)
            {
                if (MyCardsAreGreater() || IsAllFiveOfSpades(myCard) || IsAllThreeOfClubs(myCard))
                {
                    iAmLeading = true;
                    CentralVariables.H_CARDS.Clear();
                    CentralVariables.H_CARDS.AddRange(selectedCardsJson.cards);
                    CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
                    CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
                    CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
                    CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(selectedCardsJson.cards);
                    CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);
                }
                else
                {
                    GetComponent<MenuMultiplayer>().DebugText("-----> VISUAL BUG >>> i am not leading");
                    CheckForHighestCardVisual(selectedCardsJson.cards);
                    iAmLeading = false;
                }

                CardsPlayedSoFar obj = new CardsPlayedSoFar();
                obj.cardsPlayed = selectedCardsJson.cards;
                cardsPlayedSoFar.Add(obj);
            }
            else
            {
                if (iAmLeading)
                {
                    if (CentralVariables.IS_LAST_HAND)
                    {
                        if (!CardsAreEqual(selectedCardsJson.cards))
                        {
                            if (MyCardsAreGreaterOrEqualThanCardsPlayed(selectedCardsJson.cards) || IsAllFiveOfSpades(myCard) || IsAllThreeOfClubs(myCard))
                            {
                                iAmLeading = true;
                            }
                            else
                            {
                                iAmLeading = false;
                            }
                        }
                    }
                    else
                    {
                        if (MyCardsAreGreaterThanCardsPlayed(selectedCardsJson.cards) || IsAllFiveOfSpades(myCard) || IsAllThreeOfClubs(myCard))
                        {
                            iAmLeading = true;
                        }
                        else
                        {
                            iAmLeading = false;
                        }
                    }
                }
                else
                {

                }
                //setting the highest cards list for visual glow
                if (CardsPlayedAreGreater(selectedCardsJson.cards) || IsAllFiveOfSpades(selectedCardsJson.cards) || IsAllThreeOfClubs(selectedCardsJson.cards))
                {
                    CentralVariables.H_CARDS.Clear();
                    CentralVariables.H_CARDS.AddRange(selectedCardsJson.cards);
                    CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
                    CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
                    CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
                    CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(selectedCardsJson.cards);
                    CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);
                }
                else
                {
                    CheckForHighestCardVisual(selectedCardsJson.cards);
                }
                //saving the cards played
                CardsPlayedSoFar obj = new CardsPlayedSoFar();
                obj.cardsPlayed = selectedCardsJson.cards;
                cardsPlayedSoFar.Add(obj);
            }
        }
        else
        {
            if (iPlayedHand)
            {
                iAmLeading = true;
            }
            else
            {
                // other players play in the game
                iAmLeading = false;
            }
            CentralVariables.H_CARDS.Clear();
            CentralVariables.H_CARDS.AddRange(selectedCardsJson.cards);
            CentralVariables.H_CARDS = CentralVariables.BubbleSort(CentralVariables.H_CARDS);
            CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
            CardsPlayedSoFar obj = new CardsPlayedSoFar();
            selectedCardsJson.cards = CentralVariables.BubbleSort(selectedCardsJson.cards);
            obj.cardsPlayed = selectedCardsJson.cards;
            CentralVariables.HIGHEST_CARDS_PLAYED.Clear();
            CentralVariables.HIGHEST_CARDS_PLAYED.AddRange(selectedCardsJson.cards);
            CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);

            cardsPlayedSoFar.Add(obj);
        }
        selectedCardsJson.cards = CentralVariables.BubbleSort(selectedCardsJson.cards);
        for (int i = 0; i < selectedCardsJson.cards.Count; i++)
        {
            GameDeck.PushInCardToDeck(selectedCardsJson.cards[i]);
        }
        GameDeck.MakeDeck();
        GameDeck.ShowCard();
        myDeck.MakeDeck();
        myDeck.ShowCard();
        CentralVariables.SWAP_HIGHEST_CARD_POSITION = false;
        CentralVariables.IS_SMALLESTCARDS_PLAYED = false;
        iPlayedHand = false;
    }
    private void DisplayAllPlayersInfo()
    {
        for (int i = 0; i < _allPlayerInfo.count; i++)
        {
        }
    }
    /// <summary>
    /// Empties the stored player list.
    /// </summary>
    private void FlushAllPlayersInfo()
    {
        _allPlayerInfo.count = 0;
        _allPlayerInfo.AllPlayersList.Clear();
    }
    /// <summary>
    /// LAN form of PlayHand. The turn is matched by myTurn, and redeal is cleared only on the
    /// client whose turn it is.
    /// </summary>
    [RPC]
    public void PlayHandUnet(int _turn, string _infoJson)
    {
        playerUI.IsMyTurn = false;
        playerUI.TurnTapToExtendOFF();
        playerUI.PanelOutburst.SetActive(false);
        if (doChange)
        {
            doChange = false;
            CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
        }
        CentralVariables.IS_EXCHANGING_FINISHED = true;
        _allPlayerInfo = UtilsScript.GetValueFromJSON<AllPlayersInfo>(_infoJson);
        currentTurn = _turn;
        CentralVariables.IS_HAND_PLAYED = false;
        playerUI.HideRestartPanel();
        Debug.Log("Current Turn -> " + currentTurn + " My Turn -> " + myTurn);
        playerUI.PlayIndicationOnOLD(currentTurn, _allPlayerInfo, myTurn);
        if (myTurn == _turn)
        {
            highlightCards.ShowCardsPlayerCanPlay(myDeck);
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1f);
            if (CentralVariables.isVibrationAllowed)
            {
                Handheld.Vibrate();
            }
            isMyTurn = true;
            canPlay = true;
            {
                if (_turn == 0 && CentralVariables.IS_REDEAL_MULTIPLAYER && CheckForReDeal() && !DidRedeal)
                {
                    DidRedeal = false;
                    playerUI.ActiveRedealPanel();
                }
                else
                {
                    DidRedeal = false;
                    MyTurn();
                }
            }
            CentralVariables.IS_REDEAL_MULTIPLAYER = false;
        }
    }
    /// <summary>
    /// Redraws the exchange turn marker from the stored list and currentTurn.
    /// </summary>
    [PunRPC]
    void ResetPlayerIndication()
    {
        playerUI.leftPlayers = GetComponent<MultiplayerManager>().leftPlayersInfo;
        playerUI.PlayIndicationOn_Exchange(_allPlayerInfo, myTurn, currentTurn);
    }

    [RPC]
    void ResetPlayerIndicationUnet()
    {
        playerUI.PlayIndicationOnOLD(currentTurn, _allPlayerInfo, myTurn);
    }

    [PunRPC]
    public void DeactivateWaitForPlayers()
    {
        playerUI.DeactivateWaitForPlayerPanel();
    }
    [RPC]
    public void DeactivateWaitForPlayersUnet()
    {
        playerUI.DeactivateWaitForPlayerPanel();
    }
    /// <summary>
    /// Hides the waiting panel after 4 seconds.
    /// </summary>
    IEnumerator DelayForSettingUpPlayers()
    {
        yield return new WaitForSeconds(4f);
        playerUI.DeactivateWaitForPlayerPanel();
    }
    /// <summary>
    /// Sorts copies so myCard itself is left untouched. True when every position of the played hand
    /// has the same value as this player's hand: sorted values [7,7] against [7,7] are equal, while
    /// [7,8] against [7,7] are not.
    /// </summary>
    private bool CardsAreEqual(List<int> _cardsPlayed)
    {
        List<int> tempMycards = new List<int>();
        List<int> tempCardsPlayed = new List<int>();
        tempMycards.AddRange(myCard);
        tempCardsPlayed.AddRange(_cardsPlayed);
        tempMycards = CentralVariables.BubbleSortA(tempMycards);
        tempCardsPlayed = CentralVariables.BubbleSortA(tempCardsPlayed);
        for (int i = 0; i < _cardsPlayed.Count; i++)
        {
            if (CardsValue.GetValueOfCard(tempMycards[i]) != CardsValue.GetValueOfCard(tempCardsPlayed[i]))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// For hands of more than one card, true when some sorted position is below the played card
    /// while the first position is at least the played first position. With sorted values [10,4]
    /// against [9,6], the second position is lower and the first is not, so the result is true. A
    /// single card gives false.
    /// </summary>
    private bool IsException(List<int> _myCards, List<int> _cardsPlayed)
    {
        if (_myCards.Count > 1)
        {
            bool isGreat = false;
            _myCards = CentralVariables.BubbleSort(_myCards);
            _cardsPlayed = CentralVariables.BubbleSort(_cardsPlayed);

            for (int i = 0; i < _myCards.Count; i++)
            {
                if (CardsValue.GetValueOfCard(_myCards[i]) < CardsValue.GetValueOfCard(_cardsPlayed[i]))
                {
                    isGreat = true;
                    break;
                }
            }
            if (isGreat)
            {
                if (CardsValue.GetValueOfCard(_myCards[0]) >= CardsValue.GetValueOfCard(_cardsPlayed[0]))
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        return false;
    }
    /// <summary>
    /// True when some card has value 18 and the last card whose value is not 18 has value 3, since
    /// any other value after a 3 clears that flag. Values 3, 18 give true; values 3, 7, 18 give
    /// false.
    /// </summary>
    private bool IsAllThreeOfClubs(List<int> _cards)
    {
        bool isTwoThreeOfClub = false;
        bool isThreeThreeOfClub = false;

        for (int i = 0; i < _cards.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_cards[i]) == 18)
            {
                isTwoThreeOfClub = true;
            }
            else if (CardsValue.GetValueOfCard(_cards[i]) == 3)
            {
                isThreeThreeOfClub = true;
            }
            else
            {
                isThreeThreeOfClub = false;
            }
        }
        if (isThreeThreeOfClub && isTwoThreeOfClub)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// The same test with values 17 and 5.
    /// </summary>
    private bool IsAllFiveOfSpades(List<int> _cards)
    {
        bool isTwoFiveOfSpades = false;
        bool isThreeFiveOfSpades = false;

        for (int i = 0; i < _cards.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_cards[i]) == 17)
            {
                isTwoFiveOfSpades = true;
            }
            else if (CardsValue.GetValueOfCard(_cards[i]) == 5)
            {
                isThreeFiveOfSpades = true;
            }
            else
            {
                isThreeFiveOfSpades = false;
            }
        }
        if (isThreeFiveOfSpades && isTwoFiveOfSpades)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// True when this player's last hand is, position by position, at least every hand played
    /// earlier this round. Sorted values [9,9] against earlier hands [8,8] and [9,7] give true;
    /// against [10,10] they give false.
    /// </summary>
    private bool MyCardsAreGreater()
    {
        List<int> sortedMyCard = myCard;
        sortedMyCard = CentralVariables.BubbleSortA(sortedMyCard);
        for (int i = 0; i < cardsPlayedSoFar.Count; i++)
        {
            List<int> tempCardsPlayed = cardsPlayedSoFar[i].cardsPlayed;
            tempCardsPlayed = CentralVariables.BubbleSortA(tempCardsPlayed);
            for (int j = 0; j < sortedMyCard.Count; j++)
            {
                if (CardsValue.GetValueOfCard(sortedMyCard[j]) < CardsValue.GetValueOfCard(tempCardsPlayed[j]))
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Returns false when the played hand is a special combination. Otherwise it returns true as
    /// soon as one position of this player's hand is above the played card at that position, so a
    /// lower earlier position does not decide. Sorted values [5,9] against [7,8] give true at the
    /// second position; [7,8] against [7,8] give false.
    /// </summary>
    private bool MyCardsAreGreaterThanCardsPlayed(List<int> _cardsPlayed)
    {
        List<int> sortedMyCard = myCard;
        sortedMyCard = CentralVariables.BubbleSortA(sortedMyCard);
        _cardsPlayed = CentralVariables.BubbleSortA(_cardsPlayed);
        bool CardsAreGreater = false;
        if (IsAllThreeOfClubs(_cardsPlayed))
        {
            return false;
        }
        if (IsAllFiveOfSpades(_cardsPlayed))
        {
            return false;
        }
        for (int k = 0; k < _cardsPlayed.Count; k++)
        {
            if (CardsValue.GetValueOfCard(sortedMyCard[k]) <= CardsValue.GetValueOfCard(_cardsPlayed[k]))
            {
                CardsAreGreater = false;

            }
            else
            {
                CardsAreGreater = true;
                break;
            }
        }
        return CardsAreGreater;
    }
    /// <summary>
    /// False when the played hand is a special combination; otherwise true only when no position of
    /// this player's hand is below the played hand.
    /// </summary>
    private bool MyCardsAreGreaterOrEqualThanCardsPlayed(List<int> _cardsPlayed)
    {
        List<int> sortedMyCard = myCard;
        sortedMyCard = CentralVariables.BubbleSortA(sortedMyCard);
        _cardsPlayed = CentralVariables.BubbleSortA(_cardsPlayed);
        if (IsAllThreeOfClubs(_cardsPlayed))
        {
            return false;
        }
        if (IsAllFiveOfSpades(_cardsPlayed))
        {
            return false;
        }
        for (int k = 0; k < _cardsPlayed.Count; k++)
        {
            if (CardsValue.GetValueOfCard(sortedMyCard[k]) < CardsValue.GetValueOfCard(_cardsPlayed[k]))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// False for a special combination, which the callers test separately. Otherwise true only when
    /// every position is strictly above the same position in every earlier hand of the round, so a
    /// tie at any position gives false.
    /// </summary>
    private bool CardsPlayedAreGreater(List<int> _cards)
    {
        List<int> selectedCards = _cards;
        selectedCards = CentralVariables.BubbleSortA(selectedCards);
        if (IsAllThreeOfClubs(_cards))
        {
            return false;
        }
        if (IsAllFiveOfSpades(_cards))
        {
            return false;
        }
        for (int i = 0; i < cardsPlayedSoFar.Count; i++)
        {
            List<int> tempCardsPlayed = cardsPlayedSoFar[i].cardsPlayed;
            tempCardsPlayed = CentralVariables.BubbleSortA(tempCardsPlayed);
            for (int j = 0; j < selectedCards.Count; j++)
            {
                if (CardsValue.GetValueOfCard(selectedCards[j]) <= CardsValue.GetValueOfCard(tempCardsPlayed[j]))
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Yes sets the redeal, time-out and hand-played flags and asks the master for a redeal. No
    /// clears the redeal flag and starts the timed turn through MyTurn.
    /// </summary>
    public void RedealOrNot(bool _doRedeal)
    {
        if (_doRedeal)
        {
            DidRedeal = true;
            CentralVariables.IS_REDEAL = true;
            playerUI.DeactiveRedealPanel();
            CentralVariables.IS_TIMED_OUT = true;
            CentralVariables.IS_HAND_PLAYED = true;
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                myPhotonView.RPC("Redeal", PhotonTargets.MasterClient);
            }
            else
            {
                if (Network.isServer)
                {
                    GetComponent<MultiplayerManager>().RedealUnet();
                }
                else
                {
                    myNetworkView.RPC("RedealUnet", RPCMode.Server);
                }
            }
            GetComponent<MenuMultiplayer>().DebugText("REDEAL...");
        }
        else
        {
            CentralVariables.IS_REDEAL = false;
            playerUI.DeactiveRedealPanel();
            MyTurn();
        }
    }
    /// <summary>
    /// Starts this player's timed turn. It resets the play flags, shows the play button and
    /// restarts the timeout, stopping any earlier timer first.
    /// </summary>
    public void MyTurn()
    {
        CentralVariables.IS_TIMED_OUT = false;
        CentralVariables.IS_HAND_PLAYED = false;
        CentralVariables.IS_PLAY_BUTTON_PRESSED = false;

        PlayButton.SetActive(true);
        playerUI.IsMyTurn = true;

        if (MyTurnCoroutine != null)
        {
            StopCoroutine(MyTurnCoroutine);
        }
        MyTurnCoroutine = StartCoroutine(TimeOut());
    }

    /// <summary>
    /// Picks as many of the smallest cards as the current highest hand has, or a single smallest
    /// card when the table is empty.
    /// </summary>
    private List<int> GetSmallestCard()
    {
        if (CentralVariables.HIGHEST_CARDS_PLAYED.Count > 0)
        {
            return myDeck.GetSmallestCards(CentralVariables.HIGHEST_CARDS_PLAYED.Count);
        }
        else
        {
            return myDeck.GetSmallestCard();
        }
    }
    /// <summary>
    /// After TIMEOUT_DELAY seconds, plays the smallest cards for the player unless the play button
    /// was pressed first.
    /// </summary>
    private IEnumerator TimeOut()
    {
        yield return new WaitForSeconds(CentralVariables.TIMEOUT_DELAY);
        List<int> _card = GetSmallestCard();

        if (!CentralVariables.IS_PLAY_BUTTON_PRESSED)
        {
            Play(_card);
            GetComponent<InputManagerMP>().selectedCard.Clear();
        }
    }
    /// <summary>
    /// Rebuilds the hand and confirms to the master.
    /// </summary>
    [PunRPC]
    public void ResetDeck()
    {
        myDeck.ResetDeck();
        myDeck.MakeDeck();
        myDeck.ShowCard();
        myPhotonView.RPC("RPC_ResetDeckCallBack", PhotonTargets.MasterClient);
    }

    /// <summary>
    /// Publishes the played cards in this player's Photon properties as "_cards0", "_cards1" and so
    /// on. The round-end search reads them to find who holds a winning hand.
    /// </summary>
    public void SetCardsInPlayerCustomProperties(List<int> _cards)
    {
        // Sorted before publishing, so each position matches the sorted hands compared at round
        // end.
        _cards = CentralVariables.BubbleSort(_cards);
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        for (int i = 0; i < _cards.Count; i++)
        {
            props.Add("_cards" + i, _cards[i]);
        }
        // A null value removes the higher entries left from an earlier hand of more cards.
        for (int i = _cards.Count; PhotonNetwork.player.CustomProperties.ContainsKey("_cards" + i); i++)
        {
            props.Add("_cards" + i, null);
        }
        PhotonNetwork.player.SetCustomProperties(props);
    }

    /// <summary>
    /// Scans the other players and returns the first whose published card at any position equals
    /// the highest hand's card at that position; one matching position is enough. Returns -1 when
    /// none match.
    /// </summary>
    public int CheckIfTheHighestCardBelongsToAnyConnectedPlayer(List<int> _highestCards)
    {
        for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++)
        {
            for (int j = 0; j < _highestCards.Count; j++)
            {
                if (PhotonNetwork.otherPlayers[i].CustomProperties.ContainsKey("_cards" + j) &&
                    (int)PhotonNetwork.otherPlayers[i].CustomProperties["_cards" + j] == _highestCards[j])
                {
                    return GetPlayerIndexRelativeToPhoton(PhotonNetwork.otherPlayers[i].ID);
                }
            }
        }
        return -1;
    }
    /// <summary>
    /// Maps a Photon ID to its player index in _allPlayerInfo, or -1 if the ID is not listed.
    /// </summary>
    public int GetPlayerIndexRelativeToPhoton(int _photonID)
    {
        for (int i = 0; i < _allPlayerInfo.AllPlayersList.Count; i++)
        {
            if (_allPlayerInfo.AllPlayersList[i].playerID == _photonID)
            {
                return _allPlayerInfo.AllPlayersList[i].playerIndex;
            }
        }
        return -1;
    }
    /// <summary>
    /// Puts the given cards down, from the play button or from the timeout. StopAllCoroutines first
    /// ends the timeout and any other coroutine on this component. The cards then leave the hand,
    /// become myCard and are published, and the hand is sent to the master until acknowledged.
    /// </summary>
    public void Play(List<int> _cards)
    {
        playerUI.TurnTapToExtendOFF();
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Play, 1f);
        CentralVariables.IS_HAND_PLAYED = true;
        CentralVariables.IS_TIMED_OUT = true;
        CentralVariables.TOTAL_HANDS_PLAYED++;
        StopAllCoroutines();
        PlayButton.SetActive(false);
        myDeck.PopOutCardsFromDeck(_cards);
        myCard.Clear();
        myCard.TrimExcess();
        myCard.AddRange(_cards);
        SetCardsInPlayerCustomProperties(_cards);
        iPlayedHand = true;
        isMyTurn = false;
        StartCoroutine(AskForAcknowledgementFromMasterAsync(_cards));
    }
    /// <summary>
    /// Resends the played hand to the master every 4 seconds until MakeGameDeckAndCheckForLead sets
    /// isTurnAcknowledged.
    /// </summary>
    IEnumerator AskForAcknowledgementFromMasterAsync(List<int> _cards)
    {
        isTurnAcknowledged = false;
        SelectedCardJson selectedCardsJson = new SelectedCardJson();
        selectedCardsJson.cards = _cards;


        bool AddedCardsCountToPlayerProperties = false;
        string selectedCards = UtilsScript.GetJSONFromObject(selectedCardsJson);
        while (!isTurnAcknowledged)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                PhotonView photonView = PhotonView.Get(this);
                Debug.Log("Sending Turn: turn : " + myTurn);
                photonView.RPC("RPC_PlayHandCallBack", PhotonTargets.MasterClient, selectedCards, myTurn);
                // The running NUMBER_OFCARDS_PLAYED count is raised only on the first send, so
                // resends do not count a hand twice: 3 cards before and 2 played gives 5.
                if (!AddedCardsCountToPlayerProperties)
                {
                    AddedCardsCountToPlayerProperties = true;
                    ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
                    int countOfCardsPlayed = 0;
                    if (PhotonNetwork.player.CustomProperties.ContainsKey("NUMBER_OFCARDS_PLAYED"))
                    {
                        countOfCardsPlayed = (int)PhotonNetwork.player.CustomProperties["NUMBER_OFCARDS_PLAYED"];
                    }
                    countOfCardsPlayed += _cards.Count;
                    properties.Add("NUMBER_OFCARDS_PLAYED", countOfCardsPlayed);
                    PhotonNetwork.player.SetCustomProperties(properties);
                    if (isTurnAcknowledged)
                    {
                        break;
                    }
                }
            }
            else
            {
                if (Network.isServer)
                {
                    GetComponent<MultiplayerManager>().RPC_PlayHandCallBackUnet(selectedCards);
                }
                else
                {
                    GetComponent<NetworkView>().RPC("RPC_PlayHandCallBackUnet", RPCMode.Server, selectedCards);
                }
            }
            if (!isTurnAcknowledged)
            {
                yield return new WaitForSeconds(2);
            }
            else
            {
                break;
            }
            if (!isTurnAcknowledged)
            {
                yield return new WaitForSeconds(2);
            }
            else
            {
                break;
            }
        }
        // Once the hand is confirmed, this client is no longer the dealer.
        iAmDealer = false;
    }
    /// <summary>
    /// Stops every coroutine on this component after one second.
    /// </summary>
    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(1f);
        StopAllCoroutines();
    }
    /// <summary>
    /// An empty list leaves CARDS_TRACK as it was, so an emptied hand does not erase the last saved
    /// one.
    /// </summary>
    private void SaveCards(List<int> _cards)
    {
        if (_cards.Count > 0)
        {
            CentralVariables.CARDS_TRACK.Clear();
            CentralVariables.CARDS_TRACK.AddRange(_cards);
        }
    }
    #endregion Player setup and turn assignment
}
