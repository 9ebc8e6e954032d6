/*
 * Runs a single-player card match in Unity: one human seat and AI seats play hands from a shared
 * table deck, cards are drawn from a dealer deck, and chips are lost until seats drop out. A game
 * moves through coroutines and callbacks in a fixed chain: InitializeGame, DealAnimation,
 * CheckForExchange, SetNumberOfCardsToExchange, Exchange or StartWithoutExchange, CheckForReDeal,
 * StartGameLoop, StartGame and then the GAME loop. GAME polls every frame and starts a turn only
 * while CentralVariables.IS_GAME_RUNNING is set; each turn clears that flag and the turn's
 * callback sets it again. When every seat in turnsList has played, the hand loser from Checker
 * either leads the next round (InitializeNextRound, StartNextRound) or, on the last hand, loses
 * chips, and GameEnd removes busted seats and shows the result or the continue panel. Much of the
 * state is shared through static CentralVariables fields and the turnsList of seat indices.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the match state for one scene, so the DeckView objects in Players keep their seat order
/// until GameEnd removes a busted seat and shifts every later index down by one.
/// </summary>
public class SinglePlayerGameController : MonoBehaviour
{
    /// <summary>
    /// Upper bound on the cards dealt in total. DealCardsToPlayers lowers the hand size until hand
    /// size times seats fits: 7 cards for 9 seats is 63, over 54, so the hand drops to 6 and 54
    /// cards are dealt.
    /// </summary>
    public int totalNumberOfCards = 54;
    /// <summary>
    /// Hand size for the first game. DealCardsToPlayers overwrites it from
    /// CentralVariables.HAND_LOSER_CARD_VALUE, which InitializeGame seeds from this field on a new
    /// game and GameEnd later sets to the loser's card value.
    /// </summary>
    public int numberOfCardsToDeal = 7;

    /// <summary>
    /// Fetched in Start from the same GameObject; it names the hand loser or losers and the card
    /// value that sets the chip loss.
    /// </summary>
    private Checker checker;

    /// <summary>
    /// Read only for the first hand of the first game; when false, seat 0 deals first, and later
    /// dealers always come from Loser.
    /// </summary>
    public bool MakeRandomDealer = false;

    /// <summary>
    /// Seat indices in playing order, built by MakeTurnsList starting right after the dealer, so
    /// the dealer plays last and the entry at Count - 2 is the seat just before the dealer, the one
    /// that picks the exchange count.
    /// </summary>
    [HideInInspector]
    public List<int> turnsList = new List<int>();

    /// <summary>
    /// Seat indices returned by the last-hand check; SubtractChips charges each of them and GameEnd
    /// reads them to remove busted seats.
    /// </summary>
    private List<int> multipleLosers = new List<int>();

    /// <summary>
    /// Lets SetDealer pick the opening dealer once; every later call takes the dealer from Loser.
    /// </summary>
    private bool isFirstHand = true;
    /// <summary>
    /// Seat indices of the players busted in the latest GameEnd; a new game starts it with -1.
    /// </summary>
    private List<int> loserIndex = new List<int>();
    public UI_Player uiPlayer;
    public GameDataTemp gameData;

    public DealCardInput dealCardInput;
    /// <summary>
    /// Seat count for the current game; set from CentralVariables on a new game and from the
    /// surviving seats in ResetAll.
    /// </summary>
    public int numberOfPlayers;

    /// <summary>
    /// Exchange count being chosen; the buttons and slider change it and SetNumberOfCardsToExchange
    /// commits it.
    /// </summary>
    public int numberOfCardsToExchange;
    public Transform dealerDeckPosition;
    public Transform posGameDeck;
    public Transform firstCardPosition;
    /// <summary>
    /// Profile slots around the table; seats are spread across them with a step of slot count
    /// divided by seat count.
    /// </summary>
    public Transform[] playerDeckPositions;
    public GameObject playerPrefab;
    public GameObject dealerPrefab;
    public GameObject chipPrefabGreen;
    public GameObject chipPrefabYellow;
    /// <summary>
    /// Table deck that collects played cards; built from playerPrefab and marked isGameDeck.
    /// </summary>
    private DeckView gameDeckPool;
    /// <summary>
    /// Deck that cards are drawn from when dealing and exchanging.
    /// </summary>
    private DeckView Dealer;
    /// <summary>
    /// One DeckView per seat; CreatePlayers makes seat 0 the human seat.
    /// </summary>
    private List<DeckView> Players;
    /// <summary>
    /// Seat index of the latest hand loser; it leads the next round and, after GameEnd, deals the
    /// next game.
    /// </summary>
    private int Loser;
    /// <summary>
    /// Seat index of the dealer; MakeTurnsList starts the turn order at the seat after it.
    /// </summary>
    private int randomDealer;

    /// <summary>
    /// Ends the GAME loop when set; cleared again by ResetLocalVariables.
    /// </summary>
    private bool isGameEnd;
    /// <summary>
    /// Set by a turn callback once every seat in turnsList has played; GAME then settles the hand.
    /// </summary>
    private bool isRoundEnd;

    /// <summary>
    /// ShowPlayerDeck reveals the human's cards only while this is false.
    /// </summary>
    private bool isPlayerDeckVisible;

    /// <summary>
    /// Seat count fixed at the start of a new game; ResetPlayers spaces surviving seats by it
    /// rather than by the current count.
    /// </summary>
    public int numberOfPlayerProfiles;

    public GameObject CardImageForAnimation;



    /// <summary>
    /// Keeps Exchange from starting a second seat while one seat's exchange callback is still
    /// pending.
    /// </summary>
    private bool isExchanging;
    /// <summary>
    /// Position in turnsList of the seat whose turn comes next.
    /// </summary>
    private int handCount;

    /// <summary>
    /// Set while the human's turn is pending, so GAME will not start an AI turn in the meantime.
    /// </summary>
    [HideInInspector]
    public bool isPlayersTurn = false;
    /// <summary>
    /// Set while an AI turn is pending, so GAME will not start the human's turn in the meantime.
    /// </summary>
    public bool isAIsTurn = false;

    /// <summary>
    /// Stops StartGame and StartNextRound from running a second GAME loop at the same time.
    /// </summary>
    private bool isGameCoroutineRunning = false;


    /// <summary>
    /// Keeps the screen awake, caches Checker, marks the game as started and starts the background
    /// track.
    /// </summary>
    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        checker = GetComponent<Checker>();
        CentralVariables.IS_GAME_STARTED = true;
        SoundManager.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
    }

    public DeckView GetGameDeck()
    {

        return gameDeckPool;

    }

    public DeckView GetDealerDeck()
    {
        return Dealer;
    }

    /// <summary>
    /// Looks only at seat 0: the loop returns on its first pass, giving seat 0 if it is the human
    /// seat and null otherwise.
    /// </summary>
    public DeckView GetPlayer()
    {
        for (int i = 0; i < Players.Count; i++)
        {
            if (Players[i].isPlayer)
            {
                return Players[i];
            }
            else
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Entry point for each game, both the first one and each one after ContinueForNextGame.
    /// </summary>
    public void InitializeGame()
    {

        dealerDeckPosition.gameObject.SetActive(true);
        CentralVariables.NEW_HIGHEST_CARD = -1;
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = true;
        // On a new game the seat count comes from CentralVariables; otherwise numberOfPlayers
        // keeps the survivor count that ResetAll set.
        if (CentralVariables.IS_NEW_GAME)
        {
            numberOfPlayers = CentralVariables.NUMBER_OF_PLAYERS_SINGLEPLAYER;
            numberOfPlayerProfiles = CentralVariables.NUMBER_OF_PLAYERS_SINGLEPLAYER;
        }
        numberOfCardsToExchange = 0;
        turnsList.Clear();
        // More than 10 seats only logs, so nothing is created and no game starts.
        if (numberOfPlayers <= 10)
        {
            CentralVariables.IS_GAME_RUNNING = true;
            CreateDealer();
            // A new game builds fresh seats with 36 chips each; a continued game reuses the
            // surviving DeckViews through ResetPlayers.
            if (CentralVariables.IS_NEW_GAME)
            {
                loserIndex.Add(-1);
                CentralVariables.IS_NEW_GAME = false;
                CentralVariables.HAND_LOSER_CARD_VALUE = numberOfCardsToDeal;
                CreatePlayers(numberOfPlayers);
            }
            else
            {
                ResetPlayers(numberOfPlayers);
            }
            // The table deck and seats must exist before SetDealer marks a dealer and
            // DealAnimation deals.
            CreateGameDeck();
            SetDealer();

            // An AI dealer deals at once; a human dealer's deal waits for dealCardInput, and a
            // false result leaves the game waiting at this step.
            if (!Players[randomDealer].isPlayer)
            {
                StartCoroutine(DealAnimation());
            }
            else
            {

                dealCardInput.WaitForPlayerToDeal((success) =>
                {
                    if (success)
                    {
                        StartCoroutine(DealAnimation());
                    }
                });
            }

        }
        else
        {
            Debug.Log("[ Exception ]: Player Limit is 9.");
        }
    }

    /// <summary>
    /// Shuffles, waits a moment, deals, then builds turnsList, which CheckForExchange needs because
    /// it reads turnsList[Count - 2].
    /// </summary>
    private IEnumerator DealAnimation()
    {
        Dealer.ShuffleDeck();

        var jumpFactor = playerDeckPositions.Length / numberOfPlayerProfiles;

        yield return new WaitForSeconds(0.1f);

        DealCardsToPlayers();
        MakeTurnsList();
        StartCoroutine(CheckForExchange());
    }

    /// <summary>
    /// Clears the per-round globals, then FirstPlayerToStart sets the dealer index so the hand
    /// loser leads the next round.
    /// </summary>
    public void InitializeNextRound()
    {
        CentralVariables.CARDS_PLAYED.Clear();
        CentralVariables.IS_LAST_HAND = false;
        CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = false;
        CentralVariables.NEW_HIGHEST_CARD = -1;
        if (numberOfPlayers <= 10)
        {
            FirstPlayerToStart();
            StartCoroutine(StartNextRound());
        }
        else
        {
            Debug.Log("[ Exception ]: Player Limit is 9.");
        }
    }

    /// <summary>
    /// Exchange happens only while the dealer still holds at least one card per seat; otherwise the
    /// count is committed as 0 after one frame.
    /// </summary>
    private IEnumerator CheckForExchange()
    {
        if (Dealer.values.Count >= numberOfPlayers)
        {
            Players[turnsList[turnsList.Count - 2]].message.text = "Choosing Number of Exchange";
            Players[turnsList[turnsList.Count - 2]].messagePanel.SetActive(true);
            // The human chooser gets the exchange panel preset to the largest allowed count: the
            // hand size, or the dealer's cards divided by the seats if that is smaller. Example:
            // 54 cards, 4 seats of 7 leaves 26, 26 / 4 = 6, so the preset is 6.
            if (Players[turnsList[turnsList.Count - 2]].isPlayer)
            {
                yield return new WaitForSeconds(0f);
                CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = 0;
                uiPlayer.ExchangePanel.SetActive(true);
                if (Dealer.values.Count / numberOfPlayers >= numberOfCardsToDeal)
                {
                    numberOfCardsToExchange = numberOfCardsToDeal;
                    uiPlayer.NumberOfExchange.text = numberOfCardsToExchange + "";
                }
                else
                {
                    numberOfCardsToExchange = Dealer.values.Count / numberOfPlayers;
                    uiPlayer.NumberOfExchange.text = (Dealer.values.Count / numberOfPlayers) + "";
                }
            }
            else
            {
                yield return new WaitForSeconds(3f);
                // decision is 0 to 3, so values 0 to 2 (three in four) exchange; 3 means no
                // exchange.
                var decision = UnityEngine.Random.Range(0, 4);
                Debug.Log("RANDOM Decision If AI Wants to Exchange or Not----> " + (decision <= 2));
                if (Dealer.values.Count / numberOfPlayers >= numberOfCardsToDeal)
                {
                    numberOfCardsToExchange = numberOfCardsToDeal;
                }
                else
                {
                    numberOfCardsToExchange = Dealer.values.Count / numberOfPlayers;
                }
                // Integer Random.Range excludes its upper bound, so rand runs from 0 to the limit
                // minus 2. Example: limit 6 gives 0 to 4; a limit of 1 gives Range(0, 0), which
                // returns 0.
                int rand = UnityEngine.Random.Range(0, numberOfCardsToExchange - 1);
                if (decision <= 2)
                {
                    SetNumberOfCardsToExchange(rand);
                }
                else
                {
                    SetNumberOfCardsToExchange(0);
                }
            }
        }
        else
        {
            yield return null;
            SetNumberOfCardsToExchange(0);
        }

    }

    public void GetNumberOfExchange(float val)
    {
        // When the dealer's per-player share is smaller than a hand, the slider's limit is that
        // share, as for the buttons. The int cast drops the fraction.
        if (Dealer.values.Count / numberOfPlayers < numberOfCardsToDeal)
        {
            Debug.Log("Game Deck: " + Dealer.values.Count);
            float valOut = ClampRange.Clamp(0, 1, 0, Dealer.values.Count / numberOfPlayers, val);
            uiPlayer.NumberOfExchange.text = ((int)valOut) + "";
            numberOfCardsToExchange = (int)valOut;
        }
        else
        {
            float valOut = ClampRange.Clamp(0, 1, 0, numberOfCardsToDeal, val);
            uiPlayer.NumberOfExchange.text = ((int)valOut) + "";
            numberOfCardsToExchange = (int)valOut;
        }
    }

    /// <summary>
    /// Raises the count by one up to the smaller of the dealer's per-seat share and the hand size,
    /// the same limit CheckForExchange presets.
    /// </summary>
    public void IncreaseCardsForExchange()
    {
        if (numberOfCardsToExchange < (Dealer.values.Count / numberOfPlayers) && numberOfCardsToExchange < numberOfCardsToDeal)
        {
            numberOfCardsToExchange++;
            uiPlayer.NumberOfExchange.text = numberOfCardsToExchange + "";
        }
    }

    /// <summary>
    /// The buttons never go below 1; a count of 0 comes only from the slider or the AI.
    /// </summary>
    public void DecreaseCardsForExchange()
    {
        if (numberOfCardsToExchange > 1)
        {
            numberOfCardsToExchange--;
            uiPlayer.NumberOfExchange.text = numberOfCardsToExchange + "";
        }
    }

    /// <summary>
    /// Commits the count chosen on the exchange panel.
    /// </summary>
    public void SetExchange()
    {
        SetNumberOfCardsToExchange(numberOfCardsToExchange);
    }

    /// <summary>
    /// Hides the chooser's message and the panel, shows the count on the table and stores it in
    /// both the field and CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE.
    /// </summary>
    public void SetNumberOfCardsToExchange(int numberOfCards)
    {
        Players[turnsList[turnsList.Count - 2]].message.text = "";
        Players[turnsList[turnsList.Count - 2]].messagePanel.SetActive(false);
        uiPlayer.ExchangePanel.SetActive(false);
        uiPlayer.NumberOfExchangeOnTable.text = "Cards to Exchange:" + numberOfCards + "";
        numberOfCardsToExchange = numberOfCards;
        CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE = numberOfCards;

        // A count of 0, or one not smaller than the dealer's remaining cards, skips the exchange
        // and goes straight to the redeal check.
        if (numberOfCardsToExchange != 0)
        {
            if (numberOfCardsToExchange < Dealer.values.Count)
            {
                ExchangeAndStart();
            }
            else
            {
                StartWithoutExchange();
            }
        }
        else
        {
            StartWithoutExchange();
        }
    }

    /// <summary>
    /// Shows how many cards to select, then walks the seats from the first entry of turnsList.
    /// </summary>
    public void ExchangeAndStart()
    {
        uiPlayer.ExchangeMessage.text = "Select " + CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE + " Cards To Exchange";
        StartCoroutine(Exchange(0));
    }

    /// <summary>
    /// counter is the position in turnsList. Each frame, if no seat is pending, the next seat
    /// starts its exchange; its callback clears isExchanging and advances counter, so seats go
    /// strictly one after another in turn order.
    /// </summary>
    private IEnumerator Exchange(int counter)
    {
        while (counter < Players.Count)
        {
            if (!isExchanging)
            {
                if (Players[turnsList[counter]].isPlayer)
                {
                    // Marks the human's turn and opens the selection panel with the exchange
                    // button disabled while cards are being chosen.
                    CentralVariables.IS_PLAYERS_TURN = true;
                    isExchanging = true;
                    uiPlayer.SelectCardForExchangePanel.SetActive(true);
                    uiPlayer.ExchangeButton.interactable = false;

                    Players[turnsList[counter]].message.text = "Exchanging";
                    Players[turnsList[counter]].messagePanel.SetActive(true);
                    // The callback runs later, so counter is a captured local shared by the loop
                    // and the lambda. Incrementing it inside the callback is what moves the loop
                    // to the next seat. isExchanging stops a second seat from starting while one
                    // is still waiting.
                    Players[turnsList[counter]].WaitForPlayerToExchange((success) =>
                    {
                        if (success)
                        {
                            CentralVariables.IS_PLAYERS_TURN = false;
                            Players[turnsList[counter]].messagePanel.SetActive(false);
                            isExchanging = false;
                            uiPlayer.SelectCardForExchangePanel.SetActive(false);

                            counter++;
                        }
                    }, Dealer);

                }
                else
                {
                    isExchanging = true;
                    // PROBABILITY_FOR_EXCHANGE is 0 to 4 and stays in CentralVariables; values
                    // below 3 (three in five) show "Exchanging", the rest "Not Exchanged".
                    CentralVariables.PROBABILITY_FOR_EXCHANGE = UnityEngine.Random.Range(0, 5);
                    if (CentralVariables.PROBABILITY_FOR_EXCHANGE < 3)
                    {
                        Players[turnsList[counter]].message.text = "Exchanging";
                        Players[turnsList[counter]].messagePanel.SetActive(true);
                    }
                    else
                    {
                        Players[turnsList[counter]].message.text = "Not Exchanged";
                        Players[turnsList[counter]].messagePanel.SetActive(true);
                    }

                    Players[turnsList[counter]].WaitForAIToExchange((success) =>
                    {
                        if (success)
                        {
                            Players[turnsList[counter]].messagePanel.SetActive(false);
                            isExchanging = false;
                            Players[turnsList[counter]].message.text = "";
                            Players[turnsList[counter]].messagePanel.SetActive(false);
                            counter++;
                        }
                    }, Dealer);
                }
            }
            // Waits one frame between polls so the callbacks can advance counter.
            yield return null;

        }
        // With ALLOW_REDEAL cleared here, CheckForReDeal counts nothing and goes straight to
        // StartGameLoop.
        CentralVariables.SELECTED_CARDS.Clear();
        CentralVariables.ALLOW_REDEAL = false;
        if (!Players[0].isDealer)
        {
            CheckForReDeal();
        }
        else
        {
            CheckForReDeal();
        }
    }

    /// <summary>
    /// Leaves ALLOW_REDEAL as it is, so the redeal check here depends on its current global value.
    /// </summary>
    public void StartWithoutExchange()
    {
        uiPlayer.ExchangePanel.SetActive(false);
        if (!Players[0].isDealer)
        {
            CheckForReDeal();
        }
        else
        {
            CheckForReDeal();
        }
    }

    /// <summary>
    /// Looks at the first seat in turn order. Only when ALLOW_REDEAL is set and that seat is the
    /// human does it count cards matching the two value and family pairs; a count of exactly two
    /// opens the redeal panel, and any other count starts play.
    /// </summary>
    void CheckForReDeal()
    {
        DeckView player = Players[turnsList[0]];
        int counter = 0;
        if (CentralVariables.ALLOW_REDEAL)
        {
            for (int i = 0; i < player.values.Count; i++)
            {
                if (player.isPlayer)
                {
                    if (player.values[i] == 3 && player.family[i] == 4)
                    {
                        counter++;
                    }
                    if (player.values[i] == 5 && player.family[i] == 1)
                    {
                        counter++;
                    }
                }
            }
        }

        if (counter == 2)
        {
            uiPlayer.RedealPanel.SetActive(true);
        }
        else
        {
            StartGameLoop();
        }
    }

    /// <summary>
    /// Clears every isDealer flag so SetDealer marks a single dealer in the next game.
    /// </summary>
    void ResetDealer()
    {
        for (int i = 0; i < Players.Count; i++)
        {
            Players[i].isDealer = false;
        }
    }

    /// <summary>
    /// Prepares a continued game after GameEnd: the seat count becomes the survivor count, the
    /// dealer and table deck objects are destroyed (InitializeGame builds new ones), and turn
    /// state, profile panels and the per-hand globals are reset.
    /// </summary>
    void ResetAll()
    {
        numberOfPlayers = Players.Count;
        Destroy(Dealer.gameObject);
        Destroy(gameDeckPool.gameObject);
        turnsList.Clear();
        gameDeckPool.ResetDeck();
        gameDeckPool.MakeDeck();
        ResetDeckPositions();
        ResetLocalVariables();
        ResetDealer();
        CentralVariables.CARDS_PLAYED.Clear();
        CentralVariables.IS_LAST_HAND = false;
        CentralVariables.IS_PLAYER_LOSER = false;
    }

    /// <summary>
    /// Ends the exchange-selection mode that InitializeGame turned on, then starts play.
    /// </summary>
    public void StartGameLoop()
    {
        CentralVariables.IS_SELECTION_FOR_EXCHANGE = false;
        StartCoroutine(StartGame());
    }

    /// <summary>
    /// Shows the lead message set in GAME, then resets the table deck and turn state and rebuilds
    /// turnsList from the dealer index set by FirstPlayerToStart. The GAME loop that called
    /// InitializeNextRound had already set isGameEnd, so after these 4.5 seconds it has exited and
    /// a new loop can start.
    /// </summary>
    IEnumerator StartNextRound()
    {
        yield return new WaitForSeconds(1.5f);
        uiPlayer.HandMessagePanel.SetActive(true);
        yield return new WaitForSeconds(3);
        uiPlayer.HandMessagePanel.SetActive(false);
        uiPlayer.HandMessageText.text = "";
        uiPlayer.Loading.SetActive(false);
        ResetGameDeck();
        ResetLocalVariables();
        MakeTurnsList();
        if (!isGameCoroutineRunning)
        {

            StartCoroutine(GAME());
            CentralVariables.IS_GAME_RUNNING = true;
        }
    }

    private void ResetDeck(DeckView _deck)
    {
        _deck.ResetDeck();
        _deck.MakeDeck();
    }

    private void ResetGameDeck()
    {
        gameDeckPool.ResetDeck();
        gameDeckPool.MakeDeck();
    }


    /// <summary>
    /// turnsList must be empty before MakeTurnsList, which only appends.
    /// </summary>
    private void ResetLocalVariables()
    {
        isGameEnd = false;
        handCount = 0;
        turnsList.Clear();
    }

    /// <summary>
    /// MakeTurnsList starts at the seat after the dealer index, so setting it one below Loser puts
    /// the loser first. Example: Loser 2 gives 1, and the turns begin at 2; Loser 0 gives -1, and
    /// the turns begin at 0.
    /// </summary>
    private void FirstPlayerToStart()
    {
        randomDealer = Loser - 1;
    }

    /// <summary>
    /// The table deck uses the seat prefab, is placed at posGameDeck and is flagged isGameDeck.
    /// </summary>
    public void CreateGameDeck()
    {
        GameObject gd = Instantiate(playerPrefab);
        gameDeckPool = gd.GetComponent<DeckView>();
        gameDeckPool.Initialize();
        gameDeckPool.SetDeckViewPosition(posGameDeck);
        gameDeckPool.SetFirstCardPosition(firstCardPosition);
        gameDeckPool.name = "GameDeck";
        gameDeckPool.isGameDeck = true;
    }

    /// <summary>
    /// Builds the draw deck at dealerDeckPosition.
    /// </summary>
    public void CreateDealer()
    {
        GameObject dealer = Instantiate(dealerPrefab);
        Dealer = dealer.GetComponent<DeckView>();
        Dealer.Initialize();
        Dealer.SetDeckViewPosition(dealerDeckPosition);

    }

    /// <summary>
    /// Hides every profile slot; ResetPlayers turns on only the slots it gives to surviving seats.
    /// </summary>
    private void ResetDeckPositions()
    {
        for (int i = 0; i < playerDeckPositions.Length; i++)
        {
            playerDeckPositions[i].GetComponent<UI_Profile>().profilePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Rebinds surviving DeckViews to profile slots in order, reloads each chip count from prefs by
    /// name and rebuilds the chip stacks from the stored green and yellow counts. The step uses the
    /// starting seat count: with 8 slots and 4 starting seats the step is 2, so three survivors sit
    /// in slots 0, 2 and 4.
    /// </summary>
    public void ResetPlayers(int _numberOfPlayers)
    {
        var index = 0;
        var jumpFactor = playerDeckPositions.Length / numberOfPlayerProfiles;
        for (int i = 0; i < _numberOfPlayers; i++)
        {
            Players[i].ResetDeck();
            if (i == 0)
            {
                // Seat 0's cards go to the tagged PlayerDeckPos0 transform, while its profile
                // still uses slot 0.
                Players[i].SetDeckViewPosition(GameObject.FindGameObjectWithTag("PlayerDeckPos0").transform);
                playerDeckPositions[index].GetComponent<UI_Profile>().SetProfilePicture(CentralVariables.PLAYER_DATA.isFacebookLogin ? CentralVariables.PLAYER_DATA.Player_imageURL : string.Empty);
            }
            else
            {
                Players[i].SetDeckViewPosition(playerDeckPositions[index]);

            }

            playerDeckPositions[index].GetComponent<UI_Profile>().profilePanel.SetActive(true);

            Players[i].text_Name = playerDeckPositions[index].GetComponent<UI_Profile>().textName;
            Players[i].text_chips = playerDeckPositions[index].GetComponent<UI_Profile>().textChips;
            Players[i].TurnIndication = playerDeckPositions[index].GetComponent<UI_Profile>().turnIndicationImage.gameObject;
            Players[i].DealerIndication = playerDeckPositions[index].GetComponent<UI_Profile>().DealerIndicationImage.gameObject;
            Players[i].SmallestCardImage = playerDeckPositions[index].GetComponent<UI_Profile>().smallestCardImage;
            Players[i].messagePanel = playerDeckPositions[index].GetComponent<UI_Profile>().messagePanel;
            Players[i].message = playerDeckPositions[index].GetComponent<UI_Profile>().message;
            Players[i].chipsCount = gameData.GetPlayerChipsCountFromPrefs(Players[i].playerName);
            RemakeChips(Players[i], playerDeckPositions[index].GetComponent<UI_Profile>().greenPos, playerDeckPositions[index].GetComponent<UI_Profile>().yellowPos);
            DisplayPlayersProfile(Players[i]);
            SetPlayersProfile(Players[i]);

            index += jumpFactor;
        }
    }

    /// <summary>
    /// Builds the seats for a new game: seat 0 is "You" and is the human, each AI seat takes a name
    /// through a shuffled list of indices 0 to 15, and every seat starts with 36 chips.
    /// </summary>
    public void CreatePlayers(int _numberOfPlayers)
    {
        if (_numberOfPlayers <= 10)
        {

            // Swapping each position with a random one gives a permutation of 0 to 15, so AI seats
            // never share a name index.
            int[] chosenIndices = Enumerable.Range(0, 16).ToArray();

            System.Random random = new System.Random();
            for (int i = 0; i < chosenIndices.Length; i++)
            {
                int swapIndex = random.Next(chosenIndices.Length);
                int temp = chosenIndices[swapIndex];
                chosenIndices[swapIndex] = chosenIndices[i];
                chosenIndices[i] = temp;
            }
            Players = new List<DeckView>();
            int index = 0;
            // Example: with 10 slots and 5 seats the step is 2, so seats use slots 0, 2, 4, 6 and
            // 8.
            var jumpFactor = playerDeckPositions.Length / _numberOfPlayers;
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                GameObject p = Instantiate(playerPrefab);
                Players.Add(p.GetComponent<DeckView>());
                Players[i].Initialize();
                if (i == 0)
                {
                    Players[i].SetDeckViewPosition(GameObject.FindGameObjectWithTag("PlayerDeckPos0").transform);
                    playerDeckPositions[index].GetComponent<UI_Profile>().SetProfilePicture(CentralVariables.PLAYER_DATA.isFacebookLogin ? CentralVariables.PLAYER_DATA.Player_imageURL : string.Empty);
                }
                else
                {
                    Players[i].SetDeckViewPosition(playerDeckPositions[index]);
                }

                playerDeckPositions[index].GetComponent<UI_Profile>().profilePanel.SetActive(true);

                Players[i].text_Name = playerDeckPositions[index].GetComponent<UI_Profile>().textName;
                Players[i].text_chips = playerDeckPositions[index].GetComponent<UI_Profile>().textChips;
                Players[i].TurnIndication = playerDeckPositions[index].GetComponent<UI_Profile>().turnIndicationImage.gameObject;
                Players[i].TapToGetTimeObject = playerDeckPositions[index].GetComponent<UI_Profile>().TapToGetTimeObject;
                Players[i].DealerIndication = playerDeckPositions[index].GetComponent<UI_Profile>().DealerIndicationImage.gameObject;
                Players[i].SmallestCardImage = playerDeckPositions[index].GetComponent<UI_Profile>().smallestCardImage;
                Players[i].messagePanel = playerDeckPositions[index].GetComponent<UI_Profile>().messagePanel;
                Players[i].message = playerDeckPositions[index].GetComponent<UI_Profile>().message;
                if (i == 0)
                {
                    Players[i].playerName = "You";
                    Players[i].isPlayer = true;
                }
                else
                {
                    Players[i].playerName = CentralVariables.GetAI_PlayerNames()[chosenIndices[i]];
                }
                // The starting count is written to prefs and read back, so prefs stay in step with
                // the displayed count.
                gameData.SetPlayerChipsCountToPrefs(Players[i].playerName, 36);
                Players[i].chipsCount = gameData.GetPlayerChipsCountFromPrefs(Players[i].playerName);

                // HowManyChipsToDeduct counts a green chip as 5 and a yellow as 1, so six of each
                // matches the 36 chips set above.
                MakeChips(Players[i], playerDeckPositions[index].GetComponent<UI_Profile>().greenPos, playerDeckPositions[index].GetComponent<UI_Profile>().yellowPos);
                DisplayPlayersProfile(Players[i]);
                SetPlayersProfile(Players[i]);
                index += jumpFactor;

            }
        }
        // Set even when the seat limit stops creation.
        CentralVariables.IS_FIRST_GAME = false;
    }

    private void AddGreenChips(DeckView _player, int _numberOfChipsToAdd)
    {
        _player.GreenChipsInt += _numberOfChipsToAdd;
    }
    private void AddYellowChips(DeckView _player, int _numberOfChipsToAdd)
    {
        _player.YellowChipsInt += _numberOfChipsToAdd;
    }

    private int greenChipsToSubtract;
    private int yellowChipsToSubtract;

    /// <summary>
    /// Both subtract helpers change only the stored chip counts, not the chip objects, and do
    /// nothing once the seat's chipsCount is 0 or less.
    /// </summary>
    private void SubtractGreenChips(DeckView _player, int _numberOfChipsToSubtract)
    {
        if (_player.chipsCount > 0)
        {
            _player.GreenChipsInt -= _numberOfChipsToSubtract;
        }
    }
    private void SubtractYellowChips(DeckView _player, int _numberOfChipsToSubtract)
    {
        if (_player.chipsCount > 0)
        {
            _player.YellowChipsInt -= _numberOfChipsToSubtract;
        }
    }

    /// <summary>
    /// Redraws a seat's stacks from GreenChipsInt and YellowChipsInt. Destroy takes effect at the
    /// end of the frame, so childCount and GetChild stay stable while the old chips are removed.
    /// </summary>
    private void RemakeChips(DeckView _player, Transform _greenPosition, Transform _yellowPosition)
    {
        for (int j = 0; j < _greenPosition.childCount; j++)
        {
            Destroy(_greenPosition.GetChild(j).gameObject);
        }


        for (int j = 0; j < _yellowPosition.childCount; j++)
        {
            Destroy(_yellowPosition.GetChild(j).gameObject);
        }



        for (int j = 0; j < _player.GreenChipsInt; j++)
        {
            GameObject chip = Instantiate(chipPrefabGreen, _greenPosition);
            chip.transform.position = _greenPosition.position;
            chip.transform.rotation = _greenPosition.rotation;
            chip.transform.localScale = Vector3.one;
            Vector3 pos = chip.transform.position;
            // Each chip sits 0.153 units higher in world y than the one below it.
            pos.y = _greenPosition.transform.position.y + (.153f * j);
            chip.transform.position = pos;
        }

        for (int j = 0; j < _player.YellowChipsInt; j++)
        {
            GameObject chip = Instantiate(chipPrefabYellow, _yellowPosition);
            chip.transform.position = _yellowPosition.position;
            chip.transform.rotation = _yellowPosition.rotation;
            chip.transform.localScale = Vector3.one;
            Vector3 pos = chip.transform.position;
            pos.y = _yellowPosition.transform.position.y + (.153f * j);
            chip.transform.position = pos;
        }
    }

    /// <summary>
    /// Builds the starting stacks of six green and six yellow chips and counts them into the seat
    /// as they are placed.
    /// </summary>
    private void MakeChips(DeckView _player, Transform _greenPosition, Transform _yellowPosition)
    {

        var chips = _player.chipsCount;

        for (int j = 0; j < 6; j++)
        {
            GameObject chip = Instantiate(chipPrefabGreen, _greenPosition);
            chip.transform.position = _greenPosition.position;
            chip.transform.rotation = _greenPosition.rotation;
            chip.transform.localScale = Vector3.one;
            Vector3 pos = chip.transform.position;
            pos.y = _greenPosition.transform.position.y + (.153f * j);
            chip.transform.position = pos;
            _player.GreenChipsInt++;

            GameObject chip1 = Instantiate(chipPrefabYellow, _yellowPosition);
            chip1.transform.position = _yellowPosition.position;
            chip1.transform.rotation = _yellowPosition.rotation;
            chip1.transform.localScale = Vector3.one;
            Vector3 pos1 = chip1.transform.position;
            pos1.y = _yellowPosition.transform.position.y + (.153f * j);
            chip1.transform.position = pos1;
            _player.YellowChipsInt++;
        }
    }

    /// <summary>
    /// Writes the seat's name and chip count to its profile labels.
    /// </summary>
    private void DisplayPlayersProfile(DeckView _player)
    {
        _player.text_Name.text = _player.playerName;
        _player.text_chips.text = _player.chipsCount.ToString();
    }

    private void SetPlayersProfile(DeckView _player)
    {
        _player.text_Name.text = _player.playerName;
        _player.text_chips.text = _player.chipsCount.ToString();
    }

    /// <summary>
    /// On the first hand the dealer is random or seat 0; on later games it is Loser. Either way
    /// every seat's dealer marker is switched to match.
    /// </summary>
    private void SetDealer()
    {
        if (isFirstHand)
        {
            isFirstHand = false;
            if (MakeRandomDealer)
            {
                randomDealer = UnityEngine.Random.Range(0, Players.Count);
                Players[randomDealer].isDealer = true;
            }
            else
            {
                Players[0].isDealer = true;
            }

            for (int i = 0; i < Players.Count; i++)
            {
                Players[i].SetDealer();
                if (Players[i].isDealer)
                {
                    Players[i].DealerIndication.SetActive(true);
                }
                else
                {
                    Players[i].DealerIndication.SetActive(false);
                }
            }

        }
        else
        {
            Debug.Log("LOSER INDEX: " + Loser);
            // After removals the last loser may have left the list (Loser -1). In that case it
            // falls back to seat 0.
            if (CentralVariables.NUMBER_OF_PLAYERS != Players.Count)
            {
                CentralVariables.NUMBER_OF_PLAYERS = Players.Count;
                if (Loser < 0 || Loser >= Players.Count)
                {
                    Loser = 0;
                }
                else
                {

                }
            }
            else
            {

            }
            // ResetAll clears every isDealer flag before InitializeGame reaches here, so only this
            // seat is marked.
            randomDealer = Loser;
            Players[randomDealer].isDealer = true;
            for (int i = 0; i < Players.Count; i++)
            {
                Players[i].SetDealer();
                if (Players[i].isDealer)
                {
                    Players[i].DealerIndication.SetActive(true);
                }
                else
                {
                    Players[i].DealerIndication.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Example: 4 seats with dealer 1 gives 2, 3, 0, 1. CAN_ADD_MULTIPLE is set only when seat 0,
    /// the human at the start, leads.
    /// </summary>
    void MakeTurnsList()
    {
        var k = randomDealer + 1;
        for (int j = 0; j < Players.Count; j++)
        {
            if (k < Players.Count)
            {
                turnsList.Add(k);
                k++;
            }
            else
            {
                k = 0;
                turnsList.Add(k);
                k++;
            }
        }

        if (turnsList[0] == 0)
        {
            CentralVariables.CAN_ADD_MULTIPLE = true;
        }
        else
        {
            CentralVariables.CAN_ADD_MULTIPLE = false;
        }
    }

    /// <summary>
    /// Shuffles with the shuffle sound; the automatic version used while dealing is silent.
    /// </summary>
    public void ShuffleDealerDeck()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Shuffle, 1f);
        Dealer.ShuffleDeck();
    }

    private void ShuffleDealerDeckAuto()
    {

        Dealer.ShuffleDeck();

    }

    /// <summary>
    /// Takes the hand size from the last loser's card value, caps it so all hands fit in
    /// totalNumberOfCards, deals, and records the total dealt using the capped size.
    /// </summary>
    public void DealCardsToPlayers()
    {

        numberOfCardsToDeal = CentralVariables.HAND_LOSER_CARD_VALUE;

        while ((numberOfCardsToDeal * numberOfPlayers) > totalNumberOfCards)
        {
            numberOfCardsToDeal--;
        }
        ShuffleDealerDeckAuto();
        MakeDeckToPlayerDeck(numberOfCardsToDeal, numberOfPlayers);
        ShowPlayerDeck(Players);
        // Removes the dealer state from seat 0's deck when it is the human seat.
        if (GetPlayer() != null)
        {
            GetPlayer().RemoveDealer();
        }

        CentralVariables.TOTAL_CARDS_DEALT = numberOfCardsToDeal * numberOfPlayers;
    }

    /// <summary>
    /// Gives each seat fixed card ids instead of drawing from the dealer: the human gets cardList
    /// and every AI seat gets cardList1, indexed by card position, and each list holds seven
    /// entries.
    /// </summary>
    private void DealCustomDefinedCards(int _numberOfPlayers, int _numberOfCards)
    {
        List<int> cardList = new List<int>();
        List<int> cardList1 = new List<int>();
        cardList.Add(1);
        cardList.Add(14);
        cardList.Add(16);
        cardList.Add(13);
        cardList.Add(26);
        cardList.Add(29);
        cardList.Add(33);

        cardList1.Add(4);
        cardList1.Add(17);
        cardList1.Add(21);
        cardList1.Add(22);
        cardList1.Add(24);
        cardList1.Add(26);
        cardList1.Add(30);
        for (int i = 0; i < _numberOfPlayers; i++)
        {
            for (int j = 0; j < _numberOfCards; j++)
            {
                if (Players[i].isPlayer)
                {
                    Players[i].PushInCardToDeck(cardList[j]);
                }
                else
                {
                    Players[i].PushInCardToDeck(cardList1[j]);
                }
            }
            Dealer.MakeDeck();
            Players[i].MakeDeck();
        }
    }

    /// <summary>
    /// Caps the per-seat count again at totalNumberOfCards divided by the seat count (54 / 8 = 6),
    /// then fills seats one at a time from the dealer's top. A -1 from the dealer stops the whole
    /// deal, so later seats stay short.
    /// </summary>
    public void MakeDeckToPlayerDeck(int _numberOfCards, int _numberOfPlayers)
    {

        while (_numberOfCards > (totalNumberOfCards / numberOfPlayers))
        {

            _numberOfCards--;
        }
        Debug.Log("[ Message ]: NumberOfCardsToDeal" + _numberOfCards);
        for (int i = 0; i < _numberOfPlayers; i++)
        {
            for (int j = 0; j < _numberOfCards; j++)
            {
                int extractCard = Dealer.PopoutCardFromDeck();
                if (extractCard != -1)
                {
                    Players[i].PushInCardToDeck(extractCard);
                }
                else
                {
                    Debug.Log("[ Message ]: First Make Deck For Dealer");

                    return;
                }
            }
            Dealer.MakeDeck();
            Players[i].MakeDeck();
        }
    }

    /// <summary>
    /// Logs each card value of a seat; the next method logs the families the same way.
    /// </summary>
    public void GetPlayerCardValue(DeckView _player)
    {
        for (int i = 0; i < _player.values.Count; i++)
        {
            Debug.Log(_player.values[i]);
        }
    }
    public void GetPlayerCardFamily(DeckView _player)
    {
        for (int i = 0; i < _player.values.Count; i++)
        {
            Debug.Log(_player.family[i]);
        }
    }

    /// <summary>
    /// Reveals the human seat's cards when its deck is not empty.
    /// </summary>
    public void ShowPlayerDeck(List<DeckView> _player)
    {
        for (int i = 0; i < numberOfPlayers; i++)
        {
            if (_player[i].isPlayer && !_player[i].isEmpty && !isPlayerDeckVisible)
            {
                isPlayerDeckVisible = false;
                _player[i].ShowCard();
            }
        }
    }

    /// <summary>
    /// Hides the dealer deck and the exchange label, flashes the begin panel for one second, then
    /// starts GAME unless one is already running.
    /// </summary>
    IEnumerator StartGame()
    {
        dealerDeckPosition.gameObject.SetActive(false);
        uiPlayer.NumberOfExchangeOnTable.text = "";
        uiPlayer.BeginPanel.SetActive(true);
        yield return new WaitForSeconds(1);
        uiPlayer.BeginPanel.SetActive(false);
        if (!isGameCoroutineRunning)
        {
            StartCoroutine(GAME());
        }
    }

    /// <summary>
    /// Polls once per frame. While IS_GAME_RUNNING is set it starts the turn of
    /// turnsList[handCount] and clears the flag at once so later frames wait; the turn's callback
    /// shows the table deck, advances handCount, and either sets the flag again or sets isRoundEnd
    /// after the last seat.
    /// </summary>
    IEnumerator GAME()
    {
        isGameCoroutineRunning = true;
        while (!isGameEnd)
        {
            if (CentralVariables.IS_GAME_RUNNING)
            {
                if (Players[turnsList[handCount]].isPlayer)
                {
                    if (!isAIsTurn)
                    {
                        CentralVariables.IS_GAME_RUNNING = false;
                        isPlayersTurn = true;
                        uiPlayer.PlayHandButton.SetActive(true);
                        Handheld.Vibrate();
                        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1);
                        uiPlayer.ShowCardsPlayerCanPlay(Players[turnsList[handCount]]);
                        // When the human leads the hand, all of their cards are highlighted.
                        if (handCount == 0)
                        {
                            uiPlayer.HighlightAllCardsSP(Players[turnsList[handCount]]);
                        }
                        Players[turnsList[handCount]].message.text = "Playing Hand";
                        Players[turnsList[handCount]].messagePanel.SetActive(true);

                        Players[turnsList[handCount]].WaitForPlayersHand((handPlayed) =>
                        {
                            if (handPlayed)
                            {
                                Players[turnsList[handCount]].messagePanel.SetActive(false);
                                gameDeckPool.MakeDeck();
                                gameDeckPool.ShowCard();
                                handCount++;
                                isPlayersTurn = false;
                                if (CentralVariables.IS_FIRST_TURN)
                                {
                                    CentralVariables.IS_FIRST_TURN = false;
                                }
                                if (handCount == turnsList.Count)
                                {
                                    isRoundEnd = true;
                                    handCount = 0;
                                }
                                else
                                {
                                    CentralVariables.IS_GAME_RUNNING = true;
                                }
                            }
                        }, gameDeckPool);
                    }
                }
                else
                {
                    if (!isPlayersTurn)
                    {
                        uiPlayer.PlayHandButton.SetActive(false);
                        isAIsTurn = true;
                        CentralVariables.IS_GAME_RUNNING = false;
                        Players[turnsList[handCount]].message.text = "Playing Hand";
                        Players[turnsList[handCount]].messagePanel.SetActive(true);


                        Players[turnsList[handCount]].WaitForAIsHand((success) =>
                        {
                            if (success)
                            {

                                Players[turnsList[handCount]].messagePanel.SetActive(false);
                                if (CentralVariables.IS_FIRST_TURN)
                                {
                                    CentralVariables.IS_FIRST_TURN = false;
                                }
                                gameDeckPool.MakeDeck();
                                gameDeckPool.ShowCard();
                                handCount++;
                                isAIsTurn = false;
                                if (handCount == turnsList.Count)
                                {
                                    isRoundEnd = true;
                                    handCount = 0;
                                }
                                else
                                {
                                    CentralVariables.IS_GAME_RUNNING = true;
                                }
                            }
                        }, gameDeckPool);
                    }
                }
            }
            if (isRoundEnd)
            {
                CentralVariables.IS_GAME_RUNNING = false;
                // On the last hand the check returns every loser, who pay chips, and GameEnd
                // settles the game; otherwise one loser is named, gets the lead, and
                // InitializeNextRound starts a fresh GAME loop after this one ends.
                if (CentralVariables.IS_LAST_HAND && handCount == 0)
                {

                    multipleLosers = checker.GetHandLoser(Players, turnsList, true);
                    SubtractChips();
                    gameDeckPool.ResetDeck();
                    isGameEnd = true;
                    isRoundEnd = false;
                    CentralVariables.CARDS_PLAYED.Clear();
                    uiPlayer.Loading.SetActive(false);
                    Debug.Log("-------------------- GAME END ------------------");
                    StartCoroutine(GameEnd());
                }
                else
                {
                    Loser = checker.GetHandLoser(Players, turnsList);
                    if (Players[Loser].isPlayer)
                    {
                        // This text is what StartNextRound shows in the hand message panel.
                        uiPlayer.HandMessageText.text = "YOUR LEAD ";
                    }
                    else
                    {
                        uiPlayer.HandMessageText.text = Players[Loser].playerName + "'s LEAD ";
                    }
                    isGameEnd = true;
                    isRoundEnd = false;
                    InitializeNextRound();
                }

                // Runs for both outcomes so the next round starts with fresh first-turn state and
                // no cards recorded for any seat.
                CentralVariables.IS_FIRST_TURN = true;
                CentralVariables.H_CARDS.Clear();
                FlushLastCardPlayed();
            }
            yield return null;
        }
        isGameCoroutineRunning = false;
    }

    /// <summary>
    /// Each loser loses the loser's card value, and the new count is saved to prefs. A busted seat
    /// only gets its labels refreshed; the rest also have their green and yellow counts reduced.
    /// </summary>
    private void SubtractChips()
    {
        for (int i = 0; i < multipleLosers.Count; i++)
        {
            Players[multipleLosers[i]].chipsCount -= checker.GetLosersCardValue();
            if (Players[multipleLosers[i]].chipsCount <= 0)
            {
                gameData.SetPlayerChipsCountToPrefs(Players[multipleLosers[i]].playerName, Players[multipleLosers[i]].chipsCount);
                SetPlayersProfile(Players[multipleLosers[i]]);
            }
            else
            {
                gameData.SetPlayerChipsCountToPrefs(Players[multipleLosers[i]].playerName, Players[multipleLosers[i]].chipsCount);
                HowManyChipsToDeduct(Players[multipleLosers[i]], Players[multipleLosers[i]].chipsCount, checker.GetLosersCardValue());
            }
        }
    }

    /// <summary>
    /// A green chip counts as 5 and a yellow as 1. Example: 12 over 5 takes 2 greens and leaves 2;
    /// with more than 2 yellows, 2 yellows go; otherwise one green is broken and 5 - 2 = 3 yellows
    /// are added. A loss of exactly 5 is not above 5, so it is paid in yellows or by one broken
    /// green.
    /// </summary>
    private void HowManyChipsToDeduct(DeckView _player, int TotalChips, int _numberOfChips)
    {
        int subtract = 0;
        if (_numberOfChips > 5)
        {

            greenChipsToSubtract = _numberOfChips / 5;
            subtract = _numberOfChips % 5;

            SubtractGreenChips(_player, greenChipsToSubtract);
        }
        else
        {
            subtract = _numberOfChips;
        }

        if (subtract > 0)
        {
            if (_player.YellowChipsInt > subtract)
            {
                SubtractYellowChips(_player, subtract);
            }
            else
            {
                SubtractGreenChips(_player, 1);
                AddYellowChips(_player, 5 - subtract);
            }
        }

    }

    /// <summary>
    /// Waits two seconds, then removes busted seats and picks the result panel. multipleLosers must
    /// hold at least one entry, as the last one is read first.
    /// </summary>
    IEnumerator GameEnd()
    {
        yield return new WaitForSeconds(2);
        uiPlayer.NextRoundMessage.text = "";
        List<DeckView> _loserPlayers = new List<DeckView>();
        Loser = multipleLosers[multipleLosers.Count - 1];
        // The loser's card value becomes the next game's hand size through DealCardsToPlayers.
        CentralVariables.HAND_LOSER_CARD_VALUE = checker.GetLosersCardValue();

        // The DeckViews are collected first because removing seats shifts the indices in
        // multipleLosers.
        for (int i = 0; i < multipleLosers.Count; i++)
        {
            _loserPlayers.Add(Players[multipleLosers[i]]);
        }
        var isClearLoserIndex = false;
        for (int i = 0; i < multipleLosers.Count; i++)
        {
            // Every busted loser leaves, so when all the remaining players bust none is left.
            if (Players.Count > 0)
            {
                if (_loserPlayers[i].chipsCount <= 0)
                {
                    if (!isClearLoserIndex)
                    {
                        // loserIndex is cleared once per GameEnd and then filled with the index of
                        // each busted seat at the time it is removed.
                        loserIndex.Clear();
                        isClearLoserIndex = true;
                    }
                    if (_loserPlayers[i].isPlayer)
                    {
                        CentralVariables.IS_PLAYER_LOSER = true;
                    }
                    _loserPlayers[i].chipsCount = 0;
                    loserIndex.Add(Players.IndexOf(_loserPlayers[i]));
                    Players.Remove(_loserPlayers[i]);
                }
            }
            else
            {
                break;
            }
        }
        // The removals shift the seats, so the last loser's seat is found again; a busted one gives
        // -1, which SetDealer turns into seat 0.
        Loser = Players.IndexOf(_loserPlayers[_loserPlayers.Count - 1]);

        // No seats left means every remaining seat busted together and counts as a tie; one seat
        // left is a win if it is the human and a loss otherwise.
        if (Players.Count <= 1)
        {
            if (Players.Count == 0)
            {
                CentralVariables.IS_FORCE_QUIT = false;
                uiPlayer.EliminationPanel.SetActive(true);
                uiPlayer.SetProfilePicture(CentralVariables.PLAYER_DATA.isFacebookLogin ? CentralVariables.PLAYER_DATA.Player_imageURL : string.Empty, uiPlayer.ProfileElimination);
                for (int i = 0; i < _loserPlayers.Count; i++)
                {
                    // The losers' names are joined with " and ", but if the human is among them
                    // the label is replaced by the human's name alone.
                    uiPlayer.PlayerNameElimination.text += _loserPlayers[i].playerName;
                    if (i != _loserPlayers.Count - 1)
                    {
                        uiPlayer.PlayerNameElimination.text += " and ";
                    }
                }
                for (int i = 0; i < _loserPlayers.Count; i++)
                {
                    if (_loserPlayers[i].isPlayer)
                    {
                        uiPlayer.PlayerNameElimination.text = _loserPlayers[i].playerName;
                    }
                }
                CentralVariables.TOTAL_TIES++;
                Debug.Log("####### DRAW #######");

            }
            else if (Players[Players.Count - 1].isPlayer)
            {
                Debug.Log("####### PLAYER WINS #######");
                CentralVariables.IS_FORCE_QUIT = false;
                CentralVariables.GAMES_WON_SINGLE++;
                uiPlayer.ShowPlayerWinPanel();
            }
            else
            {
                    CentralVariables.IS_FORCE_QUIT = false;
                    CentralVariables.GAMES_LOST_SINGLE++;
                    uiPlayer.ShowPlayerEliminationPanel();
                    Debug.Log("####### PLAYER ELIMINATED #######");
            }
        }
        else
        {
            // With two or more seats left, a busted human ends the game as a loss; otherwise each
            // loser's result is listed and the continue panel offers the next game.
            if (CentralVariables.IS_PLAYER_LOSER)
            {
                CentralVariables.IS_FORCE_QUIT = false;
                CentralVariables.GAMES_LOST_SINGLE++;
                uiPlayer.ShowPlayerEliminationPanel();
                Debug.Log("####### PLAYER ELIMINATED #######");
            }
            else
            {
                for (int i = 0; i < _loserPlayers.Count; i++)
                {
                    if (_loserPlayers[i].chipsCount > 0)
                    {
                        uiPlayer.NextRoundMessage.text += _loserPlayers[i].playerName + " got stuck for " + checker.GetLosersCardValue() + "\n" + "Remaining " + _loserPlayers[i].chipsCount + "";
                    }
                    else if (_loserPlayers[i].isPlayer)
                    {
                        uiPlayer.NextRoundMessage.text += "You are out of here. Better Luck next time.";
                    }
                    else
                    {
                        uiPlayer.NextRoundMessage.text += _loserPlayers[i].playerName + " see ya next time. " + "";
                    }
                    uiPlayer.NextRoundMessage.text += "\n";
                    
                    DisplayPlayersProfile(_loserPlayers[i]);
                    SetPlayersProfile(_loserPlayers[i]);
                }

                uiPlayer.ContinuePanel.SetActive(true);
            }
        }
        CentralVariables.CARDS_PLAYED.Clear();
        CentralVariables.IS_LAST_HAND = false;
        CentralVariables.IS_PLAYER_LOSER = false;
    }

    /// <summary>
    /// Continue button: clears the last game's objects and state, then InitializeGame takes the
    /// continued-game path through ResetPlayers, because IS_NEW_GAME is already false.
    /// </summary>
    public void ContinueForNextGame()
    {
        uiPlayer.ContinuePanel.SetActive(false);
        ResetAll();
        InitializeGame();
    }

    /// <summary>
    /// Clears every seat's record of its last cards played so the next round compares only new
    /// plays.
    /// </summary>
    private void FlushLastCardPlayed()
    {
        for (int i = 0; i < Players.Count; i++)
        {
            Players[i].lastCardsPlayed.Clear();
        }
    }

    /// <summary>
    /// Restores the shared globals and turn flags to their start-of-match values; IS_FORCE_QUIT
    /// goes back to true, and GameEnd sets it to false only when a game reaches a result.
    /// </summary>
    public void ResetAllVariables()
    {
        CentralVariables.IS_FIRST_TURN = true;
        CentralVariables.CARDS_PLAYED.Clear();
        CentralVariables.CAN_ADD_MULTIPLE = true;
        CentralVariables.IS_FIRST_GAME = true;
        CentralVariables.IS_PLAYER_LOSER = false;
        CentralVariables.TOTAL_CARDS_DEALT = 0;
        CentralVariables.IS_LAST_HAND = false;
        CentralVariables.IS_FORCE_QUIT = true;
        CentralVariables.PREV_CARD = false;
        CentralVariables.H_CARDS.Clear();
        CentralVariables.SELECTED_CARDS.Clear();
        CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = false;
        CentralVariables.selectedCardsCounter = 0;
        isAIsTurn = false;
        isPlayersTurn = false;
    }


}
