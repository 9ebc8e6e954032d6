using UnityEngine;
using System;

/*Script to account for Player Input before hand begins. 
 * Used for dealing Cards
 * */
public class DealCardInput : MonoBehaviour
{

    public UI_Player uiPlayer;
    public Action<bool> DealCardCallback;
    
    /// <summary>
    /// Stores the callback; it fires only when DealCards is called, usually from a UI button.
    /// </summary>
    public void WaitForPlayerToDeal(Action<bool> callback)
    {
        Debug.Log("Waiting For Player to Deal Cards...");
        DealCardCallback = callback;
    }
    public void DealCards()
    {
        // If DealCards is called before WaitForPlayerToDeal, the callback is null and Invoke
        // throws.
        DealCardCallback.Invoke(true);
        uiPlayer.DealPanel.SetActive(false);
        uiPlayer.PlayPanel.SetActive(true);
    }
}
