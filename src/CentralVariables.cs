/*
 * Keeps the game's shared state in static fields that any script reads and writes directly, so
 * values set in one scene stay visible in the next. Settings and player statistics that must
 * survive restarts are static properties backed by PlayerPrefs, read and written on every access,
 * with bools kept as 1 or 0. Pending Facebook app requests live in a list that is loaded from and
 * saved to one PlayerPrefs key as JSON. Helper methods turn card lists into strings and back, sort
 * cards by CardsValue.GetValueOfCard, order players by turn, and lazily build the AI player names
 * and then their sprites.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class CentralVariables
{
    #region public enum
    public enum Connections { None, P2P, Internet }
    public enum Screen
    {
        MULTIPLAYER,
        ONLINE,
        LAN,
        HOST,
        JOIN,
        JOINED,
        GAMEPLAY,
        DEAL,
        ROUNDFINISH,
        GAMEFINISH,
        WAITINGFORPLAYERS,
        WINLOSE,
        WAITFORDEAL,
        ASKFOREXCHANGE,
        MultiplayerOprtion,
        CREATEPRIVATEROOM,
        JOINPRIVATEROOM
    }
    #endregion

    public static int INITIAL_CHIPS_COUNT = 36;//HardCoding
    public static string PHOTON_VERSION = "1.1";
    public static bool I_WAS_MASTER = false;
    public static bool QUICKMATCH = false;
    //For AI
    public static int NUMBER_OF_PLAYERS_SINGLEPLAYER = 0;
    public static bool IS_SECONDLAST_CARD_AI = false;
    public static int PROBABILITY_FOR_EXCHANGE = 0;
    public static bool IS_AI_PLAYED_MULTIPLE_CARDS = false;
    public static bool IS_AI_EXCHANGING = false;
    public static bool IS_PLAYERS_TURN = false;
    public static bool MULTIPLE_SMALLEST = false;
    public static bool IS_FIRST_TURN = true;
    public static bool IS_PLAYER_LOSER = false;
    public static bool CAN_ADD_MULTIPLE = true;
    public static bool IS_FORCE_QUIT = true;
    public static int selectedCardsCounter = 0;
    public static int PREV_HIGHEST_CARD = 0;
    public static int NEW_HIGHEST_CARD = -1;
    //FACEBOOK DEEPLINKING
    public static bool IS_ROOM_CREATED_VIA_FACEBOOK = false;
    public static bool CAME_FROM_DEEPLINKING;
    public static string ROOM_NAME_FROM_FACEBOOK;
    public static bool IS_INVITING_FRIENDS;

    //AI
    public static List<string> AI_PlayerNames;
    public static Dictionary<string, Sprite> AI_PlayerSprites;

    //PLEASEWAIT

    public static bool IS_PLAYAGAIN_CLICKED = false;

    public static bool SELF_DISCONNECTED;
    public static bool IS_MASTERDISCONNECTED_BEFORE_PLAYAGAIN = false;

    //ROOM SETTINGS
    public static int MAX_PLAYERS = 0;
    public static string ROOM_NAME = string.Empty;

    public static List<string> PLAYERS_CAN_REJOIN = new List<string>();

    public static bool IS_ALREADY_IN_ROOM = false;

    public static bool IS_AUTO_CONNECT = false;
    public static bool IS_MANUAL_CONNECT = false;
    public static bool IS_FB_LOBBY = false;
    public static float TIMEOUT_DELAY = 28f;//Should me lower than Master Timeout

    public static bool IS_MASTERCLIENT_DISCONNECTED = false;
    public static bool IS_SPECTATOR_LEFT = false;
    public static string SERVER_IP = string.Empty;

    public static bool FIRSTLAUNCHED;
    public static List<int> HIGHEST_CARDS_PLAYED = new List<int>();
    public static bool IS_GAME_END = true;
    public static bool IS_PLAY_BUTTON_PRESSED = false;
    public static bool IS_RESTARTING_GAME = false;
    public static bool IS_CARDS_DEALT = false;
    public static List<int> CARDS_TRACK = new List<int>();
    public static int CARDS_COUNT_FOR_MASTER = 0;
    public static bool IS_CUSTOM_CARDS = false;

    public static bool IS_PLAYER_CONNECTED = false;
    public static bool IS_EXCHANGING_FINISHED = false;
    public static bool IS_GAME_STARTED = false;
    public static bool IS_MULTIPLAYER = true;
    public static bool IS_BG_MUSIC_ON = true;

    public static bool IS_SFX_ON = true;
    public static List<int> SELECTED_CARDS = new List<int>();

    public static bool IS_GAME_RUNNING = true;
    public static int NUMBER_OF_PLAYERS = 0;
    public static bool IS_SELECTION_FOR_EXCHANGE = true;
    public static int NUMBER_OF_CARDS_TO_EXCHANGE = 0;
    public static int NUMBER_OF_CARDS_TO_PLAY = 0;
    public static int PLAYERS_REMAINING = 0;
    public static List<int> CARDS_PLAYED = new List<int>();
    public static int HAND_LOSER_CARD_VALUE = 0;
    public static int TOTAL_CARDS_DEALT = 0;

    public static int CARDS_PLAYING = 0;

    public static bool IS_LAST_HAND = false;

    //Status
    public static bool IS_FIRST_GAME = true;
    public static bool IS_NEW_GAME = true;
    public static bool IS_TIMED_OUT = true;

    public static List<int> H_CARDS = new List<int>();
    public static bool PREV_CARD = false;
    public static bool SWAP_HIGHEST_CARD_POSITION = false;
    public static bool IS_HAND_PLAYED = false;
    public static bool IS_REDEAL = false;
    public static bool ASK_FOR_REDEAL = false;
    public static bool IS_REDEAL_MULTIPLAYER_SETTING;
    public static bool IS_SMALLESTCARDS_PLAYED = false;
    public static Connections CONNECTION_TYPE;

    public static int PING_LIMIT = 350;
    public static bool isVibrationAllowed = false;
    /// <summary>
    /// Static initializers run once per application, so until it is reassigned this holds the
    /// moment the class was first used, not the time of a button press.
    /// </summary>
    public static DateTime PlayAgainPressedTime = DateTime.Now;

    public CentralVariables()
    {
    }

    /// <summary>
    /// Reads the JSON list that SaveFacebookAppRequests writes under the same key, using an empty
    /// string when the key is missing, and replaces FacebookAppRequests with the result.
    /// </summary>
    public static void GetFacebookAppRequests()
    {
        string SavedRequests = PlayerPrefs.GetString("FacebookAppRequests", string.Empty);
        Debug.Log("DEEPLINKING: SavedRequests: " + SavedRequests);
        List<string> Requests = JsonConvert.DeserializeObject<List<string>>(SavedRequests);
        // A null result from Json.NET falls back to an empty list, so callers can add to
        // FacebookAppRequests right after this method without a null check.
        if (Requests == null)
        {
            Debug.Log("DEEPLINKING:Null List: ");
            Requests = new List<string>();
        }
        FacebookAppRequests = Requests;
    }
    /// <summary>
    /// Writes the whole current list over the previous value; a null FacebookAppRequests is stored
    /// as JSON null, which GetFacebookAppRequests later turns into an empty list.
    /// </summary>
    public static void SaveFacebookAppRequests()
    {

        Debug.Log("DEEPLINKING: request was now saved");
        string Requests = JsonConvert.SerializeObject(FacebookAppRequests);
        Debug.Log("DEEPLINKING: request was now saved: " + Requests);
        PlayerPrefs.SetString("FacebookAppRequests", Requests);
    }

    /// <summary>
    /// Stays null until GetFacebookAppRequests runs or another script assigns it.
    /// </summary>
    public static List<string> FacebookAppRequests;

    

    #region PlayerStats
    /// <summary>
    /// The properties from here on read PlayerPrefs on every get and write on every set, so nothing
    /// is cached in memory; for bools a missing key reads as false, and none of these setters call
    /// PlayerPrefs.Save.
    /// </summary>
    public static bool PLAYER_LOGGED_IN
    {
        get
        {
            return PlayerPrefs.GetInt("PLAYER_LOGGED_IN", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("PLAYER_LOGGED_IN", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Each get deserializes afresh and returns a new PlayerStats object, so a field changed on the
    /// returned object is not stored; read it, change it, then assign the whole object back to
    /// persist it.
    /// </summary>
    public static PlayerStats PLAYER_DATA
    {
        get
        {
            return JsonConvert.DeserializeObject<PlayerStats>(PlayerPrefs.GetString("PLAYER_DATA", string.Empty));
        }
        set
        {
            PlayerPrefs.SetString("PLAYER_DATA", JsonConvert.SerializeObject(value));
        }
    }


    public static bool IS_REDEAL_MULTIPLAYER
    {
        get
        {
            return PlayerPrefs.GetInt("IS_REDEAL_MULTIPLAYER", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("IS_REDEAL_MULTIPLAYER", value ? 1 : 0);
        }
    }
    /// <summary>
    /// Unlike the int counters, a missing name key gives Unity's default empty string.
    /// </summary>
    public static string PLAYERS_NICK
    {
        get
        {
            return PlayerPrefs.GetString(PLAYER_NAME_KEY);
        }
        set
        {
            PlayerPrefs.SetString(PLAYER_NAME_KEY, value);
        }
    }

    /// <summary>
    /// Counters read 0 when never saved; an increment such as TOTAL_GAMES_PLAYED++ reads
    /// PlayerPrefs, adds one and writes the result back, so 4 becomes 5.
    /// </summary>
    public static int TOTAL_GAMES_PLAYED
    {
        get
        {
            return PlayerPrefs.GetInt(TOTAL_GAMES_PLAYED_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(TOTAL_GAMES_PLAYED_KEY, value);
        }
    }


    public static int TOTAL_TIES
    {
        get
        {

            return PlayerPrefs.GetInt(TOTAL_TIES_KEY, 0);

        }
        set
        {
            PlayerPrefs.SetInt(TOTAL_TIES_KEY, value);
        }
    }


    public static int TOTAL_HANDS_PLAYED
    {
        get
        {
            return PlayerPrefs.GetInt(TOTAL_HANDS_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(TOTAL_HANDS_KEY, value);
        }
    }

    public static int GAMES_WON_SINGLE
    {
        get
        {
            return PlayerPrefs.GetInt(GAMES_WON_SINGLE_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(GAMES_WON_SINGLE_KEY, value);
        }
    }

    public static int GAMES_WON_MULTI
    {
        get
        {
            return PlayerPrefs.GetInt(GAMES_WON_MULTI_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(GAMES_WON_MULTI_KEY, value);
        }
    }

    public static int TIMES_PICKLED
    {
        get
        {
            return PlayerPrefs.GetInt(TIMES_PICKLED_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(TIMES_PICKLED_KEY, value);
        }
    }

    public static int TIMES_GOT_PICKLED
    {
        get
        {
            return PlayerPrefs.GetInt(TIMES_GOT_PICKLED_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(TIMES_GOT_PICKLED_KEY, value);
        }
    }

    public static int GAMES_LOST_SINGLE
    {
        get
        {
            return PlayerPrefs.GetInt(GAMES_LOST_SINGLE_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(GAMES_LOST_SINGLE_KEY, value);
        }
    }
    public static int GAMES_LOST_MULTI
    {
        get
        {
            return PlayerPrefs.GetInt(GAMES_LOST_MULTI_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(GAMES_LOST_MULTI_KEY, value);
        }
    }
    public static int ONE_CHIP_WIN
    {
        get
        {
            return PlayerPrefs.GetInt(ONE_CHIP_WIN_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(ONE_CHIP_WIN_KEY, value);
        }
    }
    public static int ALL_CHIPS_WIN
    {
        get
        {
            return PlayerPrefs.GetInt(ALL_CHIPS_WIN_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(ALL_CHIPS_WIN_KEY, value);
        }
    }
    /// <summary>
    /// These strings are the PlayerPrefs keys behind the properties above; renaming one makes
    /// earlier saved values unreachable, and the property then reads its default again.
    /// </summary>
    public const string PLAYER_NAME_KEY = "player_";
    public const string TOTAL_GAMES_PLAYED_KEY = "total_games_played";
    public const string TOTAL_TIES_KEY = "total_ties_played";
    public const string TOTAL_HANDS_KEY = "total_hands_played";
    public const string GAMES_WON_SINGLE_KEY = "total_games_won_single";
    public const string GAMES_WON_MULTI_KEY = "total_games_won_multi";
    public const string TIMES_PICKLED_KEY = "TIMES_PICKLED_KEY";
    public const string TIMES_GOT_PICKLED_KEY = "TIMES_GOT_PICKLED_KEY";
    public const string GAMES_LOST_SINGLE_KEY = "total_games_lost_single";
    public const string GAMES_LOST_MULTI_KEY = "total_games_lost_multi";
    public const string ONE_CHIP_WIN_KEY = "one_chip_win";
    public const string ALL_CHIPS_WIN_KEY = "all_chips_win";

    public static int TOTAL_NUMBER_OF_PLAYERS;
    #endregion


    /// <summary>
    /// This is the only instance member; every other piece of state here is static and shared by
    /// all code.
    /// </summary>
    public Screen currentScreen;

    /// <summary>
    /// OrderBy builds a new list sorted ascending by playerTurn that keeps the relative order of
    /// equal turns, and assigns it to the object that was passed in, so the caller's object changes
    /// as well as being returned; turns 2,0,1 become 0,1,2.
    /// </summary>
    public static AllPlayersInfo SortAllPlayersInfo(AllPlayersInfo _info)
    {
        _info.AllPlayersList = _info.AllPlayersList.OrderBy(x => x.playerTurn).ToList();
        return _info;
    }

    /// <summary>
    /// A missing key means false, so redeal is off until a value is saved.
    /// </summary>
    public static bool ALLOW_REDEAL
    {
        get
        {
            return PlayerPrefs.GetInt("ALLOW_REDEAL", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("ALLOW_REDEAL", value ? 1 : 0);
        }
    }

    public static bool ALLOW_OUTBURST
    {
        get
        {
            // Writing 1 when the key is absent makes the first read true, so outbursts start
            // enabled, unlike the other flags, which default to false.
            if (!PlayerPrefs.HasKey("ALLOW_OUTBURST"))
            {
                PlayerPrefs.SetInt("ALLOW_OUTBURST", 1);
            }
            return PlayerPrefs.GetInt("ALLOW_OUTBURST", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("ALLOW_OUTBURST", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Turns each int into its decimal text at the same index, so [12, 5] becomes ["12", "5"];
    /// StringToList reverses this.
    /// </summary>
    public static string[] ListToString(List<int> _list)
    {
        string[] m_list = new string[_list.Count];
        for (int i = 0; i < _list.Count; i++)
        {
            m_list[i] = _list[i].ToString();
        }
        return m_list;
    }
    public static List<int> StringToList(string[] _str)
    {
        List<int> m_list = new List<int>();
        int num = 0;
        for (int i = 0; i < _str.Length; i++)
        {
            // Entries that are not valid ints are skipped rather than failing, so ["4", "x", "7"]
            // gives [4, 7], and the result can be shorter than the input.
            if (int.TryParse(_str[i], out num))
            {
                m_list.Add(num);
            }
        }
        return m_list;
    }

    /// <summary>
    /// Sorts the given list in place by card value, highest first, and returns that same list; it
    /// runs Count passes of Count-1 neighbour comparisons, so card values 3,1,2 end as 3,2,1.
    /// </summary>
    public static List<int> BubbleSort(List<int> Cards)
    {
        int temp = 0;
        for (int write = 0; write < Cards.Count; write++)
        {
            for (int sort = 0; sort < Cards.Count - 1; sort++)
            {
                // A swap happens only when the left value is strictly lower, so cards of equal
                // value keep their order.
                if (CardsValue.GetValueOfCard(Cards[sort]) < CardsValue.GetValueOfCard(Cards[sort + 1]))
                {
                    temp = Cards[sort + 1];
                    Cards[sort + 1] = Cards[sort];
                    Cards[sort] = temp;
                }
            }
        }
        return Cards;
    }

    /// <summary>
    /// Uses the same in-place passes as BubbleSort but puts the lowest value first, so card values
    /// 3,1,2 end as 1,2,3.
    /// </summary>
    public static List<int> BubbleSortA(List<int> Cards)
    {
        int temp = 0;
        for (int write = 0; write < Cards.Count; write++)
        {
            for (int sort = 0; sort < Cards.Count - 1; sort++)
            {
                // The >= test also swaps cards of equal value, so their relative order can change
                // between passes.
                if (CardsValue.GetValueOfCard(Cards[sort]) >= CardsValue.GetValueOfCard(Cards[sort + 1]))
                {
                    temp = Cards[sort + 1];
                    Cards[sort + 1] = Cards[sort];
                    Cards[sort] = temp;
                }
            }
        }
        return Cards;
    }

    #region GetAllAI_Names

    /// <summary>
    /// Builds the fixed list of sixteen AI names on the first call and returns the same list
    /// afterwards, so changes made by callers persist in it.
    /// </summary>
    public static List<string> GetAI_PlayerNames()
    {
        if (AI_PlayerNames == null)
        {
            AI_PlayerNames = new List<string>();
            AI_PlayerNames.Add("Glenn the Gregarious");
            AI_PlayerNames.Add("Lady H");
            AI_PlayerNames.Add("Taz");
            AI_PlayerNames.Add("Mainerd the Master");
            AI_PlayerNames.Add("Blake the Bruiser");
            AI_PlayerNames.Add("Ben the Bear");
            AI_PlayerNames.Add("Sophia the Schnick");
            AI_PlayerNames.Add("Brass Knuckles Brendan");
            AI_PlayerNames.Add("Ankou");
            AI_PlayerNames.Add("Lizzie Lizzard");
            AI_PlayerNames.Add("Bodacious Brody");
            AI_PlayerNames.Add("Cathode Ray Tube");
            AI_PlayerNames.Add("Amelia the Menace");
            AI_PlayerNames.Add("Chill'n Chase");
            AI_PlayerNames.Add("Dino Delicious");
            AI_PlayerNames.Add("Fry'n Ryan");
        }
        return AI_PlayerNames;
    }
    #endregion

    #region GetAllAI_Sprites

    /// <summary>
    /// Call GetAI_PlayerNames first, because the loop reads AI_PlayerNames directly and does not
    /// build it.
    /// </summary>
    public static Dictionary<string, Sprite> GetAI_PlayerSprites()
    {
        // The dictionary is built once; later calls return the cached dictionary even if the name
        // list has changed since.
        if (AI_PlayerSprites == null)
        {
            AI_PlayerSprites = new Dictionary<string, Sprite>();
            foreach (string s in AI_PlayerNames)
            {
                // Each sprite is loaded by name from AI_PlayerSprites in a Resources folder; a
                // missing asset is stored as a null value, and two equal names would make Add
                // throw.
                AI_PlayerSprites.Add(s, Resources.Load<Sprite>("AI_PlayerSprites/" + s));
            }
        }
        return AI_PlayerSprites;
    }

    #endregion
}
