/*
 * Shows a countdown in a UI Text, updated once per second, and can leave the room through
 * MenuMultiplayer after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PleaseWaitResolver : MonoBehaviour
{
    public Text pleaseWaitCounter;
    bool isStarted;


    private void OnEnable()
    {
    }
    private void OnDisable()
    {

    }

    public void PrintTimer(int t)
    {
        pleaseWaitCounter.text = t.ToString();
    }
    IEnumerator CountDown(int _time)
    {
        // The count includes zero, so a start of 3 shows 3, 2, 1, 0 and takes four seconds.
        while (_time >= 0)
        {
            isStarted = true;
            PrintTimer(_time);
            yield return new WaitForSeconds(1);
            _time--;
        }
    }
    IEnumerator LeaveRoom(int _time)
    {
        yield return new WaitForSeconds(_time);
        FindObjectOfType<MenuMultiplayer>().LeaveRoomNew(true);
    }

}
