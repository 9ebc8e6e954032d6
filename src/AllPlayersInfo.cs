/*
 * Holds a PlayerInfo list and a separate count, both starting empty at construction.
 */
using System.Collections.Generic;
using UnityEngine;


public class AllPlayersInfo
{
    public List<PlayerInfo> AllPlayersList;
    public int count;

    public AllPlayersInfo()
    {
        count = 0;
        AllPlayersList = new List<PlayerInfo>();
    }
}
