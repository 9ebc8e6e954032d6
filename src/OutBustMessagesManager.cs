/*
 * Loads two lists of canned chat lines from PlayerPrefs, stored as JSON, and wires them to the UI
 * on Start. In editor mode each input field edits one entry of its list, and every change is saved
 * straight back. Otherwise each button sends its line or smiley. In single player the pick shows
 * in a local bubble. Otherwise InGameInvitesManaget sends it as an outburst while in a Photon
 * room, or as a chat message outside one. The panel then hides itself. SMILEYS is never loaded or
 * saved here; its entries come from the component's serialized values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OutBustMessagesManager : MonoBehaviour
{
    /// <summary>
    /// Chooses between showing a pick in the local bubbles and sending it through
    /// InGameInvitesManaget.
    /// </summary>
    public bool isSinglePlayer;

    [Header("items for single player")]
    public GameObject MessageBubble;
    public TextMeshProUGUI MessageText;
    public GameObject EmojiBubble;
    public TextMeshProUGUI EmojiText;
    public GameObject[] Emojis;

    [Space]
    public bool IsMessagesEditor;
    /// <summary>
    /// Both word lists are replaced from PlayerPrefs in Start, so values set on the component
    /// before then don't survive.
    /// </summary>
    public List<string> NICE_WORDS;
    public List<string> NOT_NICE_WORDS;
    /// <summary>
    /// Entry i is the text for SmileysButtons[i] and, in single player, pairs with Emojis[i].
    /// </summary>
    public List<string> SMILEYS;
    /// <summary>
    /// Field i edits NICE_WORDS[i]; the list needs at least as many entries as there are fields for
    /// the initial fill.
    /// </summary>
    public List<TMP_InputField> NiceWordsInputfields;
    public List<TMP_InputField> NotNiceWordsInputfields;

    public List<Button> NiceWordsButtons;
    public List<Button> NotNiceWordsButtons;
    public List<Button> SmileysButtons;

  

    private void Start()
    {
        NICE_WORDS = GetWords(true);
        NOT_NICE_WORDS = GetWords(false);

        if (IsMessagesEditor)
        {
            // index serves only the initial fill; the listener finds its slot at event time with
            // IndexOf, so each field should appear once in the list.
            int index = 0;
            foreach (TMP_InputField nicewordInputField in NiceWordsInputfields)
            {
                nicewordInputField.onValueChanged.AddListener(
                    message =>
                {
                    NICE_WORDS[NiceWordsInputfields.IndexOf(nicewordInputField)] = message;
                    // Each change saves the whole list, so edits persist keystroke by keystroke.
                    SetWords(NICE_WORDS, true);
                });
                nicewordInputField.text = NICE_WORDS[index];
                index++;
            }

            index = 0;
            foreach (TMP_InputField notNicewordInputField in NotNiceWordsInputfields)
            {
                notNicewordInputField.onValueChanged.AddListener(
                   message =>
                   {
                       NOT_NICE_WORDS[NotNiceWordsInputfields.IndexOf(notNicewordInputField)] = message;
                       SetWords(NOT_NICE_WORDS, false);
                   });

                notNicewordInputField.text = NOT_NICE_WORDS[index];
                index++;
            }
        }
        else
        {
            // Button i sends entry i of its list, and its legacy Text child shows that entry.
            int index = 0;
            foreach (Button niceWordButton in NiceWordsButtons)
            {
                niceWordButton.onClick.AddListener(
                    () =>
                    {

                        if (isSinglePlayer)
                        {
                            MessageBubble.SetActive(false);
                            // Turning the bubble off first makes SetActive(true) raise OnEnable
                            // again even when it is already showing, so enable-driven effects
                            // restart.
                            MessageBubble.SetActive(true);
                            MessageText.text = NICE_WORDS[NiceWordsButtons.IndexOf(niceWordButton)];
                        }
                        else
                        {
                            // A non-null room means the player is inside a Photon room, where the
                            // line goes out as an outburst; outside one it goes as a chat message.
                            if(PhotonNetwork.room != null)
                            {
                                InGameInvitesManaget.Instance.SendOutburst(NICE_WORDS[NiceWordsButtons.IndexOf(niceWordButton)]);
                            }
                            else
                            {
                                InGameInvitesManaget.Instance.SendChatMessage(NICE_WORDS[NiceWordsButtons.IndexOf(niceWordButton)]);
                            }
                        }
                        // The panel closes after every pick, in either mode.
                        gameObject.SetActive(false);
                    });
                niceWordButton.GetComponentInChildren<Text>().text = NICE_WORDS[index];
                index++;
            }

            index = 0;
            foreach (Button notNiceWordButton in NotNiceWordsButtons)
            {
                notNiceWordButton.onClick.AddListener(
                    () =>
                    {

                        if (isSinglePlayer)
                        {
                            MessageBubble.SetActive(false);
                            MessageBubble.SetActive(true);
                            MessageText.text = NOT_NICE_WORDS[NotNiceWordsButtons.IndexOf(notNiceWordButton)];
                        }
                        else
                        {
                            if (PhotonNetwork.room != null)
                            {
                                InGameInvitesManaget.Instance.SendOutburst(NOT_NICE_WORDS[NotNiceWordsButtons.IndexOf(notNiceWordButton)]);
                            }
                            else
                            {
                                InGameInvitesManaget.Instance.SendChatMessage(NOT_NICE_WORDS[NotNiceWordsButtons.IndexOf(notNiceWordButton)]);
                            }
                        }
                        gameObject.SetActive(false);
                    });
                notNiceWordButton.GetComponentInChildren<Text>().text = NOT_NICE_WORDS[index];
                index++;
            }

            index = 0;
            foreach (Button SmileyButton in SmileysButtons)
            {
                SmileyButton.onClick.AddListener(
                    () =>
                    {

                        if (isSinglePlayer)
                        {
                            EmojiBubble.SetActive(false);
                            EmojiBubble.SetActive(true);
                            EmojiText.text = SMILEYS[SmileysButtons.IndexOf(SmileyButton)];
                            // All emoji objects are hidden before the one at this button's index
                            // is shown, so Emojis needs an entry for every smiley button.
                            foreach (GameObject EmojiGameObject in Emojis)
                            {
                                EmojiGameObject.SetActive(false);
                            }
                            Emojis[SmileysButtons.IndexOf(SmileyButton)].SetActive(true);
                        }
                        else
                        {
                            if (PhotonNetwork.room != null)
                            {
                                // The smiley is tagged with its 1-based button position, e.g. the
                                // third button with SMILEYS[2] = "x" sends "<Emogi3>x".
                                InGameInvitesManaget.Instance.SendOutburst("<Emogi" + (SmileysButtons.IndexOf(SmileyButton) + 1) + ">" + SMILEYS[SmileysButtons.IndexOf(SmileyButton)]);
                            }
                            else
                            {
                                InGameInvitesManaget.Instance.SendChatMessage("<Emogi" + (SmileysButtons.IndexOf(SmileyButton) + 1) + ">" + SMILEYS[SmileysButtons.IndexOf(SmileyButton)]);
                            }
                        }
                        gameObject.SetActive(false);
                    });
                SmileyButton.GetComponentInChildren<Text>().text = SMILEYS[index];
                index++;
            }
        }

    }

    /// <summary>
    /// Returns the stored list for the chosen key, deserialized from JSON. When the key is missing
    /// or empty, it builds the ten defaults for that kind, saves them at once so later runs read
    /// JSON, and returns them. A stored list is used as is, whatever its length.
    /// </summary>
    private List<string> GetWords(bool nice)
    {
        if (nice)
        {
            List<string> MessageWords = new List<string>();
            string Messages = PlayerPrefs.GetString("NICE_WORDS", string.Empty);
            if (Messages.Equals(string.Empty))
            {
                MessageWords.Add("Nice play");
                MessageWords.Add("Nice game, thanks");
                MessageWords.Add("Whew, dodged a bullet");
                MessageWords.Add("I got run out, see ya!");
                MessageWords.Add("Ready, here it comes!");
                MessageWords.Add("Lol, you got run out!");
                MessageWords.Add("Caught a break...");
                MessageWords.Add("Boom!");
                MessageWords.Add("lol, you got run out!");
                MessageWords.Add("Play again? You host");

                SetWords(MessageWords, true);

                return MessageWords;
            }
            else
            {
                return JsonConvert.DeserializeObject<List<string>>(Messages);
            }
        }
        else
        {

            List<string> MessageWords = new List<string>();
            string Messages = PlayerPrefs.GetString("NOT_NICE_WORDS", string.Empty);
            if (Messages.Equals(string.Empty))
            {
                MessageWords.Add("Stick’n like a chicken.");
                MessageWords.Add("How ‘bout...Da Jokers!");
                MessageWords.Add("My high < your low - I’m safe.");
                MessageWords.Add("#@$% me!");
                MessageWords.Add("You suck! Nicely done.");
                MessageWords.Add("PICKLED! Gotcha!");
                MessageWords.Add("Nanna-Nanna-Nahna");
                MessageWords.Add("Show me some lows.");
                MessageWords.Add("Smells like someone died..bye.");
                MessageWords.Add("THAT sucks for me.");


                SetWords(MessageWords, false);

                return MessageWords;
            }
            else
            {
                return JsonConvert.DeserializeObject<List<string>>(Messages);
            }
        }
    }

    /// <summary>
    /// Overwrites the key for the chosen kind with the whole list as a JSON array; nothing is
    /// merged with the stored value.
    /// </summary>
    private void SetWords(List<string> Words, bool nice)
    {
        if (nice)
        {
            PlayerPrefs.SetString("NICE_WORDS", JsonConvert.SerializeObject(Words));
        }
        else
        {
            PlayerPrefs.SetString("NOT_NICE_WORDS", JsonConvert.SerializeObject(Words));
        }
    }
}
