/*
 * A plain holder for a list of played-card integers, empty at construction.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsPlayedSoFar
{
    public List<int> cardsPlayed = new List<int>();
}
