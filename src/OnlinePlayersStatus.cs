using UnityEngine;
using UnityEngine.UI;

public class OnlinePlayersStatus : MonoBehaviour
{
    public Text statsText;

    // Start is called before the first frame update
    void Start()
    {
      
    }

    // Update is called once per frame
    void Update()
    {
        // Allocates a new string every frame; statsText must be assigned.
        statsText.text = "Players Online: " + PhotonNetwork.countOfPlayers;
    }
}
