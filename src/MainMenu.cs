/*
 * Runs the main menu scene. Start sets music from a stored preference, initializes the Facebook
 * SDK, fills the profile and stats text from CentralVariables, shows the main panel and starts the
 * Photon connection. Panels are shown through a stack: pushing activates a panel, and popping
 * hides the top one and reactivates the one below. The player count, redeal and sound controls
 * write to CentralVariables or PlayerPrefs before a scene change. The share buttons open a Twitter
 * intent URL or a Facebook share, logging in to Facebook first when needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;

/// <summary>
/// This class contains all the navigation from one UI Screen to Another UI Screen,
/// and contains all the methods which control the MainMenu Scene.
/// </summary>
public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Panels opened so far, with the last one opened on top; after Start, MainMenuPanel is at the
    /// bottom.
    /// </summary>
    private Stack<GameObject> UIstack = new Stack<GameObject>();

    public Toggle EditName;

    [Header("SCREENS")]
    public  GameObject MainMenuPanel;
    public  GameObject SinglePlayerPanel;
    public  GameObject MultiplayerPanel;
    public  GameObject TutorialPanel;
    public  GameObject StatsPanel;

    [Header("BUTTONS")]
    public  Button SoundButton;
    public  Button RedealButton;
    public  Button InappButton;
    public  Button multiplayerButton;

    [Header("TEXT")]
    public  Text ExceptionMessage;
    public  Text PlayerName;
    public  Text MaxPlayers;
    public  Text PlayerWinCount;
    public  Text PlayerLostCount;
    public  Text MessageText;
    public  Text InappButtonText;


    [Header("SPRITES")]
    public  Sprite SoundOnSprite;
    public  Sprite SoundOFFSprite;
    public  Sprite RedealAllowSprite;
    public  Sprite RedealNotAllowSprite;

    [Space]
    public Text Stats_PlayerName;
    public Text Stats_TimesPickled;
    public Text Stats_TotalHandsPlayed;
    public Text Stats_1ChipWin;
    public Text Stats_AllChipsWon;
    public Text Stats_Ties;
    public Text Stats_LastTie;
    public Text Stats_PlayerWinCount;
    public Text Stats_PlayerLostCount;
    public Text version_text;

    /// <summary>
    /// Mirrors CentralVariables.ALLOW_REDEAL for the button; both start true, and ToggleRedealOnOff
    /// flips them together.
    /// </summary>
    bool isRedealAllow = true;

    public string AndroidShareLink;
    public string iOSShareLink;
    public string ShareTitle;
    public string ShareMessage;

    /// <summary>
    /// Backed by the PlayerPrefs key isSoundOn, stored as 1 or 0; the first read writes 1, so sound
    /// defaults to on.
    /// </summary>
    bool isSoundOn {
        get {
            if (!PlayerPrefs.HasKey("isSoundOn")) {
                PlayerPrefs.SetInt("isSoundOn", 1);
            }
            return PlayerPrefs.GetInt("isSoundOn") == 1;
        }
        set {
            PlayerPrefs.SetInt("isSoundOn", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Returns AndroidShareLink on every platform; both share methods read the link from here.
    /// </summary>
    String ShareLink {
        get {
            return AndroidShareLink;
        }
    }

    #region START

    void Awake()
    {

    }

    /// <summary>
    /// Initializes UI and network variables
    /// </summary>
    void Start()
    {
        CentralVariables.IS_GAME_STARTED = false;

        // Music follows the stored preference, and the sound button sprite is set to match it.
        if (isSoundOn)
        {
            SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
            SoundButton.GetComponent<Image>().sprite = SoundOnSprite;
        }
        else
        {
            SingeltonBase<SoundManager>.Instance.PlayBgMusic(false, SoundManager.BackGroundState.bgTrack01);
            SoundButton.GetComponent<Image>().sprite = SoundOFFSprite;
        }

        // FB.Init completes asynchronously, and InitCallback only logs the result, so nothing in
        // Start waits for it.
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }

        PlayerName.text = CentralVariables.PLAYER_DATA.Player_name;

        // Totals add the single-player and multiplayer counts, e.g. 3 single wins plus 2 multi
        // wins shows 5; adding string.Empty turns the int sum into text.
        PlayerWinCount.text = (CentralVariables.GAMES_WON_MULTI + CentralVariables.GAMES_WON_SINGLE) + string.Empty;
        PlayerLostCount.text = (CentralVariables.GAMES_LOST_MULTI + CentralVariables.GAMES_LOST_SINGLE) + string.Empty;

        // Each line is a wins/losses pair for one mode, e.g. 4 wins and 1 loss shows 4/1:
        // Stats_PlayerWinCount gets the single-player pair and Stats_PlayerLostCount the
        // multiplayer pair.
        Stats_PlayerWinCount.text = (CentralVariables.GAMES_WON_SINGLE)+ "/" + (CentralVariables.GAMES_LOST_SINGLE);
        Stats_PlayerLostCount.text = (CentralVariables.GAMES_WON_MULTI) + "/" + (CentralVariables.GAMES_LOST_MULTI);

        Stats_TotalHandsPlayed.text = CentralVariables.TOTAL_HANDS_PLAYED + string.Empty;
        Stats_Ties.text = CentralVariables.TOTAL_TIES + string.Empty;
        Stats_1ChipWin.text = CentralVariables.ONE_CHIP_WIN + string.Empty;
        Stats_AllChipsWon.text = CentralVariables.ALL_CHIPS_WIN + string.Empty;
        Stats_PlayerName.text = CentralVariables.PLAYER_DATA.Player_name;
        CardsValue.MakeCardsValue();
        ExceptionMessage.text = string.Empty;
        CentralVariables.NUMBER_OF_PLAYERS = 0;
        CentralVariables.ALLOW_REDEAL = true;
        PushInScreen(MainMenuPanel);

        // The count ends at 2, the lowest value DecreaseNumberOfPlayers allows, so starting
        // without touching the controls launches a two-player game.
        CentralVariables.NUMBER_OF_PLAYERS = 2;

        // Photon keeps apart clients that connect with different game version strings, so
        // PHOTON_VERSION decides which peers can meet.
        PhotonNetwork.ConnectUsingSettings(CentralVariables.PHOTON_VERSION);

        Debug.Log("Version Android: " + version_text.text);
    }
    #endregion

    #region UI Callback Methods

    /// <summary>
    /// PLAYER_DATA is read, changed and assigned back, so the new name reaches CentralVariables
    /// whether PlayerStats is a value type or a reference type.
    /// </summary>
    public void OnProfileNameChanged(String name) {
        PlayerStats newProfile = CentralVariables.PLAYER_DATA;
        newProfile.Player_name = name;
        CentralVariables.PLAYER_DATA = newProfile;
    }

    /// <summary>
    /// Deletes the top most screen from the stack and 
    /// again makes the top screen visible from the stack,
    /// which is used as back button.
    /// </summary>
    public void Back()
    {
        // With only the main panel on the stack, Back hides it and leaves no panel showing,
        // because PopOutScreen also removes the bottom entry.
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
        PopOutScreen();
    }

    /// <summary>
    /// toggle sound
    /// </summary>
    public void SoundOnOff()
    {
        // Writing isSoundOn stores the choice in PlayerPrefs at once, so the next Start picks it
        // up.
        if (isSoundOn)
        {
            isSoundOn = false;
            SoundButton.GetComponent<Image>().sprite = SoundOFFSprite;
            SingeltonBase<SoundManager>.Instance.PlayBgMusic(false, SoundManager.BackGroundState.bgTrack01);
        }
        else
        {
            isSoundOn = true;
            SoundButton.GetComponent<Image>().sprite = SoundOnSprite;
            SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
        }
    }

    /// <summary>
    /// Opens the SinglePlayerPanel screen.
    /// </summary>
    public void OpenSinglePlayerScreen()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
        PushInScreen(SinglePlayerPanel);
        

    }


    public void OpenMultiplayerSceen()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
        // Multiplayer loads ConnectionScene instead of pushing a panel, so the panel stack is not
        // involved.
        SceneManager.LoadScene("ConnectionScene");
        
        
    }


    public void ShowMessage(string message, bool isError)
    {
        MessageText.text = message;
        MessageText.color = isError ? Color.red : Color.green;
        // HideError is named by a string, so renaming that method silently stops the clearing; a
        // second message shown within 2 seconds can be blanked early by the first clear.
        Invoke("HideError", 2f);

    }

    void HideError()
    {
        MessageText.text = string.Empty;
    }

    /// <summary>
    /// Opens the StatsPanel screen.
    /// </summary>
    public void OpenStatsPanel()
    {
        // The edit toggle is switched off each time stats open, so the panel opens out of edit
        // mode.
        EditName.isOn = false;
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
        PushInScreen(StatsPanel);
    }

    /// <summary>
    /// Opens the OpenTutorialPanel screen.
    /// </summary>
    public void OpenTutorialPanel()
    {
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);

        PushInScreen(TutorialPanel);
    }

    /// <summary>
    /// Get the input from the field and cache the number globally
    /// </summary>
    /// <param name="_numberOfPlayers">Number of players.</param>
    public void GetNumberOfPlayers(string _numberOfPlayers)
    {
        int parsedNumber;
        // Text that is not a whole number stores 0, which StartSinglePlayerGame reports as no
        // count entered; there is no range check here, so 15 is stored and only rejected at start.
        CentralVariables.NUMBER_OF_PLAYERS = int.TryParse(_numberOfPlayers, out parsedNumber) ? parsedNumber : 0;
    }

    /// <summary>
    /// Increases the number of Players.
    /// </summary>
    public void IncreaseNumberOfPlayers()
    {
        // At 10, a click changes nothing and plays no sound, but the label is still refreshed.
        if (CentralVariables.NUMBER_OF_PLAYERS < 10)
        {
            CentralVariables.NUMBER_OF_PLAYERS++;
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
        }
        MaxPlayers.text = CentralVariables.NUMBER_OF_PLAYERS + string.Empty;
    }

    /// <summary>
    /// Decreases the number of Players.
    /// </summary>
    public void DecreaseNumberOfPlayers()
    {
        // The floor is 2; a click at 2 only rewrites the label.
        if (CentralVariables.NUMBER_OF_PLAYERS > 2)
        {
            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
            CentralVariables.NUMBER_OF_PLAYERS--;
        }
        MaxPlayers.text = CentralVariables.NUMBER_OF_PLAYERS + string.Empty;
    }

    /// <summary>
    /// Starts the Single player Game if the validations have been set.
    /// </summary>
    public void StartSinglePlayerGame()
    {
        // Accepts 2 through 10. For example, 1 or 11 falls to the last branch with the
        // incorrect-count message, while 0, also produced by unparsable text, asks for a count.
        if (CentralVariables.NUMBER_OF_PLAYERS > 1 && CentralVariables.NUMBER_OF_PLAYERS <= 10)
        {
            if (CentralVariables.NUMBER_OF_PLAYERS == 1)
            {
                CentralVariables.NUMBER_OF_PLAYERS = 2;
            }

            SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);
            // The count is copied into its single-player field before LoadScene, so it is already
            // set when GameScene starts.
            CentralVariables.NUMBER_OF_PLAYERS_SINGLEPLAYER = CentralVariables.NUMBER_OF_PLAYERS;
            SingeltonBase<SoundManager>.Instance.PlayBgMusic(true, SoundManager.BackGroundState.bgTrack01);
            SceneManager.LoadScene("GameScene");
        }
        else if (CentralVariables.NUMBER_OF_PLAYERS == 0)
        {
            StartCoroutine(ShowExceptionMessage("Please enter Number of Players."));
        }
        else
        {
            StartCoroutine(ShowExceptionMessage("You have entered Incorrect Number of Players."));
        }
    }

    /// <summary>
    /// Shows exception message for a short time.
    /// </summary>
    IEnumerator ShowExceptionMessage(string _message)
    {
        ExceptionMessage.text = _message;
        // Overlapping runs each clear after their own 2 seconds, so an earlier run can blank a
        // newer message.
        yield return new WaitForSeconds(2f);
        ExceptionMessage.text = string.Empty;
    }

    /// <summary>
    /// Toggle the redeal from allow to not allow and vice-versa.
    /// </summary>
    public void ToggleRedealOnOff()
    {
        // The flag, the button sprite and CentralVariables.ALLOW_REDEAL change together so the
        // three stay in step.
        SingeltonBase<SoundManager>.Instance.PlayOneShot(SoundManager.SoundState.Click, 1);

        if (isRedealAllow)
        {
            isRedealAllow = false;
            RedealButton.GetComponent<Image>().sprite = RedealNotAllowSprite;
            CentralVariables.ALLOW_REDEAL = false;

        }
        else
        {
            isRedealAllow = true;
            RedealButton.GetComponent<Image>().sprite = RedealAllowSprite;
            CentralVariables.ALLOW_REDEAL = true;
        }

    }

    /// <summary>
    /// Pushing does not hide the panel below, so several panels can be active at once; only popping
    /// reactivates what lies underneath.
    /// </summary>
    void PushInScreen(GameObject _screen)
    {
        UIstack.Push(_screen);
        UIstack.Peek().SetActive(true);
    }

    void PopOutScreen()
    {
        // Popping an empty stack does nothing; popping the last panel hides it and leaves nothing
        // shown.
        if (UIstack.Count > 0)
        {
            UIstack.Peek().SetActive(false);
            UIstack.Pop();

            if (UIstack.Count > 0)
            {
                UIstack.Peek().SetActive(true);
            }
        }
    }

    /// <summary>
    /// Makes stack empty
    /// </summary>
    void EmptyStack()
    {
        // Count is captured first because popping shrinks it. Looping on UIstack.Count directly
        // would stop halfway: with 4 panels, the check fails at i=2 when Count is 2, leaving 2
        // panels.
        int length = UIstack.Count;

        for (int i = 0; i < length; i++)
        {
            UIstack.Peek().SetActive(false);
            UIstack.Pop();
        }
    }

    public void TwitterShare()
    {
        // Title and link are URL-escaped so spaces or ampersands in them cannot break the query
        // string.
        Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(ShareTitle) + "&url=" + WWW.EscapeURL(ShareLink));
    }

    public void FBShare()
    {

        // When the player is not logged in, login is requested first and the share runs in the
        // login callback whatever the result, a cancelled login included.
        if (FB.IsLoggedIn)
        {
            FB.ShareLink(contentURL: new Uri(ShareLink), contentTitle: ShareTitle, contentDescription: ShareMessage, callback: null);
        }
        else
        {
            List<string> permissions = new List<string>();
            permissions.Add("public_profile");
            permissions.Add("email");
            permissions.Add("user_friends");

            FB.LogInWithReadPermissions(permissions, result => {
                FB.ShareLink(contentURL: new Uri(ShareLink), contentTitle: ShareTitle, contentDescription: ShareMessage, callback: null);
            });
        }
    }

    #endregion

    #region FB methods

    /// <summary>
    /// FB.Init calls this when it finishes; it only logs whether the SDK came up.
    /// </summary>
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            Debug.Log("Facebook Initialized");
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// The SDK calls this when its UI covers or uncovers the app; it only logs, whatever the flag's
    /// value.
    /// </summary>
    private void OnHideUnity(bool isUnityShown)
    {
        Debug.Log("On Hide Unity");
    }



    #endregion
}
