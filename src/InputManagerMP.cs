/*
 * Turns card taps and button presses into multiplayer plays and exchanges for the local player.
 * SetSelectedCards runs once per card toggle and writes the outcome back into the
 * CardSelectionMP's success and isSelected fields. It keeps the chosen cards in selectedCard, and
 * in exchange mode also counts them in cardCounter to switch the exchange button. Exchange and
 * PlayHand then check the selection against CentralVariables.HIGHEST_CARDS_PLAYED and the player's
 * deck before handing it to the Players component and clearing it. Players and PlayerUI must sit
 * on the same GameObject, because Start fetches them there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InputManagerMP : MonoBehaviour
{
    #region member_variables

    MultiplayerManager MP_GameController;
    Players player;
    PlayerUI playerUI;
    public Text ExceptionMessage;
    /// <summary>
    /// Number of cards picked for exchange, kept apart from selectedCard.Count; deselecting lowers
    /// it and only Exchange resets it to zero.
    /// </summary>
    public int cardCounter;
    /// <summary>
    /// Cards chosen this turn, in tap order; PlayHand and Exchange pass the list on and then clear
    /// it.
    /// </summary>
    public List<int> selectedCard = new List<int>();
    public float timeOutDelay = 20.0f;
    #endregion member_variables

    #region Unity_Functions

    void Start()
    {
        player = GetComponent<Players>();
        playerUI = GetComponent<PlayerUI>();
    }

    #endregion Unity_Functions

    #region public_methods

    /// <summary>
    /// Handles one card toggle: isAdded true picks the card, false releases it. The caller reads
    /// success to learn whether the toggle was accepted and isSelected for the card's new state.
    /// The mode comes from CentralVariables.IS_SELECTION_FOR_EXCHANGE: exchange mode caps picks at
    /// NUMBER_OF_CARDS_TO_EXCHANGE, and play mode caps them at the size of the current table play.
    /// </summary>
    public void SetSelectedCards(CardSelectionMP _cardSelection, int _card, bool isAdded)
    {
        if (CentralVariables.IS_SELECTION_FOR_EXCHANGE)
        {
            Debug.Log("Card Selected For Exchange");
            if (player.isMyTurn)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                if (isAdded)
                {
                    // With a limit of 2, the first and second picks pass, and a third is refused
                    // with an error while the first two stay selected.
                    if (cardCounter < CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE)
                    {
                        _cardSelection.isSelected = true;
                        _cardSelection.success = true;
                        selectedCard.Add(_card);
                        cardCounter++;
                    }
                    else
                    {
                        Debug.Log("Exchange Limit");
                        playerUI.ShowErrorMessage("Cannot Select More Cards");
                        _cardSelection.success = false;
                    }
                }
                else
                {
                    _cardSelection.isSelected = false;
                    _cardSelection.success = true;
                    selectedCard.Remove(_card);
                    cardCounter--;
                }
            }
            else
            {
                _cardSelection.success = false;
                playerUI.ShowErrorMessage("Not Your Turn");
            } 
            // Runs after every exchange toggle, refused ones included, so the button always
            // follows the current count.
            CheckForExchangeCount();
        }
        else
        {
            if (player.isMyTurn)
            {
                if (isAdded)
                {
                    // With cards on the table, picks are limited to that card count; on an empty
                    // table there is no limit here and PlayHand decides what is valid.
                    if (CentralVariables.HIGHEST_CARDS_PLAYED.Count > 0)
                    {
                        if (selectedCard.Count < CentralVariables.HIGHEST_CARDS_PLAYED.Count)
                        {
                            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                            _cardSelection.isSelected = true;
                            _cardSelection.success = true;
                            selectedCard.Add(_card);
                        }
                        else
                        {
                            _cardSelection.success = false;
                            playerUI.ShowErrorMessage("Cannot Select More Cards");
                        }
                    }
                    else
                    {
                        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                        _cardSelection.isSelected = true;
                        _cardSelection.success = true;
                        selectedCard.Add(_card);
                    }
                    
                }
                else
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                    // Releasing a card recomputes the highlight of playable cards from the whole
                    // deck.
                    player.highlightCards.ShowCardsPlayerCanPlay(player.GetDeck());
                    _cardSelection.isSelected = false;
                    _cardSelection.success = true;
                    selectedCard.Remove(_card);
                }
            }
            else
            {
                _cardSelection.success = false;
                Debug.Log("Not Your Turn");
                playerUI.ShowErrorMessage("Not Your Turn");
            }
        }

    }

    /// <summary>
    /// Sends the picked cards to Players.DoExchange and resets both the counter and the list; with
    /// nothing picked it does nothing. The exact count is not checked here, only through the button
    /// state set by CheckForExchangeCount.
    /// </summary>
    public void Exchange()
    {
        if(selectedCard.Count > 0)
        {
            cardCounter = 0;
            player.DoExchange(selectedCard);
            selectedCard.Clear();
        }
    }

    /// <summary>
    /// Checks the selection and, if it is accepted, ends the turn: clears isMyTurn, calls
    /// Players.Play, clears the selection and raises IS_PLAY_BUTTON_PRESSED. Every rejection only
    /// shows an error and keeps the selection.
    /// </summary>
    public void PlayHand()
    {
        // Refuses to play the whole hand at once when it holds more than one card. Example: a deck
        // of 2 with 2 picked gives 2 - 2 = 0 and a count of 2, so it is refused; a deck of 1 with
        // 1 picked passes through the second test.
        if (player.myDeck.currentDeck.Count - selectedCard.Count != 0 || player.myDeck.currentDeck.Count == 1)
        {
            if (selectedCard.Count > 0)
            {
                if (CentralVariables.HIGHEST_CARDS_PLAYED.Count > 0)
                {
                    // Against a table play, a selection that isAllFiveOfSpades or
                    // isAllThreeOfClubs accepts is refused. On an empty table the same checks let
                    // it through.
                    if (isAllFiveOfSpades() || isAllThreeOfClubs())
                    {
                        playerUI.ShowErrorMessage("Cannot Play Cards");
                        Debug.Log("Cannot Play Cards");
                    }
                    else
                    {
                        // The selection must match the table's card count exactly, then either
                        // beat it position by position or consist of the player's lowest cards.
                        if (selectedCard.Count == CentralVariables.HIGHEST_CARDS_PLAYED.Count)
                        {
                            if (CanPlayCards() || isSmallestCards())
                            {
                                player.isMyTurn = false;
                                player.Play(selectedCard);
                                selectedCard.Clear();
                                CentralVariables.IS_PLAY_BUTTON_PRESSED = true;
                            }
                            else
                            {
                                playerUI.ShowErrorMessage("Cannot Play Cards");
                                Debug.Log("Cannot Play Cards");
                            }
                        }
                        else
                        {
                            playerUI.ShowErrorMessage("Cannot Play Single Card");
                            Debug.Log("Cannot Play Single Card");
                        }
                    }

                }
                else
                {
                    // On an empty table a single card always goes; several cards need equal values
                    // or one of the two special value sets.
                    if (selectedCard.Count == 1)
                    {
                        player.isMyTurn = false;
                        player.Play(selectedCard);
                        selectedCard.Clear();
                        CentralVariables.IS_PLAY_BUTTON_PRESSED = true;
                    }
                    else
                    {
                        if (isSelectedCardsAreTheSame() || isAllFiveOfSpades() || isAllThreeOfClubs())
                        {
                            player.isMyTurn = false;
                            player.Play(selectedCard);
                            selectedCard.Clear();
                            CentralVariables.IS_PLAY_BUTTON_PRESSED = true;
                        }
                        else
                        {
                            playerUI.ShowErrorMessage("Multiple Cards Should Have the Same Value");
                            Debug.Log("Multiple Cards Should Have the Same Value");
                        }

                    }
                }
            }
            else
            {
                playerUI.ShowErrorMessage("No Cards Selected");
                Debug.Log("No Cards Selected");
            }
        }
        else
        {
            playerUI.ShowErrorMessage("Cannot Play Multiple Cards in Last Turn");
            Debug.Log("Connot Play Cards");
        }
    }

    #endregion public_methods

    #region private_methods

    /// <summary>
    /// Compares each neighbouring pair of picks by CardsValue value. Values 7,7,7 pass; 7,7,9 fails
    /// at the second pair. Zero or one pick returns true.
    /// </summary>
    private bool isSelectedCardsAreTheSame()
    {
        for (int x = 0; x < selectedCard.Count - 1; x++)
        {
            if (CardsValue.GetValueOfCard(selectedCard[x]) != CardsValue.GetValueOfCard(selectedCard[x+1]))
            {
                return false;
            }
        }
 
            return true;
    }

    /// <summary>
    /// Works on copies of the picks and of the deck's keys, both sorted by BubbleSortA. It is true
    /// when each sorted pick has the same value as the deck card at the same position, so the picks
    /// must be the hand's lowest cards.
    /// </summary>
    private bool isSmallestCards()
    {
        List<int> _deck = new List<int>();
        List<int> _cardsPlayed = new List<int>();

        _cardsPlayed.AddRange(selectedCard);
        _deck.AddRange(player.GetDeck().currentDeck.Keys);

        _cardsPlayed = CentralVariables.BubbleSortA(_cardsPlayed);
        _deck = CentralVariables.BubbleSortA(_deck);

        for (int x = 0; x < _cardsPlayed.Count; x++)
        {
            if (CardsValue.GetValueOfCard(_deck[x]) != CardsValue.GetValueOfCard(_cardsPlayed[x]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true only when some pick has value 17 and the last pick that is not 17 has value 5.
    /// A value other than 17 or 5 clears the 5 flag, and a later 5 sets it again. Example: 5,17
    /// gives true; 5,9,17 gives false; 9,5,17 gives true.
    /// </summary>
    private bool isAllFiveOfSpades()
    {
        bool cardFive = false;
        bool cardFiveOfSpade = false;

        for (int x = 0; x < selectedCard.Count; x++)
        {
            if(CardsValue.GetValueOfCard(selectedCard[x]) == 17)
            {
                cardFive = true;
            }
            else if(CardsValue.GetValueOfCard(selectedCard[x]) == 5)
            {
                cardFiveOfSpade = true;
            }
            else
            {
                cardFiveOfSpade = false;
            }
        }

        return cardFiveOfSpade && cardFive;

    }

    /// <summary>
    /// Same rule as isAllFiveOfSpades, with values 18 and 3.
    /// </summary>
    private bool isAllThreeOfClubs()
    {
        bool cardFive = false;
        bool cardFiveOfSpade = false;

        for (int x = 0; x < selectedCard.Count; x++)
        {
            if (CardsValue.GetValueOfCard(selectedCard[x]) == 18)
            {
                cardFive = true;
            }
            else if (CardsValue.GetValueOfCard(selectedCard[x]) == 3)
            {
                cardFiveOfSpade = true;
            }
            else
            {
                cardFiveOfSpade = false;
            }
        }
        return cardFiveOfSpade && cardFive;

    }

    /// <summary>
    /// Sorts copies of the picks and the table cards, then requires each pick's value to be at
    /// least the table value at the same position. PlayHand calls it only after the counts are
    /// known to be equal, so both indexes stay in range.
    /// </summary>
    private bool CanPlayCards()
    {
        List<int> _cardsSelected = new List<int>();
        List<int> _cardsPlayed = new List<int>();
        _cardsSelected.AddRange(selectedCard);
        _cardsPlayed.AddRange(CentralVariables.HIGHEST_CARDS_PLAYED);

        _cardsSelected = CentralVariables.BubbleSortA(_cardsSelected);
        _cardsPlayed = CentralVariables.BubbleSortA(_cardsPlayed);

        for (int x = 0; x < _cardsSelected.Count; x++)
        {
            if (CardsValue.GetValueOfCard(_cardsSelected[x]) < CardsValue.GetValueOfCard(_cardsPlayed[x]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The exchange button is active only when exactly NUMBER_OF_CARDS_TO_EXCHANGE cards are
    /// counted.
    /// </summary>
    private void CheckForExchangeCount()
    {
        if(cardCounter == CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE)
        {
            playerUI.ActiveExchangeButton();
        }
        else
        {
            playerUI.DeactiveExchangeButton();
        }
    }

    #endregion private_methods
}
