/*
 * Coroutine that requests a fixed web address with WWW, then calls action with false on a request
 * error and true otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class InternetConnectivity : MonoBehaviour
{
    public IEnumerator checkInternetConnection(Action<bool> action)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
        www.Dispose();
    }
}
