/*
 * On start, finds the SinglePlayerManager object, copies the configured player count into both its
 * player and profile counts, then starts a game.
 */
using UnityEngine;

public class GamePlayMenu : MonoBehaviour
{
    private SinglePlayerGameController singlePlayerGameController;
    
    public GameObject DummyMenu;
    public GameObject DummyHUD;
    private void Start()
    {
        singlePlayerGameController = GameObject.Find("SinglePlayerManager").GetComponent<SinglePlayerGameController>();
        singlePlayerGameController.numberOfPlayers = 0;
        singlePlayerGameController.numberOfPlayers = CentralVariables.NUMBER_OF_PLAYERS;
        singlePlayerGameController.numberOfPlayerProfiles = CentralVariables.NUMBER_OF_PLAYERS;

        StartGame();
    }
    public void StartGame()
    {
        // The new-game flag is set before InitializeGame, so initialization sees a fresh game.
        CentralVariables.IS_NEW_GAME = true;
        singlePlayerGameController.InitializeGame();
    }

    public void Exit()
    {
        Application.Quit();
    }
}
