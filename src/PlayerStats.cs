using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Lifetime record of a profile, turned into JSON by ToString for saving or sending.
/// </summary>
public class PlayerStats
{
    public bool isFacebookLogin;
    public string Player_name;
    public string Player_imageURL;
    public string Player_imageName;
    public int Player_games_won;
    public int Player_games_lost;
    public int Player_times_pickled;
    public int Player_hands_played;
    public int Player_1chip_wins;
    public int Player_all_chip_wins;
    public int Player_ties;
    public string FacebookId;

    /// <summary>
    /// Overrides object.ToString, so a call through an object reference, string formatting or a
    /// logger also gets the JSON.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
