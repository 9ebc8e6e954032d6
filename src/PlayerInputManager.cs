/*
 * Handles the single-player human's card picks and the game's menu buttons. SetSelectedCards
 * receives card toggles and stores the picks in the shared CentralVariables.SELECTED_CARDS and
 * selectedCardsCounter, plus a local list of their values. PlayHandInput or Exchange later hand
 * those picks to the DeckView that GetPlayer fetches from SP_gameController. PlayHandInput also
 * rewrites CentralVariables.CARDS_PLAYED and H_CARDS with the new highest play before the hand
 * leaves the player. The remaining methods reset the controller and load scenes, pause time,
 * toggle panels and show a two-second error message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayerInputManager : MonoBehaviour {

    #region member variables

    public Text ExceptionMessage;

    public SinglePlayerGameController SP_gameController;

    /// <summary>
    /// Stays null until GetPlayer runs; the first pick, plays and exchanges call GetPlayer before
    /// using it.
    /// </summary>
    private DeckView player;

    /// <summary>
    /// Result of SelectSingleCard's checks; it is set back to false after each single pick.
    /// </summary>
    private bool canPlay;

    public Text timescaleText;
    /// <summary>
    /// Tracks whether ToggleTimeScale has paused the game.
    /// </summary>
    private bool isTimeScaleZero;

    List<int> selectedCards = new List<int>();
    /// <summary>
    /// CardsValue values of the picks, kept alongside SELECTED_CARDS so a new pick can be matched
    /// by value; entries are removed by value, not by position.
    /// </summary>
    List<int> valueSelectedCards = new List<int>();

    #endregion member variables
    #region Unity_Functions

    void Start () {
        ExceptionMessage.text = string.Empty;
    }

    /// <summary>
    /// Refreshes player from the controller; when the controller returns null it only logs and
    /// keeps the earlier reference.
    /// </summary>
    private void GetPlayer()
    {
        if (SP_gameController.GetPlayer() != null)
        {
            player = SP_gameController.GetPlayer();
        }
        else
        {
            Debug.Log("[ Excption ]: Player Not Found");
        }
    }

    #endregion Unity_Functions

    #region public_methods	

    /// <summary>
    /// Handles one card toggle from a CardSelection; the caller reads success to learn whether a
    /// pick was accepted and isSelected for the card's state. Exchange mode checks
    /// CentralVariables.IS_PLAYERS_TURN, while play mode checks SP_gameController.isPlayersTurn.
    /// </summary>
    public void SetSelectedCards(CardSelection _cardSelection, int _card, bool isAdded)
    {
        if (CentralVariables.IS_SELECTION_FOR_EXCHANGE)
        {
            if (CentralVariables.IS_PLAYERS_TURN)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                if (isAdded)
                {
                    // A pick past NUMBER_OF_CARDS_TO_EXCHANGE is ignored without a message and
                    // leaves success unchanged.
                    if (CentralVariables.SELECTED_CARDS.Count < CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE)
                    {
                        CentralVariables.SELECTED_CARDS.Add(_card);
                        _cardSelection.success = true;
                        _cardSelection.isSelected = true;
                        CentralVariables.selectedCardsCounter++;
                    }
                }
                else
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                    CentralVariables.SELECTED_CARDS.Remove(_card);
                    _cardSelection.isSelected = false;
                    CentralVariables.selectedCardsCounter--;
                }
                // Exchange is enabled only at exactly the required count: with a limit of 3 it
                // turns on at the third pick and off again when one is released.
                if (CentralVariables.SELECTED_CARDS.Count == CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE)
                {
                    SP_gameController.uiPlayer.ExchangeButton.interactable = true;
                }
                else
                {
                    SP_gameController.uiPlayer.ExchangeButton.interactable = false;
                }
            }
            else
            {
                StartCoroutine(ShowExceptionMessage("Not Your Turn !"));
            }
        }
        else
        {
            if (SP_gameController.isPlayersTurn)
            {
                if (isAdded)
                {
                    // Number of values in the player's hand; further down, several picks are
                    // allowed only when this is more than two.
                    int _playerCardsCount = SP_gameController.GetPlayer().values.Count;

                    // When the AI's last play held several cards, the player may pick up to that
                    // many cards of any value; PlayHandInput checks them.
                    if (CentralVariables.IS_AI_PLAYED_MULTIPLE_CARDS)
                    {
                        Debug.Log("AI Plays multiple cards");
                        if (CentralVariables.SELECTED_CARDS.Count < CentralVariables.CARDS_PLAYED.Count)
                        {
                            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);

                            // The first pick of a turn also refreshes player; apart from that,
                            // both branches record the pick the same way.
                            if (CentralVariables.selectedCardsCounter <= 0)
                            {
                                GetPlayer();
                                CentralVariables.SELECTED_CARDS.Add(_card);
                                _cardSelection.success = true;
                                _cardSelection.isSelected = true;
                                CentralVariables.selectedCardsCounter++;
                            }
                            else
                            {
                                CentralVariables.SELECTED_CARDS.Add(_card);
                                _cardSelection.success = true;
                                _cardSelection.isSelected = true;
                                CentralVariables.selectedCardsCounter++;
                            }
                        }
                        else
                        {
                            _cardSelection.success = false;
                        }
                    }
                    else
                    {

                        // After the first pick, more picks need CAN_ADD_MULTIPLE and more than two
                        // values in hand. The new card must also share a value with an earlier
                        // pick, or complete a set of values 5 and 17 or of 3 and 18 as
                        // isPairOfFive and isPairOfThree judge it.
                        if (CentralVariables.SELECTED_CARDS.Count > 0)
                        {
                            Debug.Log("SELECTED_CARDS.Count > 0");
                            if (CentralVariables.CAN_ADD_MULTIPLE && _playerCardsCount > 2)
                            {
                                if (valueSelectedCards.Contains(CardsValue.GetValueOfCard(_card)) || isPairOfFive(_card) || isPairOfThree(_card))
                                {
                                    SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                                    CentralVariables.SELECTED_CARDS.Add(_card);
                                    valueSelectedCards.Add(CardsValue.GetValueOfCard(_card));
                                    _cardSelection.success = true;
                                    _cardSelection.isSelected = true;
                                    CentralVariables.selectedCardsCounter++;
                                }
                                else
                                {
                                    _cardSelection.success = false;
                                    Debug.Log("Multiple cards should have the same value !");
                                    StartCoroutine(ShowExceptionMessage("Multiple cards should have the same value !"));
                                }
                            }
                            else
                            {
                                _cardSelection.success = false;
                                Debug.Log("You Cannot Play Multiple Cards !");
                                StartCoroutine(ShowExceptionMessage("You Cannot Play Multiple Cards !"));
                            }
                        }
                        else
                        {
                            // The first pick goes through SelectSingleCard, which checks it
                            // against the table; canPlay is then cleared so the next check starts
                            // from false.
                            GetPlayer();
                            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                            SelectSingleCard(_card, _cardSelection);
                            canPlay = false;
                        }
                    }
                   
                }
                else
                {
                    // Releasing removes the card and one entry of its value, so other picks of the
                    // same value keep theirs.
                    SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Select, 1.0f);
                    CentralVariables.SELECTED_CARDS.Remove(_card);
                    valueSelectedCards.Remove(CardsValue.GetValueOfCard(_card));
                    _cardSelection.isSelected = false;
                    CentralVariables.selectedCardsCounter--;
                }
                // Refreshes the playable-card highlight after every toggle in play mode, whether
                // it was accepted or refused.
                SP_gameController.uiPlayer.ShowCardsPlayerCanPlay(player);
            }
            else
            {
                StartCoroutine(ShowExceptionMessage("Not Your Turn !"));
            }
        }
    }

    /// <summary>
    /// Plays the picks when it is the player's turn and there are at least as many picks as table
    /// cards. Against a non-empty table, canPlayCards decides. If it accepts, the picks that meet
    /// the table become the new CARDS_PLAYED and H_CARDS, the first of them becomes
    /// NEW_HIGHEST_CARD and SWAP_HIGHEST_CARD_POSITION is raised. Then the deck plays the hand and
    /// all selection state is cleared.
    /// </summary>
    public void PlayHandInput()
    {
        if (SP_gameController.isPlayersTurn)
        {
            if (CentralVariables.SELECTED_CARDS.Count > 0 && CentralVariables.SELECTED_CARDS.Count >= CentralVariables.CARDS_PLAYED.Count)
            {
                if (CentralVariables.CARDS_PLAYED.Count > 0)
                {
                    if (canPlayCards(CentralVariables.CARDS_PLAYED, CentralVariables.SELECTED_CARDS))
                    {
                        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Play, 1.0f);
                        CentralVariables.IS_TIMED_OUT = false;
                        GetPlayer();
                        // Collects each pick once if its value is at least that of the table card
                        // at its index, or any pick when the selection is a full special set.
                        // Example: table value 8 with picks 9,7 keeps 9; 7 is compared with 8
                        // again and dropped.
                        List<int> _high = new List<int>();
                        if (CentralVariables.CARDS_PLAYED.Count > 0)
                        {
                            for (int i = 0; i < CentralVariables.SELECTED_CARDS.Count; i++)
                            {
                                for (int j = 0; j < CentralVariables.CARDS_PLAYED.Count; j++)
                                {
                                    // CARDS_PLAYED is indexed by i, the pick index; picks beyond the
                                    // table count meet its highest card. The inner j loop only
                                    // repeats the same test.
                                    if (CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[System.Math.Min(i, CentralVariables.CARDS_PLAYED.Count - 1)])
                                        <= CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i])
                                        || IsAllFive() || IsAllThree())
                                    {
                                        if (!_high.Contains(CentralVariables.SELECTED_CARDS[i]))
                                        {
                                            _high.Add(CentralVariables.SELECTED_CARDS[i]);
                                        }
                                    }
                                }
                            }
                            // When no pick meets the table, the table state stays as it was and
                            // only the hand is played.
                            if (_high.Count > 0)
                            {
                                CentralVariables.CARDS_PLAYED.Clear();
                                CentralVariables.H_CARDS.Clear();
                                foreach (int _card in _high)
                                {
                                    CentralVariables.CARDS_PLAYED.Add(_card);
                                }
                                foreach (int _card in CentralVariables.CARDS_PLAYED)
                                {
                                    CentralVariables.H_CARDS.Add(_card);
                                }
                                // The first kept pick, in selection order, becomes the new highest
                                // card.
                                CentralVariables.NEW_HIGHEST_CARD = CentralVariables.CARDS_PLAYED[0];
                                CentralVariables.SWAP_HIGHEST_CARD_POSITION = true;
                            }
                        }
                        player.PlayHandPlayer(CentralVariables.SELECTED_CARDS, SP_gameController.GetGameDeck());
                        CentralVariables.SELECTED_CARDS.Clear();
                        CentralVariables.selectedCardsCounter = 0;
                        valueSelectedCards.Clear();
                        // Only this path, a play against a table, hides the play button; the
                        // empty-table path below leaves it as it is.
                        SP_gameController.uiPlayer.PlayHandButton.SetActive(false);
                    }
                    else
                    {
                        StartCoroutine(ShowExceptionMessage("You Cannot Play Cards !"));
                    }
                }
                else
                {
                    // On an empty table the play is not checked.
                    SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Play, 1.0f);
                    player.PlayHandPlayer(CentralVariables.SELECTED_CARDS, SP_gameController.GetGameDeck());
                    CentralVariables.SELECTED_CARDS.Clear();
                    CentralVariables.selectedCardsCounter = 0;
                    valueSelectedCards.Clear();
                }
            }
            else
            {
                StartCoroutine(ShowExceptionMessage("Card Not Selected"));
            }
        }
        else
        {
            StartCoroutine(ShowExceptionMessage("Not Your Turn !"));
        }
    }

    #endregion public_methods
    #region private_method

    /// <summary>
    /// Returns true when every earlier pick has value 5 or 17 and the new card does too; any other
    /// earlier pick, or a new card outside the pair, gives false. With no earlier picks the loop
    /// does not run and the result is true, but SetSelectedCards calls it only after the first
    /// pick.
    /// </summary>
    private bool isPairOfFive(int _card)
    {
        for (int i = 0; i < CentralVariables.SELECTED_CARDS.Count; i++)
        {
            if (CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) == 17 || 
                CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) == 5)
            {
                if (CardsValue.GetValueOfCard(_card) != 5 &&
                    CardsValue.GetValueOfCard(_card) != 17)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same rule as isPairOfFive, with values 3 and 18.
    /// </summary>
    private bool isPairOfThree(int _card)
    {
        for (int i = 0; i < CentralVariables.SELECTED_CARDS.Count; i++)
        {
            if (CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) == 18 ||
                CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) == 3)
            {
                if (CardsValue.GetValueOfCard(_card) != 3 &&
                    CardsValue.GetValueOfCard(_card) != 18)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Accepts a first pick on an empty table, or when its value is at least that of every table
    /// card, or when it is at most every value in the player's hand. Example: table 9 and hand
    /// values 4,7,12: 12 beats the table, 4 is the lowest in hand, and 7 is refused with a message.
    /// </summary>
    private void SelectSingleCard(int _card, CardSelection _cardSelection)
    {
        if (SP_gameController.isPlayersTurn)
        {
            if (CentralVariables.CARDS_PLAYED.Count > 0)
            {
                for (int i = 0; i < CentralVariables.CARDS_PLAYED.Count; i++)
                {
                    if (CardsValue.GetValueOfCard(_card) >=
                        CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[i]))
                    {
                        canPlay = true;
                    }
                    else
                    {
                        canPlay = false;
                        break;
                    }
                }
                if (canPlay)
                {
                    CentralVariables.SELECTED_CARDS.Add(_card);
                    valueSelectedCards.Add(CardsValue.GetValueOfCard(_card));
                    _cardSelection.success = true;
                    _cardSelection.isSelected = true;
                    CentralVariables.selectedCardsCounter++;
                }
                else
                {
                    for (int i = 0; i < player.values.Count; i++)
                    {
                        if (CardsValue.GetValueOfCard(_card) <=
                            player.values[i])
                        {
                            canPlay = true;
                        }
                        else
                        {
                            canPlay = false;
                            break;
                        }
                    }
                    if (canPlay)
                    {
                        CentralVariables.SELECTED_CARDS.Add(_card);
                        valueSelectedCards.Add(CardsValue.GetValueOfCard(_card));
                        _cardSelection.success = true;
                        _cardSelection.isSelected = true;
                        CentralVariables.selectedCardsCounter++;
                    }
                    else
                    {
                        _cardSelection.success = false;
                        StartCoroutine(ShowExceptionMessage("You Should Play Greater Hand or the Smallest card in your Deck!"));
                    }
                }
            }
            else
            {
                CentralVariables.SELECTED_CARDS.Add(_card);
                valueSelectedCards.Add(CardsValue.GetValueOfCard(_card));
                _cardSelection.success = true;
                _cardSelection.isSelected = true;
                CentralVariables.selectedCardsCounter++;
            }
        }
    }

    /// <summary>
    /// Restores normal time first, since ToggleTimeScale may have paused it. With IS_FORCE_QUIT
    /// set, the quit screen opens instead; otherwise the controller is reset and the MainMenu scene
    /// loads.
    /// </summary>
    public void NewGame()
    {
        Time.timeScale = 1.0f;
        if (CentralVariables.IS_FORCE_QUIT)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click, 1.0f);
            SP_gameController.uiPlayer.QuitScreen.SetActive(true);
        }
        else
        {
            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click, 1.0f);
            SP_gameController.ResetAllVariables();
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Resets the controller's variables, then reloads the current scene by name to start over.
    /// </summary>
    public void PlayAgain()
    {
        SP_gameController.ResetAllVariables();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Calls PlayBgMusic with bgTrack01 before resetting the controller and loading MainMenu.
    /// </summary>
    public void GoToMainMenu()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click, 1.0f);
        SoundManager.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        SP_gameController.ResetAllVariables();
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Switches between paused and normal time and shows the current value in timescaleText. While
    /// paused, the scaled wait in ShowExceptionMessage does not advance, so a message stays on
    /// screen until time resumes.
    /// </summary>
    public void ToggleTimeScale()
    {
        if (!isTimeScaleZero)
        {
            isTimeScaleZero = true;
            Time.timeScale = 0.0f;
            timescaleText.text = "Timescale 0";
        }
        else
        {
            isTimeScaleZero = false;
            Time.timeScale = 1.0f;
            timescaleText.text = "Timescale 1";
        }
    }

    /// <summary>
    /// Closes the quit screen that NewGame opens.
    /// </summary>
    public void Back()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Click, 1.0f);
        SP_gameController.uiPlayer.QuitScreen.SetActive(false);
    }

    /// <summary>
    /// Hides the redeal panel; true sets the game up again through InitializeGame, false continues
    /// with StartGameLoop.
    /// </summary>
    public void ReDeal(bool _redeal)
    {
        SP_gameController.uiPlayer.RedealPanel.SetActive(false);
        if (_redeal)
        {
            SP_gameController.InitializeGame();
        }
        else
        {
            SP_gameController.StartGameLoop();
        }
    }

    /// <summary>
    /// Exchanges only when exactly NUMBER_OF_CARDS_TO_EXCHANGE cards are picked; otherwise nothing
    /// happens and the picks stay. After swapping with the dealer deck, the new cards are
    /// highlighted and the shared selection is reset.
    /// </summary>
    public void Exchange()
    {
        if (CentralVariables.SELECTED_CARDS.Count > 0)
        {
            if (CentralVariables.SELECTED_CARDS.Count == CentralVariables.NUMBER_OF_CARDS_TO_EXCHANGE)
            {
                GetPlayer();
                player.ExchangeCardsPlayer(SP_gameController.GetDealerDeck(), CentralVariables.SELECTED_CARDS);
                player.highlightExchangedCards();
                CentralVariables.SELECTED_CARDS.Clear();
                CentralVariables.selectedCardsCounter = 0;
            }
        }
    }

    /// <summary>
    /// Clears the picks first, so ExchangeCardsPlayer runs with an empty list.
    /// </summary>
    public void CancelExchange()
    {
        CentralVariables.SELECTED_CARDS.Clear();
        GetPlayer();
        player.ExchangeCardsPlayer(SP_gameController.GetDealerDeck(), CentralVariables.SELECTED_CARDS);
        CentralVariables.selectedCardsCounter = 0;
    }

    /// <summary>
    /// Shows the text for two seconds of scaled time, then clears it. When calls overlap, each one
    /// clears the text when its own wait ends, so an older call can clear a newer message early.
    /// </summary>
    IEnumerator ShowExceptionMessage(string _message)
    {
        ExceptionMessage.text = _message;

        yield return new WaitForSeconds(2.0f);

        ExceptionMessage.text = string.Empty;
    }

    bool IsGreater()
    {
        int _count = 0;
        int _selected = CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[0]);

        for (int i = 0; i < CentralVariables.CARDS_PLAYED.Count; i++)
        {
            int _played = CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[i]);

            if (_selected >= _played)
            {
                _count++;
            }
        }

        if (_count == CentralVariables.CARDS_PLAYED.Count)
        {
            return true;
        }

        return false;
    }

    bool IsSelectedGreaterCard(int _card)
    {
        int _count = 0;
        int _selected = CardsValue.GetValueOfCard(_card);

        for (int i = 0; i < CentralVariables.CARDS_PLAYED.Count; i++)
        {
            int _played = CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[i]);

            if (_selected >= _played)
            {
                _count++;
            }
        }

        if (_count == CentralVariables.CARDS_PLAYED.Count)
        {
            return true;
        }

        return false;
    }

    bool IsSelectedSmallerCard(int _card)
    {
        int _count = 0;
        int _selected = CardsValue.GetValueOfCard(_card);

        for (int i = 0; i < CentralVariables.CARDS_PLAYED.Count; i++)
        {
            int _played = CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[i]);

            if (_selected <= _played)
            {
                _count++;
            }
        }

        if (_count == CentralVariables.CARDS_PLAYED.Count)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when there are at least two picks, at least one of them has value 18, and every
    /// pick is 3 or 18. Example: 3,18 passes; 3,3 fails for lack of an 18; a lone 18 fails on the
    /// count.
    /// </summary>
    bool IsAllThree()
    {
        bool _isThreeCardSelected = false;
        foreach (int _card in CentralVariables.SELECTED_CARDS)
        {
            if (CardsValue.GetValueOfCard(_card) == 18)
            {
                _isThreeCardSelected = true;
            }   
        }

        if (CentralVariables.SELECTED_CARDS.Count > 1 && _isThreeCardSelected)
        {
            for (int i = 0; i < CentralVariables.SELECTED_CARDS.Count; i++)
            {
                if (CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) != 18 
                    && CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) != 3)
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rule as IsAllThree with values 5 and 17: 5,17,5 passes, while 5,17,9 fails.
    /// </summary>
    bool IsAllFive()
    {
        bool isFiveSelected = false;
        foreach (int _card in CentralVariables.SELECTED_CARDS)
        {
            if (CardsValue.GetValueOfCard(_card) == 17)
            {
                isFiveSelected = true;
            }
        }

        if (CentralVariables.SELECTED_CARDS.Count > 1 && isFiveSelected)
        {
            for (int i = 0; i < CentralVariables.SELECTED_CARDS.Count; i++)
            {
                if (CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) != 17
                    && CardsValue.GetValueOfCard(CentralVariables.SELECTED_CARDS[i]) != 5)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decides whether the picks may go on the table. A full set of 5 and 17 or of 3 and 18 is
    /// refused here. Otherwise both lists are sorted, and each of the first table-count picks must
    /// be at least the table value at the same position.
    /// </summary>
    bool canPlayCards(List<int> _cardsPlayed, List<int> _cardsSelected)
    {
        bool _canPlay = true;

        if (IsAllFive() || IsAllThree() && _cardsSelected.Count > 1)
            return false;

        _cardsPlayed = CentralVariables.BubbleSortA(_cardsPlayed);
        _cardsSelected = CentralVariables.BubbleSortA(_cardsSelected);

        for (int i = 0; i < _cardsPlayed.Count; i++)
        {
            if (CardsValue.GetValueOfCard(_cardsSelected[i]) < CardsValue.GetValueOfCard(_cardsPlayed[i]))
            {
                _canPlay = false;
                break;
            }
        }
        // When the comparison fails, the picks are still accepted if their sorted values match the
        // player's lowest values in order.
        if (!_canPlay)
        {
            _canPlay = true;
            List<int> _playerValues = SP_gameController.GetPlayer().values;
            // Sorted ascending so that index i holds the hand's i-th lowest value.
            _playerValues.Sort();
            for (int i = 0; i < _cardsPlayed.Count; i++)
            {
                // Example: hand values 3,6,8 and a table of two cards: sorted picks worth 3 and 6
                // pass, while 3 and 8 fail at the second position.
                if (CardsValue.GetValueOfCard(_cardsSelected[i]) != _playerValues[i])
                {
                    _canPlay = false;
                    break;
                }
            }
        }
        
        if (_canPlay)
        {
            return true;
        }

        return false;
    }

    #endregion private_method

}
