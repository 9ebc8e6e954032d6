/*
 * Runs one seat's profile widget: name, chips, mute icon and picture. While enabled it listens to
 * the static MultiplayerManager.SetPlayerAsDisconnected event and dims itself when the index
 * matches photonID. AI seats take their sprite once from CentralVariables.GetAI_PlayerSprites,
 * keyed by the shown name. Human seats run a polling loop that refills the picture from a URL, or
 * from the default resource, whenever the sprite is empty. SetProfilePicture replaces any running
 * loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;

public class UI_Profile : MonoBehaviour
{
    public bool is_AI_player;
    public bool isMuted;
    public Text textName;    
    public string playerchatID;
    public Text textChips;
    public Image profileImage;
    public Image turnIndicationImage;
    public GameObject TapToGetTimeObject;
    public Image DealerIndicationImage;
    public Image smallestCardImage;
    public GameObject messagePanel;
    public GameObject ExchangeMessagePanel;    
    public GameObject EmojiPanel;
    public TextMeshProUGUI message;
    public TextMeshProUGUI ExchangeMessage;
    public TextMeshProUGUI Emojimessage;

    public GameObject MuteIcon;
    public Sprite MuteSprite;
    public Sprite UnMuteSprite;
    /// <summary>
    /// Set false by PermanentMutePlayer(true); while false, TogglePlayerMute changes nothing.
    /// </summary>
    private bool canManuallyMute = true;

    public Transform greenPos;
    public Transform yellowPos;
    
    public GameObject profilePanel;

    public CanvasGroup canvasGroup;

    public Text PlayerTurn;
    public int photonID;
    public Image spectatorImage;
    public bool isSpectator;
    /// <summary>
    /// Handle of the human picture loop, kept so the next SetProfilePicture can stop it; the AI
    /// load started in Start is not stored here.
    /// </summary>
    private Coroutine loadImageRoutine;
    #region Unity Functions
    /// <summary>
    /// canvasGroup is fetched from the children here, replacing any value set in the Inspector.
    /// </summary>
    private void Start()
    {        
        if(is_AI_player)
        {
            StartCoroutine(LoadImage(string.Empty));
        }

        canvasGroup = GetComponentInChildren<CanvasGroup>();
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled or destroyed widget
        // does not stay on the static event.
        MultiplayerManager.SetPlayerAsDisconnected += SetDisconnectedMessage;

    }


    private void OnDisable()
    {
        MultiplayerManager.SetPlayerAsDisconnected -= SetDisconnectedMessage;
    }
    #endregion
    /// <summary>
    /// Re-fetches canvasGroup and changes nothing if none is found. On a match it halves alpha,
    /// blocks input, sets chips to "0" and hides both position markers.
    /// </summary>
    public void SetDisconnectedMessage(PhotonPlayer DisconnectedPlayer, int _playerIndex)
    {
        if(photonID == _playerIndex)
        {
            canvasGroup = GetComponentInChildren<CanvasGroup>();
            if (canvasGroup != null)
            {
                Debug.LogError("Blurring Disconnected Player With Index :> " + _playerIndex);
                canvasGroup.interactable = false;
                canvasGroup.alpha = 0.5f;
                textChips.text = "0";
                greenPos.gameObject.SetActive(false);
                yellowPos.gameObject.SetActive(false);
            }
        }
        
    }

    /// <summary>
    /// Replaces the earlier loading loop, and clears the sprite so the new address is loaded.
    /// </summary>
    public void SetProfilePicture(string url)
    {
        if (loadImageRoutine != null) StopCoroutine(loadImageRoutine);
        profileImage.sprite = null;
        loadImageRoutine = StartCoroutine(LoadImage(url));
    }

    /// <summary>
    /// true locks the icon on the mute sprite and blocks toggling; false unlocks and shows the
    /// unmute sprite. isMuted keeps its value in both cases.
    /// </summary>
    public void PermanentMutePlayer(bool val)
    {
        if (MuteIcon == null)
        {
            return;
        }

        if(val)
        {
            canManuallyMute = false;
            MuteIcon.GetComponent<Image>().sprite = MuteSprite;
        }
        else
        {
            canManuallyMute = true;
            MuteIcon.GetComponent<Image>().sprite = UnMuteSprite;
        }
    }

    /// <summary>
    /// Flips isMuted and its sprite only when the icon exists and no permanent mute is set.
    /// </summary>
    public void TogglePlayerMute()
    {
        if (MuteIcon == null)
        {
            return;
        }

        if (canManuallyMute)
        {
            isMuted = !isMuted;

            if (isMuted)
            {
                MuteIcon.GetComponent<Image>().sprite = MuteSprite;
            }
            else
            {
                MuteIcon.GetComponent<Image>().sprite = UnMuteSprite;
            }

        }
    }

    IEnumerator LoadImage(string url)
    {

        // Yields one frame before reading textName or the sprite.
        yield return null;


        // A single lookup with no retry: an unknown name leaves the sprite unchanged, but the
        // color still becomes white.
        if(is_AI_player)
        {
            if(CentralVariables.GetAI_PlayerSprites().ContainsKey(textName.text))
            {
                Debug.Log(textName.text);
                profileImage.sprite = CentralVariables.GetAI_PlayerSprites()[textName.text];               
            }
            profileImage.color = Color.white;
        }
        else
        {
            // Loops until the object goes or SetProfilePicture replaces it: every 3 seconds it
            // refills profileImage only if its sprite has been cleared.
            while (true)
            {
                if (profileImage.sprite == null)
                {
                    // An empty url loads the "ProfilePic" texture from Resources.
                    if (url.Equals(string.Empty))
                    {
                        Texture2D tex = Resources.Load("ProfilePic", typeof(Texture2D)) as Texture2D;

                        var rec = new Rect(0, 0, tex.width, tex.height);
                        profileImage.sprite = Sprite.Create(tex, rec, new Vector2(0.5f, 0.5f), 100);
                        profileImage.color = Color.white;
                    }
                    else
                    {
                        WWW www = new WWW(url);

                        while (!www.isDone)
                            yield return null;
                        // A failed download leaves the sprite empty, so the next pass tries again.
                        if (www.error == null)
                        {
                            // Each read of www.texture makes a new texture, so it is read once.
                            Texture2D tex = www.texture;
                            var rec = new Rect(0, 0, tex.width, tex.height);
                            profileImage.sprite = Sprite.Create(tex, rec, new Vector2(0.5f, 0.5f), 100);
                            profileImage.color = Color.white;
                        }
                        www.Dispose();
                    }
                }

                // The wait comes after each pass, so the first load starts at once.
                yield return new WaitForSeconds(3);
            }
            
        }
    }
}
