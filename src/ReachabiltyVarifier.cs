/*
 * Offers a blocking check for Internet access that succeeds when a HEAD request to a fixed web
 * address gets any response within seven seconds.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using System.Net;
using System;

public class ReachabiltyVarifier
{
    private const bool allowCarrierDataNetwork = true;

    private const string pingAddress = "8.8.8.8";

    private const float waitingTime = 1.0f;

    private float pingStartTime;
    public static bool checkInternet()
    {
        bool success = true;

        var request = System.Net.WebRequest.Create("http://www.google.com/");
        request.Timeout = 7000;
        request.Method = "HEAD";

        try
        {
            request.GetResponse().Close();
        }
        catch(System.Exception)
        {
            // Any exception, including a time-out or an error status, yields false.
            success = false;
        }
        return success;
    }



}
