    /// <summary>
    /// Keys for shared room properties; every client must read and write the same strings, so
    /// renaming a value breaks sync between players.
    /// </summary>
    public class ROOM_PROPERTIES_STRING
    {

        public static string CURRENT_TURN = "CURRENT_TURN";
        public static string CURRENT_GAME_STATE = "CURRENT_GAME_STATE";

        public static string CURRENT_HAND_COUNT = "CURRENT_HAND_COUNT";

        /// <summary>
        /// The misspelled value is the key itself and must stay as it is to match what other
        /// clients send.
        /// </summary>
        public static string CURRENT_EXCHANGE_CARDS_COUNT = "CURRENT_EXCHANE_CATDS_COUNT";

        public static string DEALER_INDEX = "DEALER_INDEX";

        public static string NUMBER_OF_CARDS_DEALT = "NUMBER_OF_CARDS_DEALT";

        public static string NUMBER_OF_CARDS_TO_DEAL = "NUMBER_OF_CARDS_TO_DEAL";

        public static string CARDS_COUNT = "CARDS_COUNT";

        public static string NEW_DEALER = "NEW_DEALER";

        public static string Cards_Played_Till_Last_Round = "Cards_Played_Till_Last_Round";
    }

    /// <summary>
    /// Phase names stored under CURRENT_GAME_STATE; they compare as strings, so the spelling of
    /// DECIDING_EXCHANGE's value has to match exactly.
    /// </summary>
    public class GAME_STATE
    {
        public const string NOT_STARTED = "NOT_STARTED";
        public const string STARTED = "STARTED";

        public const string DECIDING_EXCHANGE = "DECIDING_EXCHNGE";
        public const string EXCHANGING = "EXCHANGING";
        public const string PLAYING_HAND = "PLAYING_HAND";
        public const string ENDED = "ENDED";
    }
