/*
 * Scratch checks of card logic on integer card values. Start logs isPairsOfFive for 2, 5, 5, then
 * sorts a five-player turn order together with its names and logs each pair. The other helpers
 * compare the fields played, playing and values, or the players array.
 */
using System.Collections.Generic;
using UnityEngine;

//---------Collection for Cards Played

public class players
{
    public List<int> cardsPlayed = new List<int>();

    public players()
    {
        cardsPlayed = new List<int>();
    }

    public void AddCards(int a, int b)
    {
        cardsPlayed.Add(a);
        cardsPlayed.Add(b);
    }
}

/// <summary>
/// turnlist[i] and name[i] belong to the same player; BubbleSortA swaps both together to keep them
/// aligned.
/// </summary>
public class P_Info
{
    public List<int> turnlist = new List<int>();
    public List<string> name = new List<string>();
}

public class TestMain : MonoBehaviour
{
    ChildClassB childClassB;
    ChildClassA childClassA;


    List<int> played = new List<int>();
    List<int> playing = new List<int>();
    List<int> values = new List<int>();

    List<int> cardsToPlay = new List<int>();

    /// <summary>
    /// Three null slots until assigned; GetLoser reads each one's first card.
    /// </summary>
    players[] _players = new players[3];

    P_Info pInfo = new P_Info();


    // Use this for initialization
    void Start()
	{
        played.Add(2);
        played.Add(5);
        played.Add(5);
        // Logs False: the list has no 17.
        Debug.Log(isPairsOfFive(played));

        pInfo.turnlist.Add(2);
        pInfo.turnlist.Add(1);
        pInfo.turnlist.Add(0);
        pInfo.turnlist.Add(3);
        pInfo.turnlist.Add(4);

        pInfo.name.Add("c");
        pInfo.name.Add("b");
        pInfo.name.Add("a");
        pInfo.name.Add("d");
        pInfo.name.Add("e");

        // The pairs 2-c, 1-b, 0-a, 3-d, 4-e come out as 0 -- a through 4 -- e.
        BubbleSortA();

        for (int i = 0; i < pInfo.turnlist.Count; i++)
        {
            Debug.Log(pInfo.turnlist[i] + " -- " + pInfo.name[i]);
        }
    }

    /// <summary>
    /// Takes cards from the end of playing backwards, one per played card; playing 3, 7, 9 with two
    /// cards played gives 9, 7.
    /// </summary>
    List<int> MakeStrategy(List<int> cardsPlayed)
    {
        int playingIndex = playing.Count - 1;

        List<int> retCardsForStrategy = new List<int>();

        for(int i=0; i<cardsPlayed.Count; i++)
        {
            retCardsForStrategy.Add(playing[playingIndex]);
            playingIndex--;
        }

        return retCardsForStrategy;
    }

    /// <summary>
    /// Matches each card of played in order to the next playing card at least as high. Playing 3,
    /// 6, 9 against played 5, 8 skips 3, matches 6 and 9, and returns true. played must be
    /// non-empty while playing has cards.
    /// </summary>
    bool CanPlayMultipleCards()
    {
        int playingIndex = 0; int playedIndex = 0; int count = 0;

        while (playingIndex < playing.Count)
        {
            if (playing[playingIndex] >= played[playedIndex])
            {
                count++;
                playingIndex++;
                playedIndex++;
            }
            else
            {
                playingIndex++;
            }
            if (playedIndex >= played.Count)
            {
                break;
            }
        }

        if (count >= played.Count)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when at least as many values entries as there are cards are each no lower than every
    /// card. Values 4, 9, 10 against 5, 8 counts 9 and 10, so the result is true. An empty _card
    /// gives true.
    /// </summary>
    bool CheckForMultipleCards(List<int> _card)
    {
        bool coversEveryCard = false;
        int countMultiple = 0;

        for (int i = 0; i < values.Count; i++)
        {
            for (int j = 0; j < _card.Count; j++)
            {
                if (values[i] >= _card[j])
                {
                    coversEveryCard = true;
                }
                else
                {
                    coversEveryCard = false;
                    break;
                }
            }
            if (coversEveryCard)
            {
                countMultiple++;
            }
        }

        if (countMultiple >= _card.Count)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the lowest card in values, which must be non-empty.
    /// </summary>
    public int GetSmallestCard()
    {
        int smallestCard = values[0];
        int smallestValue = values[0];

        for (int i = 0; i < values.Count; i++)
        {
            if (smallestCard >= values[i])
            {
                smallestCard = values[i];
                smallestValue = values[i];
            }
        }

        return smallestValue;
    }

    /// <summary>
    /// Index of the player with the highest first card; ties go to the later player, so 4, 9, 9
    /// gives 2.
    /// </summary>
    int GetLoser()
    {
        int index = 0;
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i].cardsPlayed[0] >= _players[index].cardsPlayed[0])
            {
                index = i;
            }
        }

        return index;
    }

    /// <summary>
    /// True when some card is 17 and every card is 5 or 17: 5, 17 passes; 5, 5 and an empty list
    /// fail.
    /// </summary>
    bool isPairsOfFive(List<int> _card)
    {
        bool isFive = false;
        for (int i = 0; i < _card.Count; i++)
        {
            if (_card[i] == 17)
            {
                isFive = true;
            }
        }

        if (isFive)
        {
            for (int i = 0; i < _card.Count; i++)
            {
                if (_card[i] != 5 && _card[i] != 17)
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
    /// Sorts turnlist ascending, moving each name with its turn. Equal turns are never swapped, and
    /// name must be at least as long as turnlist.
    /// </summary>
    public void BubbleSortA()
    {
        int temp = 0;
        string tempName = string.Empty;
        int p; int len = 0;
        len = pInfo.turnlist.Count;
        for (int i = 0; i < len; i++)
        {
            for (p = 0; p < len - 1; p++)
            {
                if (pInfo.turnlist[p] > pInfo.turnlist[p + 1])
                {
                    temp = pInfo.turnlist[p + 1];
                    pInfo.turnlist[p + 1] = pInfo.turnlist[p];
                    pInfo.turnlist[p] = temp;

                    tempName = pInfo.name[p + 1];
                    pInfo.name[p + 1] = pInfo.name[p];
                    pInfo.name[p] = tempName;
                }
            }
        }
    }
}
