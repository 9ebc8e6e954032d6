using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Player.
/// </summary>
[System.Serializable]
public class GamePlayer
{
    #region PUBLIC_MEMBER_VARIABLES

    /// <summary>
    /// The photon player.
    /// </summary>
    [SerializeField]
    public PhotonPlayer photonPlayer;

    [SerializeField]
    private int photonId;

    /// <summary>
    /// The turn.
    /// </summary>
    [SerializeField]
    public int Turn;

    /// <summary>
    /// The is dealer.
    /// </summary>
    [SerializeField]
    public bool isDealer;

    /// <summary>
    /// The index of the player.
    /// </summary>
    [SerializeField]
    public int PlayerIndex;

    /// <summary>
    /// The is connected to game.
    /// </summary>
	[SerializeField]
    public bool isConnectedToGame;
    #endregion

    #region PRIVATE_MEMBER_VARIABLES
    /// <summary>
    /// The is player spectator.
    /// </summary>

    [SerializeField]
    private bool isSpectator;

    #endregion

    #region PUBLIC_PROPERTIES

    public int photonID
    {
        get
        {
            // Copies the live ID into the serialized field on every read; setting photonID has no
            // effect.
            photonId = photonPlayer.ID;
            return photonPlayer.ID;
        }
        set { }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="GamePlayer"/> is player spectator.
    /// </summary>
    /// <value><c>true</c> if is player spectator; otherwise, <c>false</c>.</value>
    public bool IsSpectator
    {
        // Missing key reads as not spectating; a non-bool value would throw on the cast.
        get
        {
            if (photonPlayer.CustomProperties["isSpectating"] == null)
            {
                return false;
            }
            return (bool)photonPlayer.CustomProperties["isSpectating"];
        }
        set
        {
            // Sends the player's whole property table, not just this key, so all current entries
            // are sent again.
            var hash = this.photonPlayer.CustomProperties;
            if (!hash.ContainsKey("isSpectating"))
            {
                hash.Add("isSpectating", value);
            }
            else
            {
                hash["isSpectating"] = value;
            }

            photonPlayer.SetCustomProperties(hash);
        }
    }

    #endregion

    #region PRIVATE_METHODS
    #endregion

}
