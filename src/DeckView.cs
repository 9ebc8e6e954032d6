/*
 * Turns one hand of cards into on-screen objects and plays its turns: the player's hand, a hidden
 * hand, a dealer deck, or the shared game deck, chosen by flags. The cards are integer indices
 * held in a sibling Deck component. MakeDeck rebuilds the card objects and the parallel
 * values/family lists from that Deck, so each Deck change is followed by MakeDeck before values is
 * read again. AI turns and exchanges run as coroutines that move cards into the game deck's
 * DeckView and then invoke a stored callback; for the player, a Wait method stores the callback
 * and a later PlayHandPlayer or ExchangeCardsPlayer call invokes it. Static CentralVariables
 * fields (CARDS_PLAYED, H_CARDS, PREV_CARD, TOTAL_CARDS_DEALT, IS_FIRST_TURN) carry round state
 * between hands and drive the game deck's layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Needs a Deck component on the same GameObject, fetched in Initialize. It also needs a scene
/// object named UI_PLAYER with a UI_Player component, fetched in Awake.
/// </summary>
public class DeckView : MonoBehaviour
{
    /// <summary>
    /// Active while this hand is expected to act. During an AI turn its Image fillAmount is also
    /// tweened, so the object must carry an Image component.
    /// </summary>
    public GameObject TurnIndication;
    public GameObject TapToGetTimeObject;

    public GameObject DealerIndication;
    public Text text_chips;
    public Text text_Name;
    public Image SmallestCardImage;


    public int GreenChipsInt;
    public int YellowChipsInt;
    public List<GameObject> GreenChips;
    public List<GameObject> YellowChips;
    public GameObject messagePanel;
    public TextMeshProUGUI message;

    /// <summary>
    /// isPlayer makes MakeDeck sort the hand and mark cards selectable, and makes PlayHandPlayer
    /// act at all. isGameDeck selects the two-row H_CARDS layout. isDealer is read only by
    /// SetDealer.
    /// </summary>
    public bool isPlayer, isDealer, isGameDeck;
    public int playerSmallestCard;

    /// <summary>
    /// Holds the real card indices; currentDeck, values and family are views of it rebuilt by
    /// MakeDeck.
    /// </summary>
    private Deck deck;
    public int chipsCount;
    /// <summary>
    /// Each callback is stored by its matching Wait method and invoked with true when the hand or
    /// exchange ends. The field is read at that moment, so it must already be set.
    /// </summary>
    public Action<bool> HandPlayedCallback;
    public Action<bool> AIHandPlayedCallback;
    public Action<bool> AIExchangeCallback;
    public Action<bool> PlayerExchangeCallback;

    public string playerName = "Player";



    //For card UI
    public GameObject cardPrefab;
    /// <summary>
    /// Maps each card index to the object built for it in the last MakeDeck. Because Dictionary.Add
    /// is used, a card index may appear only once in the Deck.
    /// </summary>
    public Dictionary<int, GameObject> currentDeck = new Dictionary<int, GameObject>();
    public List<int> lastCardsPlayed = new List<int>();

    /// <summary>
    /// Card values in the same order as deck.GetCard(i) at the last MakeDeck. Several methods pair
    /// values[i] with deck.GetCard(i), so the pairing holds only until the Deck changes again.
    /// </summary>
    public List<int> values = new List<int>();
    [HideInInspector]
    public List<int> family = new List<int>();

    /// <summary>
    /// MakeDeck overwrites this spacing for every card it builds, according to the deck kind, so a
    /// value set beforehand is replaced once the deck has cards.
    /// </summary>
    [HideInInspector]
    public float offset = 0.5f;
    /// <summary>
    /// Parent of every card object and origin of the normal card row; firstPos is the origin of the
    /// game deck's H_CARDS row.
    /// </summary>
    [HideInInspector]
    public Transform initPos;
    [HideInInspector]
    public Transform firstPos;

    private UI_Player uiPlayer;
    /// <summary>
    /// Lets FlipDeck act only while the cards are hidden and HideDeck only while they are flipped.
    /// </summary>
    private bool isCardVisible;
    /// <summary>
    /// Counts the card objects from the last MakeDeck, not the Deck. After ResetDeck it stays false
    /// until the next rebuild.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            if (currentDeck.Count > 0)
                return false;
            else
                return true;
        }
    }
    /// <summary>
    /// Cards drawn from the game deck by the last non-empty ExchangeCardsPlayer, read by
    /// highlightExchangedCards(). It is null before the first such exchange.
    /// </summary>
    private List<int> _cardsToGet;
    /// <summary>
    /// Set for the whole of PlayAIAfterDelay so that PlayHandAI cannot start a second AI turn on
    /// top of it.
    /// </summary>
    private bool isCoroutineRunning;

    private void Awake()
    {
        // GameObject.Find matches only active objects by name, so UI_PLAYER must be active when
        // this component wakes.
        uiPlayer = GameObject.Find("UI_PLAYER").GetComponent<UI_Player>();
    }

    public void Initialize()
    {
        // Must run before any other deck method, because deck stays null until here. Each call
        // also replaces both chip lists with empty ones.
        deck = GetComponent<Deck>();
       
        deck.Initialize();
        GreenChips = new List<GameObject>();
        YellowChips = new List<GameObject>();
    }

   

    /// <summary>
    /// Only the player's hand touches the dealer UI, and it shows the isDealer state; for any other
    /// hand this call does nothing.
    /// </summary>
    public void SetDealer()
    {
        if (isDealer)
        {
            if (isPlayer)
            {
                
                uiPlayer.IsDealer(true);
            }

        }
        else
        {
            if (isPlayer)
            {
                

                uiPlayer.IsDealer(false);
            }

        }

    }
    /// <summary>
    /// Clears the dealer UI whether or not this is the player's hand.
    /// </summary>
    public void RemoveDealer()
    {
        uiPlayer.IsDealer(false);
    }

    public void SetDeckViewPosition(Transform _position)
    {
        initPos = _position;
    }
    public void SetFirstCardPosition(Transform _position)
    {
        firstPos = _position;
    }

    public void PopOutCardsFromDeck(List<int> _cards)
    {
        deck.PopOut(_cards);
    }

    public int PopoutCardFromDeck()
    {
        return deck.PopOut();
    }

    public void PushInCardToDeck(List<int> _card)
    {
        for(int i=0; i < _card.Count; i++)
            deck.PushIn(_card[i]);
    }

    public void PushInCardToDeck(int _card)
    {
        deck.PushIn(_card);
    }

    /// <summary>
    /// Returns the first card, in hand order, whose value is at least the played card's value; with
    /// no such card it returns the hand's first card. Example: values [3,7,9] and played value 7
    /// give deck.GetCard(1). Needs a non-empty hand and values that are current.
    /// </summary>
    public int GetGreaterCard(int _cardPlayed)
    {
        int playedCardValue = CardsValue.GetValueOfCard(_cardPlayed);
        int index = deck.GetCard(0);

        for (int i = 0; i < values.Count; i++)
        {
            if (playedCardValue <= values[i])
            {
                index = deck.GetCard(i);
                break;
            }
        }
        return index;
    }
    /// <summary>
    /// Scans the whole hand. Because the test is &gt;=, a tie picks the later card: values [4,2,2]
    /// return deck.GetCard(2). Needs at least one card.
    /// </summary>
    public int GetSmallestCard()
    {
        int smallestValue = CardsValue.GetValueOfCard(deck.GetCard(0));
        int index = deck.GetCard(0);

        for (int i = 0; i < values.Count; i++)
        {
            if (smallestValue >= CardsValue.GetValueOfCard(deck.GetCard(i)))
            {
                smallestValue = CardsValue.GetValueOfCard(deck.GetCard(i));
                index = deck.GetCard(i);
            }
        }
        return index;
    }

    /// <summary>
    /// Stores the callback first, because ExchangeCardsAI invokes it when it finishes.
    /// </summary>
    public void WaitForAIToExchange(Action<bool> callBack, DeckView _gameDeck)
    {
        AIExchangeCallback = callBack;

        StartCoroutine(ExchangeCardsAI(_gameDeck, CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE));
    }

    /// <summary>
    /// Only shows the indicator and stores the callback. The swap happens when ExchangeCardsPlayer
    /// is called, and that call invokes the callback.
    /// </summary>
    public void WaitForPlayerToExchange(Action<bool> callBack, DeckView _gameDeck)
    {
        TurnIndication.SetActive(true);
        PlayerExchangeCallback = callBack;
    }
    /// <summary>
    /// Blinks for two seconds and leaves the indicator on. ExchangeCardsAI waits three seconds, so
    /// the blinking ends before it hides the indicator.
    /// </summary>
    private IEnumerator ExchangeAnimation()
    {
       

        TurnIndication.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(true);


    }
    /// <summary>
    /// Blinks for two seconds, ends with the indicator hidden, and only then reports the player's
    /// exchange as done.
    /// </summary>
    private IEnumerator ExchangeAnimationPlayer()
    {
        TurnIndication.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        TurnIndication.SetActive(false);
        PlayerExchangeCallback(true);


    }
    public IEnumerator ExchangeCardsAI(DeckView _gameDeck, int _numberOfCards)
    {
        TurnIndication.SetActive(true);
        // CentralVariables.PROBABILITY_FOR_EXCHANGE decides whether the AI swaps, and the decision
        // is published in IS_AI_EXCHANGING. A swap waits three seconds with blinking; no swap
        // waits one second.
        if (CentralVariables.PROBABILITY_FOR_EXCHANGE < 3)
        {
            CentralVariables.IS_AI_EXCHANGING = true;
            StartCoroutine(ExchangeAnimation());
            yield return new WaitForSeconds(3);
        }
        else
        {
            CentralVariables.IS_AI_EXCHANGING = false;
            yield return new WaitForSeconds(1);
        }    


        if (CentralVariables.IS_AI_EXCHANGING)
        {
            List<int> _cards = new List<int>();
            for (int i = 0; i < _numberOfCards; i++)
            {
                // Each pass picks the lowest-valued card not yet chosen. With hand values [9,2,5]
                // and two cards to swap, it picks the 2 and then the 5. The hand must hold at
                // least _numberOfCards cards.
                _cards.Add(deck.GetAllCards().Except(_cards).OrderBy(CardsValue.GetValueOfCard).First());
            }
            PopOutCardsFromDeck(_cards);
            PushInCardToDeck(_cards.Select(c => _gameDeck.PopoutCardFromDeck()).ToList());
            _gameDeck.PushInCardToDeck(_cards);
            // Rebuilds only this hand; the game deck's card objects are not rebuilt here.
            MakeDeck();
        }
        TurnIndication.SetActive(false);
        AIExchangeCallback(true);


    }

    public void ExchangeCardsPlayer(DeckView _gameDeck, List<int> _cards)
    {
        if(_cards.Count > 0)
        {
            // Draws one game-deck card per discarded card before the discards go back in, so the
            // player cannot draw their own cards back. The drawn cards are kept for
            // highlightExchangedCards.
            _cardsToGet = new List<int>();
            for (int i = 0; i < _cards.Count; i++)
            {
                _cardsToGet.Add(_gameDeck.PopoutCardFromDeck());
            }
            _gameDeck.PushInCardToDeck(_cards);

            PopOutCardsFromDeck(_cards);

            PushInCardToDeck(_cardsToGet);

            MakeDeck();

            // Cards are shown face up after the rebuild, since MakeDeck creates fresh objects.
            ShowCard();
            TurnIndication.SetActive(false);
            // The callback is invoked by ExchangeAnimationPlayer about two seconds later, not
            // here.
            StartCoroutine(ExchangeAnimationPlayer());
        }
        else
        {
            // With nothing selected, the exchange ends at once without a swap.
            TurnIndication.SetActive(false);
            PlayerExchangeCallback(true);
        }



    }

    /// <summary>
    /// Like GetGreaterCard, but it needs a strictly higher value. With no such card it falls back
    /// to GetSmallestCard and sets MULTIPLE_SMALLEST. Example: values [3,7,9] against a played 7
    /// give deck.GetCard(2).
    /// </summary>
    private int MakeStrategyAI(int _cardPlayed)
    {
        int playedCardValue = CardsValue.GetValueOfCard(_cardPlayed);
        int index = -1;
        for (int i = 0; i < values.Count; i++)
        {
            if (playedCardValue < values[i])
            {
                index = deck.GetCard(i);
                break;
            }
        }

        if (index == -1)
        {
            int smallestCard = GetSmallestCard();
            Debug.Log("Card Played By Other: "+CardsValue.GetValueOfCard(_cardPlayed) +" Card Played: "+CardsValue.GetValueOfCard(smallestCard));
            CentralVariables.MULTIPLE_SMALLEST = true;
            return smallestCard;
        }
        Debug.Log("Card Played By Other: " + CardsValue.GetValueOfCard(_cardPlayed) + " Card Played: " + CardsValue.GetValueOfCard(index));
        return index;

    }

    /// <summary>
    /// Returns the first two cards, in hand order, that share a value above 6, or an empty list.
    /// Its filter matches CheckForPairs, so when that returns true this list has two cards.
    /// </summary>
    private List<int> GetPairsOfCard()
    {
        List<int> _cardsIndex = new List<int>();

        for (int i = 0; i < values.Count; i++)
        {
            for (int j = i + 1; j < values.Count; j++)
            {
                if (values[i] == values[j] && values[j]>6)
                {
                    _cardsIndex.Add(deck.GetCard(i));
                    _cardsIndex.Add(deck.GetCard(j));
                    return _cardsIndex;
                }
            }
        }
        return _cardsIndex;
    }

    /// <summary>
    /// Keeps only values above 6, then compares every pair of them for equality.
    /// </summary>
    private bool CheckForPairs()
    {
        List<int> _cards = values.Where(x => x > 6).ToList();
        for (int i = 0; i < _cards.Count; i++)
        {
            for (int j = i + 1; j < _cards.Count; j++)
            {
                if (_cards[i] == _cards[j])
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts the hand values that are at least every played card's value, and succeeds when that
    /// count reaches the number of played cards. Example: played values [5,8] and hand values
    /// [9,10,4] give a count of 2, so true. An empty played list returns true.
    /// </summary>
    private bool CheckForMultipleCards(List<int> _card)
    {
        bool _hasGreaterCard = false;

        int loops = 0;

        for (int i = 0; i < values.Count; i++)
        {

            for (int j = 0; j < _card.Count; j++)
            {
                if (values[i] >= CardsValue.GetValueOfCard(_card[j]))
                    _hasGreaterCard = true;
                else
                {
                    _hasGreaterCard = false;
                    break;
                }
            }
            if (_hasGreaterCard)
                loops++;
        }

        if (loops >= _card.Count)
            return true;
        else
            return false;

    }

    /// <summary>
    /// True when the card's value is at least the smallest entry of _values.
    /// </summary>
    private bool isGreater(int _card, List<int> _values)
    {
        for(int i = 0; i < _values.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_card) >= _values[i])
                return true;
        }
        return false;
    }
    /// <summary>
    /// Sorts playing with CentralVariables.BubbleSortA, then takes one entry per played card,
    /// starting from the end of that order. playing must hold at least _cardsPlayed.Count entries.
    /// The entries are card indices, not values.
    /// </summary>
    private List<int> MakeAIStrategyForMultipleCards(List<int> _cardsPlayed, List<int> playing)
    {
        playing = CentralVariables.BubbleSortA(playing);
        int _count = playing.Count - 1;
        List<int> _indexesToPlay = new List<int>();

        for (int i = 0; i < _cardsPlayed.Count; i++)
        {
            _indexesToPlay.Add(playing[_count]);
            _count--;
        }

        return _indexesToPlay;
    }

    /// <summary>
    /// Greedy two-pointer match after both lists are sorted in place, so the caller's lists (here
    /// CARDS_PLAYED and values) come back reordered. Example: played values [5,9] and hand
    /// [4,6,10]: 4 is skipped, 6 covers 5 and 10 covers 9, so true. played must be non-empty when
    /// playing is.
    /// </summary>
    private bool CanPlayMultipleCards(List<int> played, List<int> playing)
    {
        played.Sort((a, b) => CardsValue.GetValueOfCard(a) - CardsValue.GetValueOfCard(b));
        playing.Sort();

        int playingCard =0, playedCard = 0;

        int loops = 0;

        while (playingCard < playing.Count)
        {
            if (playing[playingCard] >= CardsValue.GetValueOfCard(played[playedCard]))
            {
                loops++;
                playingCard++;
                playedCard++;
            }
            else
            {
                playingCard++;
            }
            if (playedCard >= played.Count)
                break;
        }

        if (loops >= played.Count)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Returns the highest-valued card; on ties the strict &lt; keeps the earliest. Needs a
    /// non-empty hand.
    /// </summary>
    private int PlayFirstHandAI()
    {
        int highestValue = values[0];
        int index = deck.GetCard(0);

        for (int i = 1; i < values.Count; i++)
        {
            if (highestValue < values[i])
            {
                highestValue = values[i];
                index = deck.GetCard(i);
            }
        }
        return index;
    }

    /// <summary>
    /// Runs one AI turn. Every card it plays moves from this hand into _gameDeck and is recorded in
    /// CentralVariables. The game deck is rebuilt once at the end, and then AIHandPlayedCallback
    /// fires.
    /// </summary>
    IEnumerator PlayAIAfterDelay(DeckView _gameDeck)
    {
        CentralVariables.MULTIPLE_SMALLEST = false;
        isCoroutineRunning = true;
        // Waits a random 0.5 to 1 second while the indicator's fill drains from 1 to 0 over one
        // second.
        float _random = UnityEngine.Random.Range(0.5f, 1f);
        TurnIndication.GetComponent<Image>().fillAmount = 1;
        LeanTween.value(this.gameObject, (float val) =>
        {
            TurnIndication.GetComponent<Image>().fillAmount = val;
        }, 1, 0, 1);

        yield return new WaitForSeconds(_random);

        if (values.Count != 0)
        {
            List<int> _index = new List<int>();
            int _cardIndex = 0;

            if (CentralVariables.IS_FIRST_TURN)
            {

                // Records whether the AI holds two cards or fewer; a pair is never opened in that
                // case.
                if (values.Count > 2)
                    CentralVariables.IS_SECONDLAST_CARD_AI = false;
                else
                    CentralVariables.IS_SECONDLAST_CARD_AI = true;


                CentralVariables.NUMBER_OF_CARDS_TO_PLAY = 1;

                // Integer Range excludes the maximum, so _chance is 0 to 4 and the pair branch is
                // taken 2 times in 5 when a pair exists.
                int _chance = UnityEngine.Random.Range(0, 5);

                Debug.Log("CHANCE FOR MULTIPLE CARDS: " + _chance);
                if (CheckForPairs() && _chance < 2 && !CentralVariables.IS_SECONDLAST_CARD_AI)
                {
                    CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = true; 
                    // Both pair cards are chosen before any card moves, so the rebuilds inside the
                    // loop cannot change the choice.
                    List<int> _selectedPairs =   GetPairsOfCard();

                    for(int counter = 0; counter < _selectedPairs.Count; counter++)
                    {
                        _index.Add(_selectedPairs[counter]);

                        // Cards move one at a time, so CARDS_PLAYING is 1 on each pass and
                        // TOTAL_CARDS_DEALT drops by one per card.
                        PopOutCardsFromDeck(_index);

                        _gameDeck.PushInCardToDeck(_index);

                        MakeDeck();

                        CentralVariables.CARDS_PLAYED.Add(_selectedPairs[counter]);

                        CentralVariables.CARDS_PLAYING = _index.Count;
                        CentralVariables.TOTAL_CARDS_DEALT -= CentralVariables.CARDS_PLAYING;

                        lastCardsPlayed.Add(_selectedPairs[counter]);
                        _index.Clear();
                    }
                       

                }
                else
                {
                    CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS = false;
                    for (int i = 0; i < CentralVariables.NUMBER_OF_CARDS_TO_PLAY; i++)
                    {

                        _cardIndex = PlayFirstHandAI();

                        _index.Add(_cardIndex);

                        PopOutCardsFromDeck(_index);

                        _gameDeck.PushInCardToDeck(_index);

                        MakeDeck();

                        CentralVariables.CARDS_PLAYED.Add(_cardIndex);

                        CentralVariables.CARDS_PLAYING = _index.Count;
                        CentralVariables.TOTAL_CARDS_DEALT -= CentralVariables.CARDS_PLAYING;

                        lastCardsPlayed.Add(_cardIndex);
                        _index.Clear();
                    }

                    
                }
                
                // Clearing PREV_CARD makes the next game-deck rebuild append all its cards to
                // H_CARDS and lay them out from firstPos.
                CentralVariables.PREV_CARD = false;
            }
            else
            {
                // Later turns must answer every card in CARDS_PLAYED. This check also sorts
                // CARDS_PLAYED and values in place.
                if(CanPlayMultipleCards(CentralVariables.CARDS_PLAYED, values))
                {
                    bool _new = false;
                    List<int> _indexes =  MakeAIStrategyForMultipleCards(CentralVariables.CARDS_PLAYED, deck.GetAllCards());

                    for(int q = 0; q < _indexes.Count; q++)
                    {

                        List<int> _tempCards = new List<int>();

                        _cardIndex = _indexes[q];
                        _index.Add(_cardIndex);


                        // A card that passes replaces entry q of CARDS_PLAYED, so the list keeps
                        // its length and now holds the cards to beat. H_CARDS is cleared on the
                        // first such card and then lists this turn's cards for the game-deck
                        // layout.
                        if (isGreater(_cardIndex, values))
                            _tempCards.Add(_cardIndex);

                        if (_tempCards.Count > 0)
                        {
                            CentralVariables.SWAP_HIGHEST_CARD_POSITION = true; 

                            CentralVariables.NEW_HIGHEST_CARD = _tempCards[0];

                            CentralVariables.CARDS_PLAYED[q] = _tempCards[0];

                            if(!_new)
                            {
                                _new = true;
                                CentralVariables.H_CARDS.Clear();
                            }
                            CentralVariables.H_CARDS.Add(_cardIndex);

                            
                        }

                        PopOutCardsFromDeck(_index);

                        _gameDeck.PushInCardToDeck(_index);

                        MakeDeck();

                        CentralVariables.CARDS_PLAYING = _index.Count;

                        CentralVariables.TOTAL_CARDS_DEALT -=CentralVariables.CARDS_PLAYING;

                        lastCardsPlayed.Add(_cardIndex);

                        _index.Clear();

                    }

                }
                else
                {
                    //Lowest Card Played
                    for (int i = 0; i < CentralVariables.CARDS_PLAYED.Count && deck.HasCards; i++)
                    {
                        List<int> _tempCards = new List<int>();

                        // Plays the smallest card once per entry in CARDS_PLAYED, stopping early
                        // if the hand runs out. MakeDeck inside the loop refreshes values, so each
                        // pass sees the reduced hand.
                        _cardIndex = GetSmallestCard();

                        
                        _index.Add(_cardIndex);


                        if (_tempCards.Count > 0)
                        {
                            CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;

                            CentralVariables.NEW_HIGHEST_CARD = _tempCards[0];

                            CentralVariables.CARDS_PLAYED[i] = _tempCards[0];

                            CentralVariables.H_CARDS.Clear();

                            CentralVariables.H_CARDS.Add(_cardIndex);
                        }

                        PopOutCardsFromDeck(_index);

                        _gameDeck.PushInCardToDeck(_index);

                        MakeDeck();

                        CentralVariables.CARDS_PLAYING = _index.Count;

                        CentralVariables.TOTAL_CARDS_DEALT -= CentralVariables.CARDS_PLAYING;

                        lastCardsPlayed.Add(_cardIndex);

                        _index.Clear();

                    }

                }

            }


            // Once no dealt cards remain, the round is flagged as the last hand.
            if (CentralVariables.TOTAL_CARDS_DEALT == 0)
            {
                CentralVariables.IS_LAST_HAND = true;
                
               
            }
            Debug.Log("[ Message ]: Hand Played by AI");
        }

        // Runs even when the AI had no cards, so the game deck's layout still uses any H_CARDS
        // change before the callback fires.
        _gameDeck.MakeDeck();
        TurnIndication.SetActive(false);
        AIHandPlayedCallback(true);
        isCoroutineRunning = false;
    }

    /// <summary>
    /// The callback must be stored before the coroutine starts, because the coroutine reads it when
    /// it ends.
    /// </summary>
    public void WaitForAIsHand(Action<bool> callback, DeckView _gameDeck)
    {
        AIHandPlayedCallback = callback;
        PlayHandAI(_gameDeck);
    }

    /// <summary>
    /// If a turn is already running, only the indicator is shown. The running coroutine then
    /// invokes whatever callback WaitForAIsHand stored last.
    /// </summary>
    public void PlayHandAI(DeckView _gameDeck)
    {
        TurnIndication.SetActive(true);

        if (!isCoroutineRunning)
        {
            StartCoroutine(PlayAIAfterDelay(_gameDeck));
        }



    }

    /// <summary>
    /// True only when some card has value 17 and every card has value 5 or 17. So [5,17] and [17]
    /// pass, [5,5] fails, and an empty list fails.
    /// </summary>
    private bool isPairsOfFive(List<int> _card)
    {
        bool _has5 = false;

        for(int i=0; i < _card.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_card[i]) == 17)
            {
                _has5 = true;
            }
        }


        if (_has5)
        {
            for (int i = 0; i < _card.Count; i++)
            {
                if (CardsValue.GetValueOfCard(_card[i]) != 5 && CardsValue.GetValueOfCard(_card[i]) != 17)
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
    /// <summary>
    /// Same rule as isPairsOfFive with 18 and 3: some card must be 18 and all must be 3 or 18.
    /// </summary>
    private bool isPairsOfThree(List<int> _card)
    {
        bool _has3 = false;

        for (int i = 0; i < _card.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_card[i]) == 18)
            {
                _has3 = true;
            }
        }


        if (_has3)
        {
            for (int i = 0; i < _card.Count; i++)
            {
                if (CardsValue.GetValueOfCard(_card[i]) != 3 && CardsValue.GetValueOfCard(_card[i]) != 18)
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

    /// <summary>
    /// Returns the last card with value 17, or 0 when none is present.
    /// </summary>
    private int GetFiveOfSpades(List<int> _card)
    {
        int cardPosition = 0;
        for (int i = 0; i < _card.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_card[i]) == 17)
            {
                cardPosition = _card[i];
                
            }
        }
        return cardPosition;
    }
    /// <summary>
    /// Returns the last card with value 18, or 0 when none is present.
    /// </summary>
    private int GetThreeOfClubs(List<int> _card)
    {
        int cardPosition = 0;
        for (int i = 0; i < _card.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_card[i]) == 18)
            {
                cardPosition = _card[i];
                
            }
        }
        return cardPosition;
    }

    /// <summary>
    /// Applies only to the player's hand and needs at least one card. HandPlayedCallback must
    /// already be set by WaitForPlayersHand, because it is invoked at the end.
    /// </summary>
    public void PlayHandPlayer(List<int> _card, DeckView _gameDeck)
    {
        if (isPlayer)
        {
            if (_card.Count > 0)
            {
                if (CentralVariables.IS_FIRST_TURN)
                {
                    if (isPairsOfFive(_card))
                    {
                        PopOutCardsFromDeck(_card);

                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();

                        ShowCard();

                        // After the real cards have moved, every non-17 card in the caller's list
                        // is replaced by the 17 card. So [c5, c17] is recorded as [c17, c17].
                        int pos = GetFiveOfSpades(_card);

                        for(int i=0; i < _card.Count; i++)
                        {
                            if (CardsValue.GetValueOfCard(_card[i]) != 17)
                            {
                                _card[i] = pos;
                            }
                        }


                        // On the first turn the rewritten list becomes the cards that later hands
                        // must answer.
                        CentralVariables.CARDS_PLAYED.AddRange(_card);

                    }
                    else if (isPairsOfThree(_card))
                    {
                        PopOutCardsFromDeck(_card);

                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();

                        ShowCard();

                        int pos = GetThreeOfClubs(_card);

                        for (int i = 0; i < _card.Count; i++)
                        {
                            if (CardsValue.GetValueOfCard(_card[i]) != 18)
                            {
                                _card[i] = pos;
                            }
                        }


                        CentralVariables.CARDS_PLAYED.AddRange(_card);

                    }
                    else
                    {
                        // In this branch the cards are recorded unchanged.
                        CentralVariables.CARDS_PLAYED.AddRange(_card);
                        PopOutCardsFromDeck(_card);

                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();

                        ShowCard();
                    }

                    
                    // Makes the game deck's next rebuild reset its H_CARDS layout, as the AI's
                    // first turn does.
                    CentralVariables.PREV_CARD = false;
                    
                }
                else
                {

                    // Later turns rewrite the list the same way but do not touch CARDS_PLAYED;
                    // only lastCardsPlayed and the card count see the result.
                    if (isPairsOfFive(_card))
                    {
                        PopOutCardsFromDeck(_card);

                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();

                        ShowCard();

                        int pos = GetFiveOfSpades(_card);

                        for (int i = 0; i < _card.Count; i++)
                        {
                            if (CardsValue.GetValueOfCard(_card[i]) != 17)
                            {
                                _card[i] = pos;
                            }
                        }
                    }
                    else if (isPairsOfThree(_card))
                    {
                        PopOutCardsFromDeck(_card);

                        _gameDeck.PushInCardToDeck(_card);

                        MakeDeck();

                        ShowCard();

                        int pos = GetThreeOfClubs(_card);

                        for (int i = 0; i < _card.Count; i++)
                        {
                            if (CardsValue.GetValueOfCard(_card[i]) != 18)
                            {
                                _card[i] = pos;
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

                // Records the list after any rewrite, so 5 and 3 cards appear here as the 17 or 18
                // card.
                lastCardsPlayed.AddRange(_card);
                CentralVariables.TOTAL_CARDS_DEALT -= _card.Count;

                if (CentralVariables.TOTAL_CARDS_DEALT == 0)
                {
                    CentralVariables.IS_LAST_HAND = true;
                }
                // Stops every active LeanTween tween, including any indicator fill tween, before
                // the turn is handed on.
                LeanTween.cancelAll();

                HandPlayedCallback(true);

                TurnIndication.SetActive(false);
                CentralVariables.TOTAL_HANDS_PLAYED++;
            }
            else
            {
                Debug.Log("[ Excption ]: Card not selected by Player.");            
            }
        }
    }

    /// <summary>
    /// Only shows the indicator and stores the callback; the hand ends when PlayHandPlayer runs.
    /// </summary>
    public void WaitForPlayersHand(Action<bool> callback, DeckView _gameDeck)
    {
        TurnIndication.SetActive(true);
        HandPlayedCallback = callback;
    }

    /// <summary>
    /// Plays automatically for the player when IS_TIMED_OUT is set. It answers a multi-card AI play
    /// with two cards and otherwise plays one card.
    /// </summary>
    void Timeout(DeckView _gameDeck)
    {
            if (CentralVariables.IS_TIMED_OUT)
            {
                List<int> _cards = new List<int>();
                if (CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS)
                {
                    // Both start as the hand's first two cards, so only held cards are played.
                    int firstSmallestCard = deck.GetCard(0);
                    int secondSmallestCard = deck.GetCard(1);

                    // Keeps the lowest card and the lowest card of a different value. Example:
                    // cards a,b,c,d with values [8,3,3,5] give b(3) and d(5). A hand whose first
                    // two cards share the lowest value, such as [3,3], returns both.
                    foreach (int eachCard in deck.GetCards())
                    {
                        if (CardsValue.GetValueOfCard(eachCard) < CardsValue.GetValueOfCard(firstSmallestCard))
                        {
                            secondSmallestCard = firstSmallestCard;
                            firstSmallestCard = eachCard;
                        }
                        else if (CardsValue.GetValueOfCard(eachCard) < CardsValue.GetValueOfCard(secondSmallestCard) &&
                            CardsValue.GetValueOfCard(eachCard) != CardsValue.GetValueOfCard(firstSmallestCard))
                        {
                            secondSmallestCard = eachCard;

                        }

                    }
                    _cards.Add(firstSmallestCard);
                    _cards.Add(secondSmallestCard);
                    PlayHandPlayer(_cards, _gameDeck);
                    CentralVariables.SELECTED_CARDS.Clear();
                }
                else
                {
                    // Picks the lowest card; the strict > keeps the earliest on ties. Needs at
                    // least one card.
                    int smallestCard = deck.GetCard(0);

                    foreach (int eachCard in deck.GetCards())
                    {
                        if (CardsValue.GetValueOfCard(smallestCard) > CardsValue.GetValueOfCard(eachCard))
                        {
                            smallestCard = eachCard;
                        }
                    }
                    List<int> gameCards = new List<int>();
                    gameCards.Add(smallestCard);
                    PlayHandPlayer(gameCards, _gameDeck);
                    CentralVariables.SELECTED_CARDS.Clear();
                }
            }
    }

    /// <summary>
    /// Destroys the old card objects and clears the parallel lists, then builds one object per Deck
    /// card in Deck order. values and family are filled in that order. When the Deck is empty,
    /// nothing is built and PREV_CARD is left unchanged.
    /// </summary>
    public void MakeDeck()
    {
        DeleteCurrentDeck();
        currentDeck.Clear();
        values.Clear();
        family.Clear();

        int currentCardsCounter = 0;
        int currentCardsCounterForGameDeck = 0;
        float zValue = 0;
        if (deck.HasCards)
        {
            if (isPlayer)
            {
                // The player's Deck is sorted first, so the player's values follow the sorted
                // order.
                deck.SortDeck();
            }

            foreach (var index in deck.GetCards())
            {
                GameObject card = Instantiate(cardPrefab);
                card.GetComponent<CardModel>().cardIndex = index;

                
                if (isPlayer)
                {
                    card.GetComponent<CardSelection>().isPlayersCard = true;

                }
                else
                {
                    // Cards of a hand that is neither the game deck nor a dealer deck get their
                    // Image disabled and do not show.
                    if(!isGameDeck && !deck.isDealerDeck)
                        card.GetComponent<Image>().enabled = false;
                }
                currentDeck.Add(index, card);
                values.Add(CardsValue.GetValueOfCard(index));
                family.Add(CardsValue.GetFamilyOfCard(index));
                // Each later card sits 0.01 lower on z than the one before.
                zValue -= 0.01f;
                card.transform.SetParent(initPos);
                // Scale and spacing per kind: hidden hand 0.3 and 0.1, game deck 1 and 0.4, dealer
                // 0.7 and 0.008, player 1 and 0.6.
                if (!isPlayer)
                {
                    if(!deck.isDealerDeck)
                    {
                        card.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                        offset = 0.1f;

                        if (isGameDeck)
                        {
                            card.transform.localScale = new Vector3(1f, 1f, 1f);
                            offset = 0.4f;
                        }
                    }
                    else
                    {
                        card.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                        offset = 0.008f;
                    }

                }
                else
                {
                    card.transform.localScale = new Vector3(1f, 1f, 1f);
                    offset = 0.6f;
                }
                if (isGameDeck)
                {
                    Vector3 finalPosition = Vector3.zero;

                    // On the first rebuild after PREV_CARD is cleared, every game-deck card is
                    // appended to H_CARDS and laid out in one row from firstPos.
                    if (!CentralVariables.PREV_CARD)
                    {
                        CentralVariables.H_CARDS.Add(index);
                        float xValue = offset * currentCardsCounterForGameDeck;
                        finalPosition = firstPos.position + new Vector3(xValue, 0f, zValue);
                        currentCardsCounterForGameDeck += 1;
                    }
                    else
                    {
                        if(CentralVariables.H_CARDS.Count > 0)
                        {
                            // Otherwise cards that match H_CARDS in order go in the firstPos row,
                            // and the rest go in the initPos row. Example: H_CARDS [x,y] and deck
                            // [a,x,y]: a goes to initPos slot 0, x to firstPos slot 0, y to
                            // firstPos slot 1.
                            if (CentralVariables.H_CARDS[currentCardsCounterForGameDeck] == index)
                            {
                                float xValue = offset * currentCardsCounterForGameDeck;
                                finalPosition = firstPos.position + new Vector3(xValue, 0f, zValue);
                                // The counter stops at the last H_CARDS entry, which keeps the
                                // lookup within range.
                                if (currentCardsCounterForGameDeck != CentralVariables.H_CARDS.Count -1)
                                {
                                    currentCardsCounterForGameDeck += 1;
                                }

                            }
                            else
                            {
                                float xValue = offset * currentCardsCounter;
                                finalPosition = initPos.position + new Vector3(xValue, 0f, zValue);
                                currentCardsCounter += 1;
                            }
                        }
                        else
                        {
                            float xValue = offset * currentCardsCounter;
                            finalPosition = initPos.position + new Vector3(xValue, 0f, zValue);
                            currentCardsCounter += 1;
                        }
                        
                    }
                    card.transform.position = finalPosition;
                }
                else
                {
                    float xValue = offset * currentCardsCounter;
                    Vector3 finalPosition = initPos.position + new Vector3(xValue, 0f, zValue);
                    currentCardsCounter += 1;
                    card.transform.position = finalPosition;
                }
            }
            // Set after a non-empty game-deck rebuild, so only the first rebuild after a reset
            // appends to H_CARDS.
            if (isGameDeck)
                CentralVariables.PREV_CARD = true;
        }
    }

    /// <summary>
    /// Turns face up every card object built by the last MakeDeck.
    /// </summary>
    public void ShowCard()
    {
        foreach (var entry in currentDeck)
        {
            entry.Value.GetComponent<CardModel>().ToggleFace(true);
        }
    }

    public void highlightExchangedCards()
    {
        // Uses the cards drawn in the last non-empty ExchangeCardsPlayer, so it needs one such
        // exchange first.
        highlightExchangedCards(_cardsToGet);
    }

    public void highlightExchangedCards(List<int> exchangedCards)
    {
        // currentDeck is keyed by card index, so this picks the objects of the given cards that
        // are still in the hand.
        var exchangedInHand = currentDeck.Where(u => exchangedCards.Contains(u.Key)).ToDictionary(mc => mc.Key, mc => mc.Value);



        foreach (GameObject _go in exchangedInHand.Values)
        {
            _go.GetComponent<CardModel>().AnimateGreenColor();
        }
    }

    /// <summary>
    /// Flips each card object using its own cardIndex. Repeat calls do nothing until HideDeck has
    /// run.
    /// </summary>
    public void FlipDeck()
    {
        if (currentDeck != null)
        {
            if (!isCardVisible)
            {
                foreach (KeyValuePair<int, GameObject> _go in currentDeck)
                {
                    _go.Value.GetComponent<CardFlipper>().FlipCard(_go.Value.GetComponent<CardModel>().cardIndex);
                }

                isCardVisible = true;
            }

        }
        else
        {
            Debug.Log("[Excption]: Current Deck is Empty");
        }
    }

    /// <summary>
    /// The reverse of FlipDeck; it acts only after a flip.
    /// </summary>
    public void HideDeck()
    {
        if (isCardVisible)
        {

            foreach (KeyValuePair<int, GameObject> _go in currentDeck)
            {
                _go.Value.GetComponent<CardFlipper>().HideCard(_go.Value.GetComponent<CardModel>().cardIndex);
            }
            isCardVisible = false;
        }

    }

    public void ShuffleDeck()
    {
        DeleteCurrentDeck();
        currentDeck.Clear();

        deck.Shuffle();
        // MakeDeck destroys and clears again, so the earlier clearing only empties the view before
        // the shuffle.
        MakeDeck();
    }

    public void ResetDeck()
    {
        // Empties only the Deck data. The card objects and values stay until the next MakeDeck.
        deck.EmptyDeck();
    }

    private void DeleteCurrentCard(GameObject _card)
    {
        Destroy(_card);
    }
    private void DeleteCurrentDeck()
    {
        // Unity's Destroy takes effect at the end of the frame; callers clear currentDeck
        // themselves.
        foreach (KeyValuePair<int, GameObject> _go in currentDeck)
        {
            Destroy(_go.Value);
        }
    }
}
