/*
 * Holds upper-case display text for game commands, messages, table objects, rules, sounds and menu
 * choices, with each category as a public static string array whose entries are chosen by
 * position. The arrays are not readonly, so any code can replace an array or one of its entries.
 * An index outside an array's length throws IndexOutOfRangeException.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Billiards
{
    #region Enums
    public static class EnumStrings
    {
        public static string[] GameCommand = new string[]
            {
              "CHANGE TURN",
              "CHANGE VIEW",
              "LEAVE SESSION",
              "PAUSE GAME",
              "RESUME GAME",
              "START GAME",
              "TAKE TURN",
              "TOGGLE GAME",
              "SET ITEMS CONFIGURATION",
              "SET LAYOUT",
              "SET RULE TURN STATUS",
              "GET RULE TURN STATUS",
              "SET LAYOUT BALL",
              "SET NETWORK PLAYER PROFILE",
              "SET WON"
            };

        /// <summary>
        /// Twenty-three entries, with NETWORK BUSY at index 9 and SESSIONS FOUND at 14. Some words
        /// recur across arrays at different positions: START GAME is 5 in GameCommand and 18 here,
        /// and SHOOT is 1 in PlayerCommand and 15 here.
        /// </summary>
        public static string[] Message = new string[]
            {
              "AIM",
              "BALL GROUP",
              "CLIENT SIGNED IN",
              "CLIENT SIGNED OUT",
              "DETECT CONTROLLER",
              "END OF ANIMATION",
              "FOUL",
              "HITTING",
              "MATCH POINT",
              "NETWORK BUSY",
              "POTTING",
              "PRESS BUTTON",
              "QUIT",
              "REQUEST CHANGE TURN",
              "SESSIONS FOUND",
              "SHOOT",
              "SHOT",
              "START ANIMATION",
              "START GAME",
              "STOP ANIMATION",
              "UPDATE",
              "ZOOM IN",
              "ZOOM OUT"
            };

        /// <summary>
        /// Ten entries, indexes 0 to 9, with AIM at 0 and SHOOT at 1.
        /// </summary>
        public static string[] PlayerCommand = new string[] 
            { 
              "AIM",
              "SHOOT",
              "RESET CAMERA",
              "UPDATE CAMERA",
              "UPDATE HINT",
              "SET PROFILE",
              "SET SHOT",
              "SET CUE COORD",
              "SET ZOOM FACTOR",
              "SET RESULT"
            };

        public static string[] AnimationState = new string[]
            { 
              "IDLE",
              "IN",
              "STAY",
              "OUT"
            };

        /// <summary>
        /// Laid out in fixed-size blocks: 0 is WHITEBALL and 1 to 15 match the ball numbers,
        /// pockets take 16 to 21, cushions 22 to 27, left jaws 28 to 33 and right jaws 34 to 39,
        /// followed by BED at 40 and NONE at 41. POCKET 3, for example, sits at 15 + 3 = 18.
        /// </summary>
        public static string[] ProxyID = new string[]
            {
              "WHITEBALL",
              "BALL 1",
              "BALL 2",
              "BALL 3",
              "BALL 4",
              "BALL 5",
              "BALL 6",
              "BALL 7",
              "BALL 8",
              "BALL 9",
              "BALL 10",
              "BALL 11",
              "BALL 12",
              "BALL 13",
              "BALL 14",
              "BALL 15",

              "POCKET 1",
              "POCKET 2",
              "POCKET 3",
              "POCKET 4",
              "POCKET 5",
              "POCKET 6",

              "CUSHION 1",
              "CUSHION 2",
              "CUSHION 3",
              "CUSHION 4",
              "CUSHION 5",
              "CUSHION 6",

              "JAW 1L",
              "JAW 2L",
              "JAW 3L",
              "JAW 4L",
              "JAW 5L",
              "JAW 6L",

              "JAW 1R",
              "JAW 2R",
              "JAW 3R",
              "JAW 4R",
              "JAW 5R",
              "JAW 6R",

              "BED",
              "NONE"
            };

        public static string[] BallGroup = new string[] 
            { 
              "OPEN",
              "SOLIDS",
              "STRIPES",
              "EIGHT"
            };

        /// <summary>
        /// The empty padding entries place FOUL at index 4 and LOSSMATCH at index 8. Indexes 0, 1,
        /// 2, 4 and 8 carry names, while 3, 5, 6 and 7 yield an empty string.
        /// </summary>
        public static string[] MatchStatusType = new string[]
            { 
              "NONE",
              "WONTURN",
              "WONMATCH",
              "", //padding
              "FOUL",
              "", //padding
              "", //padding
              "", //padding
              "LOSSMATCH"
            };

        public static string[] MatchStateType = new string[]
            {
              "BREAK",
              "TURN",
              "END"
            };

        public static string[] SoundType = new string[]
            {
              "CHALKING",
              "HITTINGBALL",
              "HITTINGCUSHION",
              "HITTINGPOCKET",
              "SHOOTING"
            };

        public static string[] PlayerType = new string[]
            { 
              "HUMAN",
              "COMPUTER",
              "NETWORK"
            };

        public static string[] GameRuleType = new string[]
            { 
              "EIGHTBALL",
              "NINEBALL",
              "SNOOKER"
            };

        /// <summary>
        /// The first four entries name amounts that are added and the last two name multipliers.
        /// </summary>
        public static string[] LuckyDrawItemName = new string[]
            {
              "+ 50",
              "+ 100",
              "+ 200",
              "+ 400",
              "X 2",
              "X 3"
            };

        /// <summary>
        /// Index 0 is 6 FOOT and each step adds a foot, so index 3 reads 9 FOOT.
        /// </summary>
        public static string[] TableSizeName = new string[]
            { 
              "6 FOOT",
              "7 FOOT",
              "8 FOOT",
              "9 FOOT"
            };

        public static string[] BallTypeName = new string[]
            {
              "SOLIDS/STRIPES",
              "YELLOW/RED"
            };

    }
    #endregion

}
