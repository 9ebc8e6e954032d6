/*
 * Runs the splash screen: it sets up network discovery and Photon connection settings, then either
 * goes straight to the main menu or reveals a login panel. Both login paths, guest and Facebook,
 * fill CentralVariables.PLAYER_DATA, set CentralVariables.PLAYER_LOGGED_IN and then load
 * "MainMenu". The Facebook path chains callbacks in a fixed order: it logs in with read
 * permissions, fetches the user's names, fetches the picture URL, and downloads the image to
 * persistent storage before the player data is stored. Overlay is shown while that chain runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using Facebook.MiniJSON;
using System.IO;
using UnityEngine.Networking;

public class SplashScreen : MonoBehaviour
{
    /// <summary>
    /// Must be assigned in the scene, because Start calls Initialize on it before doing anything
    /// else.
    /// </summary>
    public NetworkDiscovery networkDiscovery;
    public float waitTime = 3;
    public GameObject LoginPanel;
    public GameObject Overlay;
    /// <summary>
    /// When true, Start deletes every PlayerPrefs key before the splash delay begins.
    /// </summary>
    public bool clearPrefs = false;

    static FacebookDelegate<IGraphResult> setImage;

    private void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        networkDiscovery.Initialize();
        Application.runInBackground = true;
        // Set alongside runInBackground so the Photon connection can survive the app losing focus
        // for up to 120 seconds.
        PhotonNetwork.BackgroundTimeout = 120;

        Application.targetFrameRate = 30;

        // Both branches choose TCP, and only the port differs: 4530 on iPhone and 5055 on all
        // other platforms.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PhotonNetwork.PhotonServerSettings.Protocol = ExitGames.Client.Photon.ConnectionProtocol.Tcp;
            PhotonNetwork.PhotonServerSettings.ServerPort = 4530;
        }
        else
        {
            PhotonNetwork.PhotonServerSettings.Protocol = ExitGames.Client.Photon.ConnectionProtocol.Tcp;
            PhotonNetwork.PhotonServerSettings.ServerPort = 5055;
        }

        if (clearPrefs == true)
            PlayerPrefs.DeleteAll();

        StartCoroutine(SplashDelay());
    }

    public void Link()
    {
        Application.OpenURL("http://www.cardgame.example");
    }

    /// <summary>
    /// If a player is already logged in, this waits waitTime seconds (3 by default) and then loads
    /// MainMenu. Otherwise it waits 1 second and shows LoginPanel, which leaves the next step to
    /// the login methods.
    /// </summary>
    IEnumerator SplashDelay()
    {

        if (CentralVariables.PLAYER_LOGGED_IN == true)
        {
            yield return new WaitForSeconds(waitTime);
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            yield return new WaitForSeconds(1f);
            LoginPanel.SetActive(true);
        }
    }

    public void LoginAsGuest()
    {
        // Random.Range with int arguments excludes the maximum, so the suffix runs from 10000 to
        // 99998, giving a name such as "Guest_48213". A guest has no image URL and uses the
        // "ProfilePic" image name.
        CentralVariables.PLAYER_DATA = new PlayerStats
        {
            Player_name = "Guest_"+Random.Range(10000, 99999),
            Player_games_lost = 0,
            Player_games_won = 0,
            Player_imageURL = string.Empty,
            Player_imageName = "ProfilePic",
            isFacebookLogin = false
        };
        CentralVariables.PLAYER_LOGGED_IN = true;
        SceneManager.LoadScene("MainMenu");
    }

    public void LoginWithFacebook()
    {
        // On the success path the overlay stays up until the scene changes. It is hidden only when
        // login is cancelled or the name request fails.
        Overlay.SetActive(true);
        var perms = new List<string>() { "public_profile", "email", "user_friends" };
        FB.LogInWithReadPermissions(perms, result =>
        {
            if (FB.IsLoggedIn)
            {
                var aToken = AccessToken.CurrentAccessToken;
                Debug.Log(aToken.UserId);
                foreach (string perm in aToken.Permissions)
                {
                    Debug.Log(perm);
                }

                // The id read later for FacebookId comes from this same result dictionary, not
                // from the picture request.
                FB.API("/me?fields=first_name,last_name", HttpMethod.GET, loginresult =>
                {
                    Debug.Log(loginresult.RawResult);



                    if (loginresult.Error == null)
                    {
                        PlayerStats playerData = new PlayerStats();
                        // The first and last names are joined with a single space, so "Ana" and
                        // "Lee" become "Ana Lee".
                        playerData.Player_name = loginresult.ResultDictionary["first_name"] + " " + loginresult.ResultDictionary["last_name"];
                        playerData.Player_games_lost = 0;
                        playerData.Player_games_won = 0;

                        // Get the Prifile Pic
                        FB.API("/me?fields=picture.width(200).height(200)", HttpMethod.GET, FacebookPicURLResult =>
                        {
                            if (FacebookPicURLResult.Error == null)
                            {
                                // The picture response is nested as picture → data → url and is
                                // parsed from the raw JSON with MiniJSON.
                                var dict = Json.Deserialize(FacebookPicURLResult.RawResult) as Dictionary<string, object>;
                                string FacebookImageURL = ((dict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string;
                                // PLAYER_DATA and the logged-in flag are set only inside this
                                // callback, so the scene switch waits for the download step to
                                // finish.
                                StartCoroutine(DownloadImage(FacebookImageURL, (downloadedPath) =>
                                {
                                    // Player_imageURL keeps the remote address, while
                                    // Player_imageName receives the local "file:" path returned by
                                    // DownloadImage.
                                    playerData.Player_imageURL = FacebookImageURL;
                                    playerData.Player_imageName = downloadedPath;
                                    playerData.isFacebookLogin = true;
                                    playerData.FacebookId = loginresult.ResultDictionary["id"].ToString();
                                    CentralVariables.PLAYER_DATA = playerData;
                                    CentralVariables.PLAYER_LOGGED_IN = true;
                                    SceneManager.LoadScene("MainMenu");
                                }));
                            }
                            else
                            {
                                Debug.Log("Error retreiving image: " + FacebookPicURLResult.Error);
                            }
                        });
                    }
                    else
                    {
                        Overlay.SetActive(false);
                        Debug.Log(loginresult.Error);
                    }
                });
            }
            else
            {
                Overlay.SetActive(false);
                Debug.Log("User cancelled login");
            }
        });


    }

    /// <summary>
    /// Polls the request once per frame until it finishes, then writes the bytes only if the
    /// download succeeded.
    /// </summary>
    IEnumerator DownloadImage(string url, System.Action<string> callback)
    {
        // The legacy WWW request starts as soon as it is constructed. The loop below only waits
        // for it to finish.
        var www = new WWW(url);
        while (!www.isDone)
        {
            yield return null;
        }
        //ADD THE DOWNLOADED IMAGE TO THE SAVE PATH
        if (www.error == null)
            System.IO.File.WriteAllBytes(Application.persistentDataPath + "/ProfilePic.jpg", www.bytes);
        // The "file:" prefix turns the saved path into a URL that can be loaded like a web
        // address; every successful download overwrites the same ProfilePic.jpg.
        callback("file:" + Application.persistentDataPath + "/ProfilePic.jpg");

    }


    /// <summary>
    /// Requests the current user's 200×200 picture through /me and extracts its URL with the same
    /// nested lookup used in the login flow.
    /// </summary>
    public void getMyProfilePicture(string userID)
    {
        FB.API("/me?fields=picture.width(200).height(200)", HttpMethod.GET, FacebookPicURLResult =>
        {
            if (FacebookPicURLResult.Error == null)
            {
                var dict = Json.Deserialize(FacebookPicURLResult.RawResult) as Dictionary<string, object>;
                string FacebookImageURL = ((dict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string;
            }
            else
            {
                Debug.Log("Error retreiving image: " + FacebookPicURLResult.Error);
            }
        });
    }
}
