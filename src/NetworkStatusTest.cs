/*
 * Checks the quality of an Internet connection and shows the no-or-slow-internet panel of
 * MenuMultiplayer when it is poor. Start polls every two seconds until a connection type is set,
 * and only Internet goes on, first with a web request and then, if that succeeds, with rounds of
 * eight pings to the Photon server. After each round PingCallback either shows the panel or
 * schedules another round 30 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class NetworkStatusTest : MonoBehaviour
{
	private int totalPing;
	private int pingEvents;
	
	private List<int> _pingTime = new List<int>();
	private int averagePing = 10;
	
	private MenuMultiplayer menuMultiplayer;

	void Start()
	{
		StartCoroutine(StartChecking());
    }

    IEnumerator StartChecking()
    {
        while (CentralVariables.CONNECTION_TYPE != CentralVariables.Connections.Internet && CentralVariables.CONNECTION_TYPE != CentralVariables.Connections.P2P)
        {
            yield return new WaitForSeconds(2f);
        }
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            StartCoroutine(CheckInternetConnection(InternetCallback));
        }
    }

    void InternetCallback(bool isConnected)
    {
        if (isConnected)
        {
            StartCoroutine(PingUpdate(PingCallback));
        }
        else
        {
            Debug.LogError("No Connection");
        }
    }
	void PingCallback()
	{
        bool cantPing = false;
        // Negative samples at the first, middle and last index, which are 0, 4 and 7 for eight
        // samples, count as no connection.
        if (_pingTime[0] < 0 && _pingTime[_pingTime.Count - 1] < 0 && _pingTime[_pingTime.Count / 2] < 0)
        {
            cantPing = true;
        }
        foreach (int i in _pingTime)
		{
			totalPing += i;
			pingEvents++;
		}
		// totalPing and pingEvents are never reset, so averagePing is the mean of every sample
		// since start; a first round of eight 100 ms pings and a second of eight 300 ms pings
		// gives 200.
		averagePing = totalPing / pingEvents;

		if (menuMultiplayer == null)
		{
			menuMultiplayer = FindObjectOfType<MenuMultiplayer>();
		}
		
		if ( cantPing)
        {
            Debug.LogError("Slow or No connection, no Internet");
            LeaveRoomMultiplayer();
        }
		else if ( averagePing > CentralVariables.PING_LIMIT)
		{
			Debug.LogError("Slow or No connection, ping: " + averagePing);
			LeaveRoomMultiplayer();        	
		}
		else
		{
        	StartCoroutine(PingUpdate(PingCallback, 30));       		
		}
	}

	
    IEnumerator CheckInternetConnection(System.Action<bool> callback)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            callback(false);
        }
        else
        {
            callback(true);
        }
        www.Dispose();
    }	
	
	IEnumerator PingUpdate(System.Action callback, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		_pingTime = new List<int>();


        while (!PhotonNetwork.connectedAndReady)
        {
            yield return new WaitForSeconds(3);
        }

        string serverIp = PhotonNetwork.ServerAddress;
		// Drops a port suffix, so host:port becomes host, as Ping expects an address without a
		// port.
		if (serverIp.Split(':').Length > 1)
		{
			serverIp = serverIp.Split(':')[0];
		}		
		
		// Each sample waits 5 s and then up to 5 s more, so one round takes about 40 to 80
		// seconds.
		for (int i = 0; i < 8; i++)
		{

            Ping ping = new Ping(serverIp);
            yield return new WaitForSeconds(5);
            // A host that never answers leaves isDone false; after 5 s more the sample counts as
            // failed (time -1).
            float pingWaitStart = Time.time;
            while (!ping.isDone && Time.time - pingWaitStart < 5)
            {
                yield return null;
            }
            _pingTime.Add(ping.time);
        }
		callback();
	}

	
    private void LeaveRoomMultiplayer()
    {
		menuMultiplayer.PanelNoOrSlowInternet.SetActive(true);
    }
  
}
