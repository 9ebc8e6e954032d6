/*
 * Drives the player's in-game panels and card highlighting. It picks the dealer or play panel,
 * toggles the tutorial, and fills the elimination and win panels from CentralVariables.
 * ShowCardsPlayerCanPlay reads and re-sorts the shared CentralVariables.CARDS_PLAYED list, then
 * greys out and highlights cards of a DeckView's currentDeck through several passes, where later
 * passes override earlier ones. Both stat panels load the profile picture through the same polling
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UI_Player : MonoBehaviour
{
    #region UI CONTROLLER
    public GameObject PanelTutorial;
    [Header("EXCHANGE UI")]
    public GameObject ExchangePanel;
    public GameObject SelectCardForExchangePanel;
    public Text ExchangeMessage;
    public Button ExchangeButton;
    public Text NumberOfExchange;
    public Text NumberOfExchangeOnTable;
    [Header("ELIMINATION UI")]
    public GameObject EliminationPanel;
    public Text PlayerNameElimination;
    public Text TotalGamePlayedElimination;
    public Text GameWonElimination;
    public Text GameLostElimination;
    public Image ProfileElimination;
    [Header("WIN UI")]
    public GameObject WinPanel;
    public Text playerNameWinPanel;
    public Text TotalHandsPlayedWin;
    public Text GameWonWin;
    public Text GameLostWin;
    public Image ProfileWin;
    [Header("REDEAL UI")]
    public GameObject RedealPanel;
    [Header("NEXT ROUND UI")]
    public GameObject ContinuePanel;
    public Text NextRoundMessage;
    [Header("BEGIN UI")]
    public GameObject BeginPanel;
    [Header("NEXT HAND UI")]
    public GameObject HandMessagePanel;
    public Text HandMessageText;

    [Header("QUIT UI")]
    public GameObject QuitScreen;

    [Space]
    public GameObject DealPanel;
    public GameObject PlayPanel;

    public GameObject PlayHandButton;
    public GameObject ShuffleButton;
    public GameObject DealButton;

    public GameObject GameEndPanel;

    public GameObject Loading;

    #endregion

    /// <summary>
    /// Only switches a panel on; neither branch deactivates the other panel.
    /// </summary>
    public void IsDealer(bool isDealer)
    {
        if(isDealer)
        {
           
            DealPanel.SetActive(true);
        }

        else
        {
           PlayPanel.SetActive(true);
        }
    }
   

    public void ShowTutorial(bool val)
    {
        PanelTutorial.SetActive(val);
    }

    /// <summary>
    /// With an empty table, every card is highlighted. Otherwise the whole hand is greyed, a greedy
    /// match marks candidates, the special-table check may grey everything again, and the final
    /// passes grey surplus playable cards and highlight the top of the sorted hand.
    /// </summary>
    public void ShowCardsPlayerCanPlay(DeckView _player)
    {
        Debug.Log("SP holight");
        if (CentralVariables.CARDS_PLAYED.Count > 0)
        {

            foreach (int index in _player.currentDeck.Keys)
            {
                _player.currentDeck[index].GetComponent<CardSelection>().GreyOutCards();
                _player.currentDeck[index].GetComponent<CardSelection>().UnHighlightCards();
            }


            // The sorted list is stored back into the shared CARDS_PLAYED, so its new order
            // outlasts this call.
            CentralVariables.CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.CARDS_PLAYED);


            Stack<int> playedCards = new Stack<int>();
            Stack<int> playerCards = new Stack<int>();
            List<int> highlight = new List<int>();

            // Pushing from last to first leaves element 0 on top, so Peek and Pop walk the list
            // front to back.
            for (int i = CentralVariables.CARDS_PLAYED.Count - 1; i >= 0; i--)
            {
                playedCards.Push(CentralVariables.CARDS_PLAYED[i]);
            }

            // Player cards are taken in the dictionary's enumeration order, not sorted; ElementAt
            // walks that order again on each call.
            for (int i = _player.currentDeck.Count - 1; i >= 0; i--)
            {
                playerCards.Push(_player.currentDeck.ElementAt(i).Key);
            }

            // A higher player card is highlighted and the same played card is kept for the next
            // comparison. An equal card is highlighted and both stacks advance. A lower card drops
            // the played card if the last highlight covers it; otherwise highlights are cleared
            // when fewer than the table count. The loop stops when either stack empties. Example:
            // played values [5], hand [6,8] highlights both.
            for (int i = 0; i < _player.currentDeck.Count; i++)
            {

                if (playedCards.Count > 0 && playerCards.Count > 0)
                {
                    if (CardsValue.GetValueOfCard(playedCards.Peek()) < CardsValue.GetValueOfCard(playerCards.Peek()))
                    {
                        highlight.Add(playerCards.Pop());
                    }
                    else if (CardsValue.GetValueOfCard(playedCards.Peek()) == CardsValue.GetValueOfCard(playerCards.Peek()))
                    {
                        highlight.Add(playerCards.Pop());
                        playedCards.Pop();
                    }
                    else if (highlight.Count > 0 && playedCards.Count > 0)
                    {
                        if (CardsValue.GetValueOfCard(highlight[highlight.Count - 1]) >= CardsValue.GetValueOfCard(playedCards.Peek()))
                        {
                            playedCards.Pop();
                        }
                        else
                        {
                            if (highlight.Count < CentralVariables.CARDS_PLAYED.Count)
                            {
                                highlight.Clear();
                            }

                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

            }



            if (highlight.Count > 0)
            {
                for (int i = 0; i < highlight.Count; i++)
                {
                    _player.currentDeck[highlight[i]].GetComponent<CardSelection>().HighlightCards();
                    _player.currentDeck[highlight[i]].GetComponent<CardSelection>().RemoveGreyOut();
                }
            }

                
                // When either check holds and more than one card is on the table, the whole hand
                // is greyed and unhighlighted again.
                if (AllThreeOfSpades() || AllFiveOfClubs())
                {
                    if (CentralVariables.CARDS_PLAYED.Count > 1)
                    {
                        Debug.Log("Has Three's OR Five's");
                        foreach(int index in _player.currentDeck.Keys)
                        {
                            _player.currentDeck[index].GetComponent<CardSelection>().UnHighlightCards();
                            _player.currentDeck[index].GetComponent<CardSelection>().GreyOutCards();
                        }
                    }
                }

            

            // The keys are sorted separately with CentralVariables.BubbleSort; the passes below
            // work by position in this order.
            List<int> cards = new List<int>();

            foreach (int index in _player.currentDeck.Keys)
            {
                cards.Add(index);
            }

            cards = CentralVariables.BubbleSort(cards);

            int NumberOfCardsCanCurrentlyPlay = 0;

            // Loop bound is the larger of the played count and the cards left over, but never more
            // than the hand. Example: 3 played from a 5-card hand gives max(3, 2) = 3.
            for (int lap = 0
                ; lap < (CentralVariables.CARDS_PLAYED.Count > (cards.Count - CentralVariables.CARDS_PLAYED.Count) ? CentralVariables.CARDS_PLAYED.Count : cards.Count - CentralVariables.CARDS_PLAYED.Count) && lap < cards.Count
                ; lap++)
            {
                if(_player.currentDeck[cards[lap]].GetComponent<CardSelection>().IsCardAvailableToPlay())
                {
                    NumberOfCardsCanCurrentlyPlay++;
                }
            }


            // Runs only when some cards, but fewer than the table count, are playable. It greys
            // that many playable cards, taken in sorted order from the start of the whole hand.
            // Example: 3 on the table and 2 counted means the first 2 playable cards are greyed.
            if(NumberOfCardsCanCurrentlyPlay < CentralVariables.CARDS_PLAYED.Count && NumberOfCardsCanCurrentlyPlay > 0)
            {
                for (int lap = 0; lap < cards.Count; lap++)
                {
                    if (_player.currentDeck[cards[lap]].GetComponent<CardSelection>().IsCardAvailableToPlay())
                    {
                        _player.currentDeck[cards[lap]].GetComponent<CardSelection>().GreyOutCards();
                        _player.currentDeck[cards[lap]].GetComponent<CardSelection>().UnHighlightCards();
                        NumberOfCardsCanCurrentlyPlay--;
                    }
                    else
                    {
                        continue;
                    }

                    if(NumberOfCardsCanCurrentlyPlay == 0)
                    {
                        break;
                    }
                }
            }
            // Always highlights the last CARDS_PLAYED.Count entries of the sorted hand, or the
            // whole hand when it holds fewer cards than the table.
            int highlightIndex = _player.currentDeck.Count - 1;
            for(int lap = 0; lap<CentralVariables.CARDS_PLAYED.Count && highlightIndex >= 0; lap++)
            {
                _player.currentDeck[cards[highlightIndex]].GetComponent<CardSelection>().HighlightCards();
                _player.currentDeck[cards[highlightIndex]].GetComponent<CardSelection>().RemoveGreyOut();
                highlightIndex--;
            }

        }
        else
        {
            // The keys are copied into a list so cards can be reached by position.
            List<int> PlayerCards = new List<int>();
            PlayerCards.AddRange(_player.currentDeck.Keys.ToList());
            for (int i = 0 ; i < _player.currentDeck.Count; i++)
            {
                _player.currentDeck[PlayerCards[i]].GetComponent<CardSelection>().HighlightCards();
                _player.currentDeck[PlayerCards[i]].GetComponent<CardSelection>().RemoveGreyOut();
            }
        }
    }

    /// <summary>
    /// Does the same as the empty-table branch above, whatever is on the table.
    /// </summary>
    public void HighlightAllCardsSP(DeckView _player)
    {
        Debug.Log("HighlightAllCardsSP");
        List<int> PlayerCards = new List<int>();
        PlayerCards.AddRange(_player.currentDeck.Keys.ToList());
        for (int i = 0; i < _player.currentDeck.Count; i++)
        {
            _player.currentDeck[PlayerCards[i]].GetComponent<CardSelection>().RemoveGreyOut();
            _player.currentDeck[PlayerCards[i]].GetComponent<CardSelection>().HighlightCards();
        }
    }

    /// <summary>
    /// Highlights each card whose value is at least that of CARDS_PLAYED[highCardIndex]. For a
    /// lower card it steps the index and recurses. The outer loop then carries on with the raised
    /// index. From the second level on, CARDS_PLAYED is passed as HIGHCARDS, so the stop check uses
    /// its count.
    /// </summary>
    void CheckForHighlighting(DeckView _player, int highCardIndex, List<int> HIGHCARDS)
    {
        if(highCardIndex == HIGHCARDS.Count)
        {
            return;
        }
        foreach (var index in _player.currentDeck.Keys)
        {
            if (CardsValue.GetValueOfCard(index) >= CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[highCardIndex]))
            {
                _player.currentDeck[index].GetComponent<CardSelection>().HighlightCards();
                _player.currentDeck[index].GetComponent<CardSelection>().RemoveGreyOut();
            }
            else
            {
                if (highCardIndex < CentralVariables.CARDS_PLAYED.Count - 1)
                {
                    highCardIndex++;
                    CheckForHighlighting(_player, highCardIndex, CentralVariables.CARDS_PLAYED);
                }
            }
        }
    }

    /// <summary>
    /// Fills the elimination panel; the games-played field shows TOTAL_HANDS_PLAYED. Without
    /// Facebook login, an empty url makes the loader use the default picture.
    /// </summary>
    public void ShowPlayerEliminationPanel()
    {

        EliminationPanel.SetActive(true);
        PlayerNameElimination.text = CentralVariables.PLAYER_DATA.Player_name;
        GameWonElimination.text = CentralVariables.GAMES_WON_SINGLE.ToString();
        GameLostElimination.text = CentralVariables.GAMES_LOST_SINGLE.ToString();
        TotalGamePlayedElimination.text = CentralVariables.TOTAL_HANDS_PLAYED.ToString();

        if (CentralVariables.PLAYER_DATA.isFacebookLogin)
        {
            SetProfilePicture(CentralVariables.PLAYER_DATA.Player_imageURL, ProfileElimination);
        }
        else
        {
            SetProfilePicture(string.Empty, ProfileElimination);
        }
        
    }

    /// <summary>
    /// Fills the win panel the same way as the elimination panel, using the same counters and
    /// picture rule.
    /// </summary>
    public void ShowPlayerWinPanel()
    {
        
        WinPanel.SetActive(true);
        playerNameWinPanel.text = CentralVariables.PLAYER_DATA.Player_name;
        TotalHandsPlayedWin.text = CentralVariables.TOTAL_HANDS_PLAYED.ToString();
        GameLostWin.text = CentralVariables.GAMES_LOST_SINGLE.ToString();
        GameWonWin.text = CentralVariables.GAMES_WON_SINGLE.ToString();
        
        if (CentralVariables.PLAYER_DATA.isFacebookLogin)
        {
            SetProfilePicture(CentralVariables.PLAYER_DATA.Player_imageURL, ProfileWin);
        }
        else
        {
            SetProfilePicture(string.Empty, ProfileWin);
        }
    }

    /// <summary>
    /// Starts a coroutine that polls the Image until it has a picture.
    /// </summary>
    public void SetProfilePicture(string url, Image _image)
    {
        StartCoroutine(LoadImage(url, _image));
    }

    /// <summary>
    /// Checks every 3 seconds and loads only while the sprite is empty, so it ends once the sprite
    /// is set. An empty url falls back to the "ProfilePic" texture in Resources.
    /// </summary>
    IEnumerator LoadImage(string url, Image _image)
    {
        // Waits one frame before the first check; if the Image already holds a sprite, the loop
        // never runs and the old picture stays.
        yield return null;

        while (_image.sprite == null)
        {
            yield return new WaitForSeconds(3);

            if (_image.sprite == null)
            {
                
                if (url.Equals(string.Empty))
                {
                    Texture2D tex = Resources.Load("ProfilePic", typeof(Texture2D)) as Texture2D;

                    var rec = new Rect(0, 0, tex.width, tex.height);
                    _image.sprite = Sprite.Create(tex, rec, new Vector2(0.5f, 0.5f), 100);
                    _image.color = Color.white;
                }
                else
                {
                    // The download is polled frame by frame until it finishes, without a timeout.
                    WWW www = new WWW(url);

                    while (!www.isDone)
                        yield return null;
                    // A failed download leaves the sprite empty, so the next pass tries again.
                    if (www.error == null)
                    {
                        // Each read of www.texture makes a new texture, so it is read once.
                        Texture2D tex = www.texture;
                        var rec = new Rect(0, 0, tex.width, tex.height);
                        _image.sprite = Sprite.Create(tex, rec, new Vector2(0.5f, 0.5f), 100);
                        _image.color = Color.white;
                    }
                    // Disposed after each attempt, whether or not it succeeded.
                    www.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when CARDS_PLAYED holds at least one card valued 18 and every card is
    /// valued 18 or 3; an empty list gives false. Example: [18,3,3] gives true, [18,4] gives false.
    /// </summary>
    bool AllThreeOfSpades()
    {
        bool hasThree = false;
        foreach (int card in CentralVariables.CARDS_PLAYED)
        {
            if (CardsValue.GetValueOfCard(card) == 18)
            {
                hasThree = true;
                break;
            }
        }

        if (hasThree)
        {

            foreach (int card in CentralVariables.CARDS_PLAYED)
            {
                if (CardsValue.GetValueOfCard(card) == 18 || CardsValue.GetValueOfCard(card) == 3)
                {

                    continue;
                }
                else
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
    /// Returns true only when CARDS_PLAYED holds at least one card valued 17 and every card is
    /// valued 17 or 5; an empty list gives false.
    /// </summary>
    bool AllFiveOfClubs()
    {
        bool hasFive = false;
        foreach (int card in CentralVariables.CARDS_PLAYED)
        {
            if (CardsValue.GetValueOfCard(card) == 17)
            {
                hasFive = true;
                break;
            }
        }

        if (hasFive)
        {

            foreach (int card in CentralVariables.CARDS_PLAYED)
            {
                if (CardsValue.GetValueOfCard(card) == 17 || CardsValue.GetValueOfCard(card) == 5)
                {

                    continue;
                }
                else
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
    /// Returns true at the first card in the hand valued 18, and false for an empty hand.
    /// </summary>
    bool HasThreeOfSpades(DeckView _player)
    {

        foreach (int index in _player.currentDeck.Keys)
        {
            if (CardsValue.GetValueOfCard(index) == 18)
            {
                return true;
            }

        }
        return false;
    }

    /// <summary>
    /// Returns true at the first card in the hand valued 17, and false for an empty hand.
    /// </summary>
    bool HasFiveOfClubs(DeckView _player)
    {
        foreach (int index in _player.currentDeck.Keys)
        {
            if (CardsValue.GetValueOfCard(index) == 17)
            {
                return true;
            }
        }
        return false;
    }
}
