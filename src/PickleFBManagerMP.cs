/*
 * Logs the player in through Facebook and then connects to Photon using Facebook custom
 * authentication. FBLogin marks the connection as internet and has the MultiplayerManager register
 * its events and start waiting. It then initializes the Facebook SDK if needed. InitCallback,
 * FacebookLogin and AuthCallback each lead to OnFacebookLoggedIn once a login exists, and that
 * method hands the current access token and user id to Photon before connecting.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using ExitGames.Client.Photon;

public class PickleFBManagerMP : MonoBehaviour
{
    MultiplayerManager multiplayerManager;
    #region Unity_Methods

	void Start ()
    {
         // Start must run before FBLogin, since multiplayerManager is null until then.
         multiplayerManager = GetComponent<MultiplayerManager>();   
	}

    #endregion Unity_Methods

    public void FBLogin()
    {
        CentralVariables.CONNECTION_TYPE = CentralVariables.Connections.Internet;
        multiplayerManager.AddEvents();
        multiplayerManager.StartWaiting();

        // Init completes asynchronously, so on this path the login continues in InitCallback.
        if (!FB.IsInitialized)
        {
            FB.Init(InitCallback, null);
        }
        else
        {
            FacebookLogin();
        }
    }

   private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            Debug.Log("Facebook Initialized");
            FacebookLogin();
        }
        else
        {
            Debug.Log("Facebook Initialization Failed");
        }
    }

    void FacebookLogin()
    {
        if (FB.IsLoggedIn)
        {    
            OnFacebookLoggedIn();
        }
        else
        {
            var permissions = new List<string> { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(permissions, AuthCallback);
        }
    }

    void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            OnFacebookLoggedIn();
        }
        else
        {
            Debug.LogErrorFormat("Error in Facebook login {0}", result.Error);
        }
    }

    void OnFacebookLoggedIn()
    {
        string tokenString = AccessToken.CurrentAccessToken.TokenString;
        string userId = AccessToken.CurrentAccessToken.UserId;

        PhotonNetwork.AuthValues = new AuthenticationValues();
        PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
        PhotonNetwork.AuthValues.UserId = userId;
        PhotonNetwork.AuthValues.AddAuthParameter("token", tokenString);
        PhotonNetwork.ConnectUsingSettings(CentralVariables.PHOTON_VERSION);
    }
}
