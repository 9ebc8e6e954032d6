/*
 * Plain data record for one player: name, image address, turn, index, chip count and status flags.
 * The constructor sets numbers to zero, strings to empty, isInGame to true and the other flags to
 * false; playerChatID is left null.
 */
using UnityEngine;
using Facebook.Unity;

public class PlayerInfo
{
    public string playerName;
    public string playerImageURL;
    public int playerTurn;
    public int playerIndex;
    public int playerChipsCount;
    public bool iAmLeading;
    public bool isInGame;
    public bool isDealer;
    public int playerID;
    public string playerChatID;
    public bool isSpectator;

    public PlayerInfo()
    {
        playerID = 0;
        playerName = string.Empty;
        playerTurn = 0;
        playerIndex = 0;
        playerChipsCount = 0;
        iAmLeading = false;
        isInGame = true;
        isDealer = false;
        playerImageURL = string.Empty;
        isSpectator = false;
    }
}
