/*
 * Pairs a Deck component, which holds cards as integer ids, with one card GameObject per card laid
 * out on screen. The isPlayer, isGameDeck and Deck.isDealerDeck flags decide whether the view acts
 * as a selectable player hand, a hidden opponent hand, the dealer deck or the shared game deck.
 * Initialize must run first, and initPos and firstPos must be set before any build. Cards move
 * between decks through PopOut and PushIn, after which MakeDeck rebuilds every view from the
 * model. A player turn starts with WaitForPlayersHand storing the callback and ends when
 * PlayHandPlayer, or Timeout on expiry, moves cards to the game deck, updates shared
 * CentralVariables state and fires that callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/**
 * @class DeckViewMP
 * Views for cards in deck.
 *  - Deletes Current Card
 *  - Make Deck
 *  - Shuffle Deck
 *  - Reset Deck
 *  - Exchange Cards of two decks
 *  - Sort Current Deck/Player Deck
 *  - Logic of player play
 *  - Flip deck for initial game view
 *  - Show exchanged cards of player
 *  - Hide Deck
 *  - Timeout function for Player
*/
public class DeckViewMP : MonoBehaviour
{
    /// <summary>
    /// Name of the player.
    /// </summary>
    public String playerName = "Player";

    /// <summary>
    /// Turn and dealer indicators, chips and name display.
    /// </summary>
    public GameObject TurnIndication, DealerIndication;
    public Text text_chips, text_Name;
    public Image SmallestCardImage;
    public int GreenChipsInt, YellowChipsInt;
    public List<GameObject> GreenChips, YellowChips;

    /// <summary>
    /// To display messages.
    /// </summary>
    public GameObject messagePanel;
    public Text message;

    /// <summary>
    /// This is a player or a AI.
    /// </summary>
    public bool isPlayer, isDealer, isGameDeck;

    /// <summary>
    /// Cards played by this player.
    /// </summary>
    public List<int> lastCardsPlayed = new List<int>();
    public int playerSmallestCard;

    /// <summary>
    /// List of current deck format (ex : 2 of spade).
    /// </summary>
    public List<int> values = new List<int>();
    /// <summary>
    /// family runs parallel to values: MakeDeck fills both, one entry per card, in the same order
    /// it adds cards to currentDeck.
    /// </summary>
    [HideInInspector]
    public List<int> family = new List<int>();

    /// <summary>
    /// Card model on the same GameObject. It stays null until Initialize runs, so every deck
    /// operation here needs Initialize first.
    /// </summary>
    Deck deck;

    /// <summary>
    /// This player player deck.
    /// </summary>
    public Dictionary<int/*cardIndex*/, GameObject> currentDeck = new Dictionary<int, GameObject>();

    /// <summary>
    /// Spacing between neighbouring cards in a row. MakeDeck overwrites it for every card according
    /// to the deck's role, so the 0.5 default only holds before the first build.
    /// </summary>
    [HideInInspector]
    public float offset = 0.5f;

    public int chipsCount;

    /// <summary>
    /// To notify hand play is over.
    /// To notify the deck is exchanged.
    /// </summary>
    public Action<bool /*success*/> HandPlayedCallback;
    public Action<bool /*success*/> AIHandPlayedCallback;
    public Action<bool /*success*/> AIExchangeCallback;
    /// <summary>
    /// ExchangeCardsPlayer invokes this directly, with true, when the player picked no cards to
    /// exchange.
    /// </summary>
    public Action<bool /*success*/> PlayerExchangeCallback;

    /// <summary>
    /// MakeDeck instantiates this once per card. It must carry CardModel, and CardSelectionMP for
    /// player hands, plus the Image and CardFlipper components used by other calls here.
    /// </summary>
    public GameObject cardPrefab;

    public bool isEmpty
    {
        get
        {
            // Counts card views, not the Deck model. After cards are pushed in, it reports empty
            // until MakeDeck builds their views, and after ResetDeck it still reports cards until
            // the next rebuild.
            if (currentDeck.Count > 0)
                return false;
            else
                return true;
        }
    }

    /// <summary>
    /// initPos is the parent and start point of the main row, and firstPos starts the separate row
    /// for game-deck cards listed in H_CARDS. Both give world positions and must be set before
    /// MakeDeck.
    /// </summary>
    [HideInInspector]
    public Transform initPos, firstPos;

    UI_Player uiPlayer;

    #region Deck Runtime Operations
    /// <summary>
    /// Initializes the player.
    /// </summary>
    public void Initialize()
    {
        // Must run before any other deck call: it binds the Deck on this GameObject, initializes
        // it and starts fresh, empty chip lists.
        deck = this.GetComponent<Deck>();

        deck.Initialize();

        GreenChips = new List<GameObject>();
        YellowChips = new List<GameObject>();
    }

    public void SetDealer()
    {
    }

    /// <summary>
    /// Gets all the cards from the deck.
    /// </summary>
    /// <returns>The all cards.</returns>
    public List<int> GetAllCards()
    {
        return deck.GetAllCards();
    }

    /// <summary>
    /// Sets the deck view position.
    /// </summary>
    /// <param name="_position">Position.</param>
    public void SetDeckViewPosition(Transform _position)
    {
        initPos = _position;
    }

    /// <summary>
    /// Sets the first card position.
    /// </summary>
    /// <param name="_position">Position.</param>
    public void SetFirstCardPosition(Transform _position)
    {
        firstPos = _position;
    }

    /// <summary>
    /// Pops the out cards from deck.
    /// </summary>
    /// <param name="_cards">Cards.</param>
    public void PopOutCardsFromDeck(List<int> _cards)
    {
        deck.PopOut(_cards);
    }


    /// <summary>
    /// Pops out one card from the stack for AI.
    /// </summary>
    /// <returns>The card from deck.</returns>
    public int PopoutCardFromDeck()
    {
        return deck.PopOut();
    }


    /// <summary>
    /// Pushes the in cards to deck.
    /// </summary>
    /// <param name="_card">Card.</param>
    public void PushInCardToDeck(List<int> _card)
    {
        for (int c = 0; c < _card.Count; c++)
        {
            deck.PushIn(_card[c]);
        }
    }

    /// <summary>
    /// Pushs a card to the deck.
    /// </summary>
    /// <param name="_card">Card.</param>
    public void PushInCardToDeck(int _card)
    {
        deck.PushIn(_card);
    }

    /// <summary>
    /// Exchanges the cards.
    /// </summary>
    /// <param name="_gameDeck">Game deck.</param>
    /// <param name="_cards">Exchange Cards.</param>
    public void ExchangeCardsPlayer(DeckView _gameDeck, List<int> _cards)
    {
        // Swaps the chosen cards one for one. It draws as many cards from the game deck as were
        // chosen, puts the chosen cards into the game deck, removes them from this deck and adds
        // the drawn ones. It then rebuilds and reveals this hand.
        if (_cards.Count > 0)
        {
            List<int> tempCard = new List<int>();

            for (int c = 0; c < _cards.Count; c++)
            {
                tempCard.Add(_gameDeck.PopoutCardFromDeck());
            }
            _gameDeck.PushInCardToDeck(_cards);
            PopOutCardsFromDeck(_cards);
            PushInCardToDeck(tempCard);

            MakeDeck();
            ShowCard();

            TurnIndication.SetActive(false);
        }
        else
        {
            TurnIndication.SetActive(false);
            PlayerExchangeCallback(true);
        }
    }

    private bool isPairsOfFive(List<int> _card)
    {
        // True only when the set holds at least one card of value 17 and every card has value 5 or
        // 17. For example, values 5,17 and a lone 17 pass, while 5,5, 5,17,6 or an empty list
        // fail.
        bool hasFive = false;
        for (int c = 0; c < _card.Count; c++)
        {
            if (CardsValue.GetValueOfCard(_card[c]) == 17)
            {
                hasFive = true;
            }
        }

        if (hasFive)
        {
            for (int d = 0; d < _card.Count; d++)
            {
                if (CardsValue.GetValueOfCard(_card[d]) != 5 && CardsValue.GetValueOfCard(_card[d]) != 17)
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        return true;
    }
    private bool isPairsOfThree(List<int> _card)
    {
        // Same test with 3 and 18: the set needs at least one card of value 18, and every card
        // must be 3 or 18.
        bool hasThree = false;
        for (int c = 0; c < _card.Count; c++)
        {
            if (CardsValue.GetValueOfCard(_card[c]) == 18)
            {
                hasThree = true;
            }
        }

        if (hasThree)
        {
            for (int d = 0; d < _card.Count; d++)
            {
                if (CardsValue.GetValueOfCard(_card[d]) != 3 && CardsValue.GetValueOfCard(_card[d]) != 18)
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        return true;
    }
    private int GetFiveOfSpades(List<int> _card)
    {
        // Returns the last card of value 17 in the list, or 0 when there is none. The callers only
        // reach this after isPairsOfFive has passed, so a card of value 17 is present.
        int fiveCard = 0;
        for (int c = 0; c < _card.Count; c++)
        {
            if (CardsValue.GetValueOfCard(_card[c]) == 17)
            {
                fiveCard = _card[c];
            }
        }
        return fiveCard;
    }
    private int GetThreeOfClubs(List<int> _card)
    {
        // Returns the last card of value 18, or 0 when there is none. It is called only after
        // isPairsOfThree has passed.
        int threeCard = 0;
        for (int c = 0; c < _card.Count; c++)
        {
            if (CardsValue.GetValueOfCard(_card[c]) == 18)
            {
                threeCard = _card[c];
            }
        }
        return threeCard;
    }

    /// <summary>
    /// Play turn for player.
    /// </summary>
    /// <param name="_card">Card.</param>
    public void PlayHandPlayer(List<int> _card, DeckView _gameDeck)
    {
        // Does nothing for a non-player deck. For a chosen set it removes the cards from this
        // deck, pushes them onto the game deck and rebuilds and reveals this hand. It then records
        // the set, lowers the dealt count and fires HandPlayedCallback, which WaitForPlayersHand
        // must have assigned, or the invocation throws.
        if (isPlayer)
        {
            if (_card.Count > 0)
            {
                // Only the first turn adds the set to CentralVariables.CARDS_PLAYED and clears
                // PREV_CARD. That makes the next game-deck MakeDeck lay every card in the firstPos
                // row and append it to H_CARDS.
                if (CentralVariables.IS_FIRST_TURN)
                {
                    if (isPairsOfFive(_card))
                    {
                        PopOutCardsFromDeck(_card);
                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();
                        ShowCard();

                        // The game deck already holds the real cards, so only the recorded list
                        // changes: each card whose value is not 17 is replaced by the value-17
                        // card. For example, a (value 5) and b (value 17) are recorded as b, b.
                        // This rewrites the caller's list in place.
                        int val = GetFiveOfSpades(_card);
                        for (int c = 0; c < _card.Count; c++)
                        {
                            if (CardsValue.GetValueOfCard(_card[c]) != 17)
                            {
                                _card[c] = val;
                            }
                        }

                        CentralVariables.CARDS_PLAYED.AddRange(_card);
                    }
                    else if (isPairsOfThree(_card))
                    {
                        PopOutCardsFromDeck(_card);
                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();
                        ShowCard();

                        // Same rewrite for a 3/18 set: every card whose value is not 18 becomes
                        // the value-18 card in the recorded list.
                        int val = GetThreeOfClubs(_card);
                        for (int c = 0; c < _card.Count; c++)
                        {
                            if (CardsValue.GetValueOfCard(_card[c]) != 18)
                            {
                                _card[c] = val;
                            }
                        }

                        CentralVariables.CARDS_PLAYED.AddRange(_card);
                    }
                    else
                    {
                        CentralVariables.CARDS_PLAYED.AddRange(_card);

                        PopOutCardsFromDeck(_card);
                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();
                        ShowCard();
                    }
                    CentralVariables.PREV_CARD = false;
                }
                else
                {
                    // Later turns make the same moves and the same rewrite but leave CARDS_PLAYED
                    // and PREV_CARD alone, so the rewritten set only reaches lastCardsPlayed.
                    if (isPairsOfFive(_card))
                    {
                        PopOutCardsFromDeck(_card);
                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();
                        ShowCard();

                        int val = GetFiveOfSpades(_card);
                        for (int c = 0; c < _card.Count; c++)
                        {
                            if (CardsValue.GetValueOfCard(_card[c]) != 17)
                            {
                                _card[c] = val;
                            }
                        }
                    }
                    else if (isPairsOfThree(_card))
                    {
                        PopOutCardsFromDeck(_card);
                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();
                        ShowCard();

                        int val = GetThreeOfClubs(_card);
                        for (int c = 0; c < _card.Count; c++)
                        {
                            if (CardsValue.GetValueOfCard(_card[c]) != 18)
                            {
                                _card[c] = val;
                            }
                        }
                    }
                    else
                    {
                        PopOutCardsFromDeck(_card);
                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();
                        ShowCard();
                    }
                }

                lastCardsPlayed.AddRange(_card);

                // TOTAL_CARDS_DEALT counts the cards still to be played, and only an exact zero
                // marks the last hand. For example, 3 left with a pair played leaves 1, so the
                // hand continues.
                CentralVariables.TOTAL_CARDS_DEALT -= _card.Count;

                if (CentralVariables.TOTAL_CARDS_DEALT == 0)
                {
                    CentralVariables.IS_LAST_HAND = true;
                }
                // Stops every running LeanTween tween in the scene, not only this deck's, before
                // control returns to the callback owner.
                LeanTween.cancelAll();
                HandPlayedCallback(true);

                TurnIndication.SetActive(false);
            }
            else
            {
                Debug.Log("[ Excption ]: Card not selected by Player.");
            }
        }
    }

    /// <summary>
    /// Waits for players hand.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void WaitForPlayersHand(Action<bool /*success*/> callback, DeckView _gameDeck)
    {
        // Only shows the turn indicator and stores the callback. The hand is played later through
        // PlayHandPlayer, which hides the indicator again.
        TurnIndication.SetActive(true);
        Debug.Log("[ Message ]: Waiting for Player to Play Hand...");
        HandPlayedCallback = callback;
    }

    /// <summary>
    /// Auto Hand Played after delay by the system.
    /// </summary>
    /// <param name="_gameDeck"></param>
    private void Timeout(DeckView _gameDeck)
    {
        // Acts only when CentralVariables.IS_TIMED_OUT is set. It plays the two lowest cards by
        // value when IS_AI_PLAYED_MULTIPLE_CARDS is set, otherwise the single lowest, through
        // PlayHandPlayer, then clears SELECTED_CARDS.
        if (CentralVariables.IS_TIMED_OUT)
        {
            List<int> selectedCards = new List<int>();

            if (CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS)
            {
                // Both start unset (-1), so only cards of the hand are picked, compared by value.
                int smallest1, smallest2;
                smallest1 = smallest2 = -1;
                foreach (int card in deck.GetCards())
                {

                    // Trace with values 7, 4, 9: 7 fills smallest1; 4 is lower, so 7 moves to
                    // smallest2 and 4 takes smallest1; 9 beats neither, so 4 and then 7 are
                    // played.
                    if (smallest1 == -1 || CardsValue.GetValueOfCard(card) < CardsValue.GetValueOfCard(smallest1))
                    {
                        smallest2 = smallest1;
                        smallest1 = card;
                    }
                    else if (smallest2 == -1 || CardsValue.GetValueOfCard(card) < CardsValue.GetValueOfCard(smallest2) && CardsValue.GetValueOfCard(card) != CardsValue.GetValueOfCard(smallest1))
                    {
                        smallest2 = card;
                    }
                }

                selectedCards.Add(smallest1);
                selectedCards.Add(smallest2);

                PlayHandPlayer(selectedCards, _gameDeck);

                CentralVariables.SELECTED_CARDS.Clear();
            }
            else
            {
                // Starts from deck.GetCard(0) and replaces it only on a strictly lower value, so
                // among equal values the card already held is kept.
                int smallestCard = deck.GetCard(0);
                foreach (int card in deck.GetCards())
                {
                    if (CardsValue.GetValueOfCard(smallestCard) > CardsValue.GetValueOfCard(card))
                    {
                        smallestCard = card;
                    }
                }

                List<int> tempCards = new List<int>();

                tempCards.Add(smallestCard);

                PlayHandPlayer(tempCards, _gameDeck);

                CentralVariables.SELECTED_CARDS.Clear();
            }

        }
    }
    #endregion

    #region Runtime Deck Operations
    /// <summary>
    /// Builds the card views for the cards in the deck.
    /// </summary>
    public void MakeDeck()
    {
        // Rebuilds every view from the Deck model. Old views are destroyed and the parallel lists
        // cleared first, so nothing from the last build survives. A player hand is sorted before
        // the build, so it always shows in Deck.SortDeck order.
        DeleteCurrentDeck();
        currentDeck.Clear();
        values.Clear();
        family.Clear();

        int xPos = 0, prevHigh = 0;
        float zPos = 0f;
        if (deck.HasCards)
        {
            if (isPlayer)
            {
                deck.SortDeck();
            }
            foreach (int card in deck.GetCards())
            {
                GameObject c = Instantiate(cardPrefab);
                c.GetComponent<CardModel>().cardIndex = card;

                // Only player cards become selectable. Opponent hands disable each card's Image so
                // it stays unseen, while game and dealer decks stay visible.
                if (isPlayer)
                {
                    c.GetComponent<CardSelectionMP>().isPlayersCard = true;
                }
                else
                {
                    if (!isGameDeck)
                    {
                        if (!deck.isDealerDeck)
                        {
                            c.GetComponent<Image>().enabled = false;
                        }
                    }
                }

                // currentDeck is keyed by card id, so a card present twice in the model throws
                // here. The build then stops with only the views made so far, asks
                // MultiplayerManager to restart the round and reports to GlobalExceptionCatcher.
                try
                {
                    currentDeck.Add(card, c);
                }
                catch (Exception)
                {
                    Debug.LogError("Card added with same key inthe current deck : Key :> "+ card + " and Value :> "+c);     
               
                    FindObjectOfType<MultiplayerManager>().RestartRoundOnError();
                    GlobalExceptionCatcher.instance.ExceptionOccurredAlreadyAdded();
                    return;
                }

                values.Add(CardsValue.GetValueOfCard(card));
                family.Add(CardsValue.GetFamilyOfCard(card));

                // Each card sits 0.01 lower in z than the one before, so overlapping cards get
                // distinct depths.
                zPos -= 0.01f;

                // The card is parented first and then placed by world position, so the offsets
                // below are world units whatever initPos's scale is.
                c.transform.SetParent(initPos);

                // Scale and spacing by role: player 1 and 0.6, game deck 1 and 0.4, dealer deck
                // 0.7 and 0.008, other hands 0.3 and 0.1.
                if (!isPlayer)
                {
                    if (!deck.isDealerDeck)
                    {
                        c.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                        offset = 0.1f;
                        
                        if (isGameDeck)
                        {
                            c.transform.localScale = new Vector3(1f, 1f, 1f);
                            offset = 0.4f;
                        }
                    }
                    else
                    {
                        c.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                        offset = 0.008f;
                    }
                }
                else
                {
                    c.transform.localScale = new Vector3(1f, 1f, 1f);
                    offset = 0.6f;
                }

                if (isGameDeck)
                {
                    Vector3 pos = Vector3.zero;

                    // While PREV_CARD is false, every card is appended to H_CARDS and laid in a
                    // row from firstPos, spaced by offset times its place in that row.
                    if (!CentralVariables.PREV_CARD)
                    {
                        CentralVariables.H_CARDS.Add(card);
                        float cOffset = offset * prevHigh;
                        pos = firstPos.position + new Vector3(cOffset, 0f, zPos);
                        prevHigh++;
                    }
                    else
                    {
                        // Later builds put cards that match H_CARDS in order into the firstPos row
                        // and the rest into the initPos row. prevHigh stops at the last H_CARDS
                        // index, so the lookup stays in range. For example, with H_CARDS 10, 20
                        // and cards 10, 20, 30, 10 and 20 go to firstPos at 0 and offset, and 30
                        // goes to initPos at 0.
                        if (CentralVariables.H_CARDS.Count > 0)
                        {
                            if (CentralVariables.H_CARDS[prevHigh] == card)
                            {
                                float cOffset = offset * prevHigh;
                                pos = firstPos.position + new Vector3(cOffset, 0f, zPos);
                                if (prevHigh != CentralVariables.H_CARDS.Count - 1)
                                {
                                    prevHigh++;
                                }
                            }
                            else
                            {
                                float cOffset = offset * xPos;
                                pos = initPos.position + new Vector3(cOffset, 0, zPos);
                                xPos++;
                            }
                        }
                        else
                        {
                            float cOffset = offset * xPos;
                            pos = initPos.position + new Vector3(cOffset, 0, zPos);
                            xPos++;
                        }
                    }
                    c.transform.position = pos;
                }
                else
                {
                    float cOffset = offset * xPos;
                    Vector3 pos = initPos.position + new Vector3(cOffset, 0, zPos);
                    xPos++;

                    c.transform.position = pos;
                }
            }
            // Marks the game deck as built, so later builds only match against H_CARDS instead of
            // appending to it.
            if (isGameDeck)
            {
                CentralVariables.PREV_CARD = true;
            }
        }
    }


    /// <summary>
    /// Shows the card.
    /// </summary>
    public void ShowCard()
    {
        foreach (GameObject card in currentDeck.Values)
        {
            card.GetComponent<CardModel>().ToggleFace(true);
        }
    }


    /// <summary>
    /// Highlights the exchanged cards.
    /// </summary>
    /// <param name="exchangedCards">Exchanged cards.</param>
    public void highlightExchangedCards(List<int> exchangedCards)
    {
        // Entries of exchangedCards with no view in this hand are ignored; only views whose card
        // id is listed animate.
        Dictionary<int, GameObject> matchingCards =
             currentDeck.Where(u => exchangedCards.Contains(u.Key))
             .ToDictionary(mc => mc.Key, mc => mc.Value);

        foreach (GameObject card in matchingCards.Values)
        {
            card.GetComponent<CardModel>().AnimateGreenColor();
        }
    }
    #endregion

    #region Runtime Game View
    /// <summary>
    /// Hides the deck.
    /// </summary>
    public void HideDeck()
    {
        this.gameObject.SetActive(false);
    }
    #endregion


    #region Runtime Card Operations
    /// <summary>
    /// Deletes the cards.
    /// </summary>
    public void DeleteCards()
    {
        // Destroys this hand's views and every child under firstPos, when set, and under initPos.
        // Unity's Destroy takes effect after the frame, so childCount stays fixed while the loops
        // index through it.
        DeleteCurrentDeck();
        if (firstPos != null)
        {
            for (int c = 0; c < firstPos.childCount; c++)
            {
                Destroy(firstPos.GetChild(c).gameObject);
            }
        }
        for (int c = 0; c < initPos.childCount; c++)
        {
            Destroy(initPos.GetChild(c).gameObject);
        }

    }

    bool isCardVisible;
    /// <summary>
    /// Flips the current deck.
    /// </summary>
    public void FlipDeck()
    {
        // Flips only on the first call: isCardVisible is set afterwards and nothing here resets
        // it.
        if (currentDeck != null)
        {
            if (!isCardVisible)
            {
                foreach (GameObject card in currentDeck.Values)
                {
                    card.GetComponent<CardFlipper>().FlipCard(card.GetComponent<CardModel>().cardIndex);
                }
                isCardVisible = true;
            }
        }
        else
        {
            Debug.Log("[Excption]: Current Deck is Empty");
        }
    }


    #endregion

    #region Runtime Deal Operations
    /// <summary>
    /// Shuffles the deck.
    /// </summary>
    public void ShuffleDeck()
    {
        // The views are rebuilt from the shuffled model, but MakeDeck sorts a player's deck again,
        // so only non-player decks show the shuffled order.
        DeleteCurrentDeck();
        currentDeck.Clear();
        deck.Shuffle();
        MakeDeck();
    }


    /// <summary>
    /// Resets the deck.
    /// </summary>
    public void ResetDeck()
    {
        // Empties only the model; existing views stay on screen until MakeDeck or DeleteCards
        // runs.
        deck.EmptyDeck();
    }


    /// <summary>
    /// Deletes one specific card.
    /// </summary>
    /// <param name="_card">Card.</param>
    private void DeleteCurrentCard(GameObject _card)
    {
        Destroy(_card);
    }


    /// <summary>
    /// Deletes the current deck.
    /// </summary>
    private void DeleteCurrentDeck()
    {
        // Destroys the objects but leaves their entries in currentDeck, which MakeDeck and
        // ShuffleDeck clear right after this call.
        foreach (GameObject card in currentDeck.Values)
        {
            Destroy(card);
        }
    }

    /// <summary>
    /// Gets the smallest card.
    /// </summary>
    /// <returns>The smallest card.</returns>
    public List<int> GetSmallestCard()
    {
        List<int> tempCard = new List<int>();
        // Wraps Deck.SmallestCard in a one-item list, the same shape PlayHandPlayer takes.
        tempCard.Add(deck.SmallestCard());
        return tempCard;
    }

    public List<int> GetSmallestCards(int numberOfCards)
    {
        List<int> tempCards = new List<int>();

        // Works on a copied list, so the model's own order is untouched. It returns the first
        // numberOfCards in CentralVariables.BubbleSortA order, and asking for more than the hand
        // holds throws ArgumentOutOfRangeException.
        tempCards.AddRange(deck.GetAllCards());
        tempCards = CentralVariables.BubbleSortA(tempCards);

        List<int> retCards = new List<int>();

        for (int c = 0; c < numberOfCards; c++)
        {
            retCards.Add(tempCards[c]);
        }
        return retCards;
    }
    #endregion
}
