/*
 * Builds static rank and suit tables for a 54-card deck, indexed by card id, for the rest of the
 * game to compare cards. MakeCardsValue must run first, since both arrays start at zero.
 */
using UnityEngine;
public class CardsValue
{
    /// <summary>
    /// Suit codes: ids 0–12 get 1, 13–25 get 2, 26–38 get 3, 39–51 get 4, and jokers 52 and 53 get
    /// 5 with rank 16.
    /// </summary>
    private static int[] family = { 1, 2, 3, 4, 5 };
    /* 13 q
       14 k
       15 A
       16 joker
       17 2 trump
       18 3 trump
    */

    // Value and Family of a CARD
    public static int[] Value = new int[54];
    public static int[] Family = new int[54];

    public static void MakeCardsValue()
    {
        for (int i = 0; i < 54; i++)
        {
            // The base rank is i % 13 + 2, from 2 to 14. For example, id 6 has base 8 and becomes
            // 15, id 1 has base 3 and becomes 18, and id 42 has base 5 and becomes 17.
            if (i <= 12)
            {
                if (i % 13 + 2 == 3)
                    Value[i] = 18; // 3 trump
                Family[i] = family[0]; // spades
            }
            else if (i > 12 && i <= 25)
            {
                Family[i] = family[1]; // Clubs
            }
            else if (i > 25 && i <= 38)
            {
                Family[i] = family[2]; // Dimond
            }
            else if (i > 38 && i <= 51)
            {
                if (i % 13 == 3)
                    Value[i] = 17; // 2 trump
                Family[i] = family[3]; // heart
            }
            else
                Family[i] = family[4]; // joker


            if (i < 52)
            {
                if (i % 13 + 2 == 8)
                {
                    Value[i] = 15; // A
                }
                else if (i % 13 + 2 != 5 && (i % 13 + 2) != 3)
                    Value[i] = i % 13 + 2; // value of remain Cards 
            }
            else
                Value[i] = 16; // joker

            // Other cards with base 3 or 5, skipped above, keep that base here; id 14 gets 3 and
            // id 3 gets 5.
            if (Value[i] == 0 && (i % 13 + 2) == 5)
                Value[i] = i % 13 + 2; // 3rd 10 
            if (Value[i] == 0 && (i % 13 + 2) == 3)
                Value[i] = i % 13 + 2; // 2nd 10
        }
    }
    public static int GetValueOfCard(int _card)
    {
        return Value[_card];
    }

    public static int GetFamilyOfCard(int _card)
    {
        return Family[_card];
    }
}
