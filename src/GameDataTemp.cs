/*
 * Stores chip counts in PlayerPrefs under keys made of "chipsCount_" plus either a player name or
 * a numeric index, so index 3 reads and writes "chipsCount_3".
 */
using UnityEngine;

public class GameDataTemp : MonoBehaviour
{
    [HideInInspector] public string playerName = null;
    [HideInInspector] public int chipsCount;
    private void Start()
    {
    }
    public void SetPlayerChipsCountToPrefs(string _playerName, int _chipsCount)
    {
        PlayerPrefs.SetInt("chipsCount_" + _playerName, _chipsCount);
    }
    public int GetPlayerChipsCountFromPrefs(string _playerName)
    {
        return PlayerPrefs.GetInt("chipsCount_" + _playerName);
    }


    public void SetData(int _index, int _chipsCount)
    {
        PlayerPrefs.SetInt("chipsCount_" + _index.ToString(), _chipsCount);
    }

   public int GetData(int _index)
   {
        // A stored key is returned as it is. A missing key is seeded with 10 chips only during the
        // first game; otherwise 0 is returned and nothing is written.
        if (PlayerPrefs.HasKey("chipsCount_" + _index))
        {
            return PlayerPrefs.GetInt("chipsCount_" + _index, 0);
        }
        else
        {
            if(CentralVariables.IS_FIRST_GAME == true)
            {
                SetData(_index, 10);
                return PlayerPrefs.GetInt("chipsCount_" + _index, 0);
            }
            else
            {
                return 0;
            }
            
        }
    }

     public void ResetGameData(int _index)
     {
         PlayerPrefs.DeleteKey("chipsCount_" + _index);
     }
}
