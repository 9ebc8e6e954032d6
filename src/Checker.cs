/*
 * Decides which player loses a hand by comparing the cards each player last played, with card
 * values coming from CardsValue. Both GetHandLoser overloads sort every listed player's
 * lastCardsPlayed in place, ascending. They judge each player by their lowest card and store the
 * loser's highest card value for GetLosersCardValue to return afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class Checker : MonoBehaviour
{

    private int loserCardValue;
    private int loserIndex;

    public bool isGameEnd(int _gameCounter)
    {
        // The game ends once the counter reaches zero or drops below it: 0 or -1 give true, 1
        // gives false.
        if(_gameCounter <= 0)
        {
            return true;
        }
        return false;
    }
    public int GetHandLoser(List<DeckView> _players, List<int> _turnList)
    {
        // The sort changes the DeckView lists themselves, so afterwards index 0 is each player's
        // lowest card and the last index their highest.
        for (int i = 0; i < _turnList.Count; i++)
            _players[_turnList[i]].lastCardsPlayed.Sort((a, b) => CardsValue.GetValueOfCard(a) - CardsValue.GetValueOfCard(b));

        loserIndex = _turnList[0];
        for (int indx = 1; indx < _turnList.Count; indx++)
        {
            int playerValue = CardsValue.GetValueOfCard(_players[_turnList[indx]].lastCardsPlayed[0]);
            int loserValue = CardsValue.GetValueOfCard(_players[loserIndex].lastCardsPlayed[0]);
            // Because the test is >=, an equal or higher lowest card takes over the loss, so ties
            // go to the player later in _turnList. For example, turn list [2,0,1] with lowest
            // values 5, 7, 7 ends with player 1.
            if(playerValue >= loserValue)
                loserIndex = _turnList[indx];
        }
        int count = _players[loserIndex].lastCardsPlayed.Count;
        
        // Keeps the loser's highest card value for GetLosersCardValue.
        loserCardValue = CardsValue.GetValueOfCard(_players[loserIndex].lastCardsPlayed[count - 1]);
        return loserIndex;
    }


    /// <summary>
    /// Compares the new loser's hand with the first recorded loser's hand, position by position
    /// over the new loser's hand length, and returns false at the first differing value.
    /// </summary>
    private bool hasSameValues(List<DeckView> _players, List<int> losers, int newLoser)
    {
        bool sameValues = true;

        
        int loserHandCount = _players[newLoser].lastCardsPlayed.Count;
        List<int> newLoserHand = _players[newLoser].lastCardsPlayed;
        List<int> firstLoserHand = _players[losers[0]].lastCardsPlayed;
        for (int i = 0; i < loserHandCount; i++)
        {
            int newLoserValue = CardsValue.GetValueOfCard(newLoserHand[i]);
            int firstLoserValue = CardsValue.GetValueOfCard(firstLoserHand[i]);
            if (newLoserValue != firstLoserValue)
            {
                sameValues = false;
                break;
            }
        }
        return sameValues;
    }

    public List<int > GetHandLoser(List<DeckView> _players, List<int> _turnList, bool isLastHand)
    {
        List<int> losers = new List<int>();

        for (int i = 0; i < _turnList.Count; i++)
            _players[_turnList[i]].lastCardsPlayed.Sort((a, b) => CardsValue.GetValueOfCard(a) - CardsValue.GetValueOfCard(b));

        loserIndex = _turnList[0];
        losers.Add(loserIndex);
        for (int indx = 1; indx < _turnList.Count; indx++)
        {
            int playerValue = CardsValue.GetValueOfCard(_players[_turnList[indx]].lastCardsPlayed[0]);
            int loserValue = CardsValue.GetValueOfCard(_players[loserIndex].lastCardsPlayed[0]);
            if (playerValue >= loserValue)
            {
                loserIndex = _turnList[indx];

                // An identical hand joins the current losers; any other hand restarts the list
                // with only the new loser.
                if (hasSameValues(_players, losers, loserIndex))
                    losers.Add(loserIndex);
                else
                {
                    losers.Clear();
                    losers.Add(loserIndex);
                }
            }
        }
        int count = _players[loserIndex].lastCardsPlayed.Count;

        loserCardValue = CardsValue.GetValueOfCard(_players[loserIndex].lastCardsPlayed[count - 1]);
        return losers;
    }

    public int GetLosersCardValue()
    {
        return loserCardValue;
    }

    private void FlushCardsPlayed(DeckView[] _players)
    {
        for (int i = 1; i < _players.Length; i++)
        {
            _players[i].lastCardsPlayed.Clear();
        }
    }
}
