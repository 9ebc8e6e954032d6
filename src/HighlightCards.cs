/*
 * Decides which card views in a DeckViewMP hand may be played against
 * CentralVariables.HIGHEST_CARDS_PLAYED, and shows it through the CardSelectionMP highlight and
 * grey-out calls. With no table cards, the whole hand is enabled. Otherwise the hand is first
 * greyed, then the sorted table cards and the hand keys are walked as two stacks to pick playable
 * cards. The result is then adjusted for all-3/18 and all-5/17 table sets and by a count check
 * over the sorted hand. Any exception during this work restarts the round through
 * MultiplayerManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HighlightCards : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Shows the cards player can play.
    /// </summary>
    /// <param name="_player">Player.</param>
    public void ShowCardsPlayerCanPlay(DeckViewMP _player)
    {
        try
        {
            // Everything is greyed and unhighlighted first, so only the cards chosen below end up
            // playable.
            if (CentralVariables.HIGHEST_CARDS_PLAYED.Count > 0)
            {
                foreach (int card in _player.currentDeck.Keys)
                {
                    _player.currentDeck[card].GetComponent<CardSelectionMP>().GreyOutCards();
                    _player.currentDeck[card].GetComponent<CardSelectionMP>().UnHighlightCards();
                }
                // The sorted list is stored back into the shared HIGHEST_CARDS_PLAYED, so later
                // readers of that field see it sorted too.
                CentralVariables.HIGHEST_CARDS_PLAYED = CentralVariables.BubbleSort(CentralVariables.HIGHEST_CARDS_PLAYED);

                Stack<int> tempHigh = new Stack<int>();
                Stack<int> tempPlayerHigh = new Stack<int>();
                List<int> tempArr = new List<int>();
                // Pushing from the last index puts index 0 on top of each stack, so Peek walks the
                // sorted table cards and the hand keys from their first entries on.
                for (int c = CentralVariables.HIGHEST_CARDS_PLAYED.Count - 1; c >= 0; c--)
                {
                    tempHigh.Push(CentralVariables.HIGHEST_CARDS_PLAYED[c]);
                }
                for (int c = _player.currentDeck.Count - 1; c >= 0; c--)
                {
                    tempPlayerHigh.Push(_player.currentDeck.ElementAt(c).Key);
                }

                // Each pass compares the two tops. A lower table card lets the hand card be taken,
                // and an equal one takes the hand card and also uses up the table card. For
                // example, table value 4 against hand values 6, 9 takes both 6 and 9.
                for (int c = 0; c < _player.currentDeck.Count; c++)
                {
                    if (tempHigh.Count > 0 && tempPlayerHigh.Count > 0)
                    {
                        if (CardsValue.GetValueOfCard(tempHigh.Peek()) < CardsValue.GetValueOfCard(tempPlayerHigh.Peek()))
                        {
                            tempArr.Add(tempPlayerHigh.Pop());
                        }
                        else if (CardsValue.GetValueOfCard(tempHigh.Peek()) == CardsValue.GetValueOfCard(tempPlayerHigh.Peek()))
                        {
                            tempArr.Add(tempPlayerHigh.Pop());
                            tempHigh.Pop();
                        }
                        else
                        {
                            // When the table card is higher, a taken card at least as high uses it
                            // up; otherwise the taken cards are dropped if there are fewer of them
                            // than table cards. With nothing taken yet, or the table stack empty,
                            // the walk stops.
                            if (tempArr.Count > 0 && tempHigh.Count > 0)
                            {
                                if (CardsValue.GetValueOfCard(tempArr[tempArr.Count - 1]) >= CardsValue.GetValueOfCard(tempHigh.Peek()))
                                {
                                    tempHigh.Pop();
                                }
                                else
                                {
                                    if (tempArr.Count < CentralVariables.HIGHEST_CARDS_PLAYED.Count)
                                    {
                                        tempArr.Clear();
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Every card kept by the walk is highlighted and released from grey-out.
                if (tempArr.Count > 0)
                {
                    for (int c = 0; c < tempArr.Count; c++)
                    {
                        _player.currentDeck[tempArr[c]].GetComponent<CardSelectionMP>().HighlightCards();
                        _player.currentDeck[tempArr[c]].GetComponent<CardSelectionMP>().RemoveGreyOut();
                    }
                }

                //Has Three Spaded / Five Clubbed
                if (AllThreeOfSpades() || AllFiveOfClubs())
                {
                    // A table set of two or more cards, either only 3s and 18s holding an 18 or
                    // only 5s and 17s holding a 17, greys the whole hand again.
                    if (CentralVariables.HIGHEST_CARDS_PLAYED.Count > 1)
                    {
                        Debug.Log("Has Three's OR Five's");
                        foreach (int card in _player.currentDeck.Keys)
                        {
                            _player.currentDeck[card].GetComponent<CardSelectionMP>().UnHighlightCards();
                            _player.currentDeck[card].GetComponent<CardSelectionMP>().GreyOutCards();
                        }
                    }
                }

                // sortedTemp holds the hand's card ids in CentralVariables.BubbleSort order, and
                // both the window check and the final loop index into it.
                List<int> sortedTemp = new List<int>();
                foreach (int card in _player.currentDeck.Keys)
                {
                    sortedTemp.Add(card);
                }
                sortedTemp = CentralVariables.BubbleSort(sortedTemp);

                int size = 0;
                // The window checked is the hand size minus the table count, but never less than
                // the table count, nor more than the hand. For example, a hand of 5 against 2 table
                // cards checks the first 3 of the sorted hand.
                int end = sortedTemp.Count - CentralVariables.HIGHEST_CARDS_PLAYED.Count;

                if (end < CentralVariables.HIGHEST_CARDS_PLAYED.Count)
                {
                    end = CentralVariables.HIGHEST_CARDS_PLAYED.Count;
                }

                for (int c = 0; c < end && c < sortedTemp.Count; c++)
                {
                    if (_player.currentDeck[sortedTemp[c]].GetComponent<CardSelectionMP>().IsCardAvailableToPlay())
                    {
                        size++;
                    }
                }

                // If the window holds some playable cards but fewer than there are table cards,
                // that many playable cards are greyed again from the start of sortedTemp. For
                // example, 2 table cards with 1 playable card in the window grey that one card.
                if (size < CentralVariables.HIGHEST_CARDS_PLAYED.Count && size > 0)
                {
                    for (int c = 0; c < sortedTemp.Count; c++)
                    {
                        if (_player.currentDeck[sortedTemp[c]].GetComponent<CardSelectionMP>().IsCardAvailableToPlay())
                        {
                            _player.currentDeck[sortedTemp[c]].GetComponent<CardSelectionMP>().GreyOutCards();
                            _player.currentDeck[sortedTemp[c]].GetComponent<CardSelectionMP>().UnHighlightCards();
                            size--;
                            if (size == 0)
                            {
                                break;
                            }
                        }
                    }
                }

                // The last table-count cards of the sorted hand are always re-enabled, or the
                // whole hand when it holds fewer cards than the table.
                int ind = _player.currentDeck.Count - 1;
                for (int c = 0; c < CentralVariables.HIGHEST_CARDS_PLAYED.Count && ind >= 0; c++)
                {
                    _player.currentDeck[sortedTemp[ind]].GetComponent<CardSelectionMP>().HighlightCards();
                    _player.currentDeck[sortedTemp[ind]].GetComponent<CardSelectionMP>().RemoveGreyOut();
                    ind--;
                }
            }
            else
            {
                // With no table cards, every card in the hand is enabled.
                List<int> tempArray = new List<int>();
                tempArray.AddRange(_player.currentDeck.Keys);
                for (int c = 0; c < _player.currentDeck.Count; c++)
                {
                    _player.currentDeck[tempArray[c]].GetComponent<CardSelectionMP>().HighlightCards();
                    _player.currentDeck[tempArray[c]].GetComponent<CardSelectionMP>().RemoveGreyOut();
                }
            }
        }
        catch (Exception)
        {
            // Any exception in the checks, such as a key missing from currentDeck, is logged and
            // answered with a round restart instead of being rethrown.
            Debug.Log("Excption: Highligh : ShowCardsPlayerCanPlay");
            FindObjectOfType<MultiplayerManager>().RestartRoundOnError();
        }
    }

    /// <summary>
    /// Checks for hilighting.
    /// </summary>
    /// <param name="_player">Player.</param>
    /// <param name="highCardIndex">High card index.</param>
    /// <param name="HIGHCARDS">Highcards.</param>
    private void CheckForHighlighting(DeckViewMP _player, int highCardIndex, List<int> HIGHCARDS)
    {
        // Recursive walk. It enables hand cards whose value is at least that of
        // CARDS_PLAYED[highCardIndex], and for each lower card it moves to the next played card
        // and recurses. It returns at once when the index equals the count of HIGHCARDS.
        if (highCardIndex == HIGHCARDS.Count)
        {
            return;
        }
        foreach (int card in _player.currentDeck.Keys)
        {
            if (CardsValue.GetValueOfCard(card) >= CardsValue.GetValueOfCard(CentralVariables.CARDS_PLAYED[highCardIndex]))
            {
                _player.currentDeck[card].GetComponent<CardSelectionMP>().HighlightCards();
                _player.currentDeck[card].GetComponent<CardSelectionMP>().RemoveGreyOut();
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
    /// Alls the three of spades.
    /// </summary>
    /// <returns><c>true</c>, if thae cards that are played has a three of spade<c>false</c> otherwise.</returns>
    private bool AllThreeOfSpades()
    {
        // True only when HIGHEST_CARDS_PLAYED holds a card of value 18 and every card in it has
        // value 3 or 18. An empty table gives false.
        bool hasThree = false;
        foreach (int x in CentralVariables.HIGHEST_CARDS_PLAYED)
        {
            if (CardsValue.GetValueOfCard(x) == 18)
            {
                hasThree = true;
                break;
            }
        }

        if (hasThree)
        {
            foreach (int ca in CentralVariables.HIGHEST_CARDS_PLAYED)
            {
                if (CardsValue.GetValueOfCard(ca) == 18 || CardsValue.GetValueOfCard(ca) == 3)
                {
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
    /// Alls the five of clubs.
    /// </summary>
    /// <returns><c>true</c>, if the cards played has five of club<c>false</c> otherwise.</returns>
    private bool AllFiveOfClubs()
    {
        // True only when HIGHEST_CARDS_PLAYED holds a card of value 17 and every card in it has
        // value 5 or 17. An empty table gives false.
        bool hasFive = false;
        foreach (int x in CentralVariables.HIGHEST_CARDS_PLAYED)
        {
            if (CardsValue.GetValueOfCard(x) == 17)
            {
                hasFive = true;
                break;
            }
        }

        if (hasFive)
        {
            foreach (int ca in CentralVariables.HIGHEST_CARDS_PLAYED)
            {
                if (CardsValue.GetValueOfCard(ca) == 17 || CardsValue.GetValueOfCard(ca) == 5)
                {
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
    /// Removes the highlight.
    /// </summary>
    /// <param name="_player">Player.</param>
    public void RemoveHighlight(DeckViewMP _player)
    {
        // The keys are copied to a list so they can be read by index, and every card in the hand
        // is highlighted and released from grey-out.
        List<int> keys = new List<int>();
        keys.AddRange(_player.currentDeck.Keys);
        for (int c = 0; c < _player.currentDeck.Count; c++)
        {
            _player.currentDeck[keys[c]].GetComponent<CardSelectionMP>().HighlightCards();
            _player.currentDeck[keys[c]].GetComponent<CardSelectionMP>().RemoveGreyOut();
        }
    }

    private bool HasThreeOfSpades(DeckViewMP _player)
    {
        // True as soon as any card in the hand has value 18; an empty hand gives false.
        foreach (int card in _player.currentDeck.Keys)
        {
            if (CardsValue.GetValueOfCard(card) == 18)
            {
                return true;
            }
        }
        return false;
    }

    private bool HasFiveOfClubs(DeckViewMP _player)
    {
        // True as soon as any card in the hand has value 17; an empty hand gives false.
        foreach (int card in _player.currentDeck.Keys)
        {
            if (CardsValue.GetValueOfCard(card) == 17)
            {
                return true;
            }
        }
        return false;
    }
}
