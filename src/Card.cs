/*
 * Plain holder classes, each wrapping one public list that starts empty, so a new instance has a
 * non-null list before anything fills it; PlayersJson has no fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsJson
{
    public List<int> cards = new List<int>();

    public CardsJson()
    {
    }


}
public class TurnListJson
{
    public List<int> turnList = new List<int>();

    public TurnListJson()
    {
    }


}

public class SelectedCardJson
{
    public List<int> cards = new List<int>();

    public SelectedCardJson()
    {
    }

}

public class PhotonPlayerList
{
    public List<PhotonPlayer> playerList = new List<PhotonPlayer>();

    public PhotonPlayerList()
    {
    }
}

public class PlayersJson
{
	public PlayersJson()
	{
	}
}
