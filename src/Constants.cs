/*
 * Declares the enumerations shared across the game: message kinds, nationalities, packet and
 * player command kinds, player data slots, a layered player state, player types, table object
 * identifiers, sound types, table sizes and unlock levels.
 */
namespace Billiards
{
    #region Message

    public enum Message
    {
        AIM,
        BALL_GROUP,
        CLIENT_SIGNED_IN,
        CLIENT_SIGNED_OUT,
        DETECT_CONTROLLER,
        END_OF_ANIMATION,
        FOUL,
        HITTING,
        MATCH_POINT,
        NETWORK_BUSY,
        POTTING,
        PRESS_BUTTON,
        QUIT,
        REQUEST_CHANGE_TURN,
        SESSIONS_FOUND,
        SHOOT,
        SHOT,
        START_ANIMATION,
        START_GAME,
        STOP_ANIMATION,
        UPDATE,
        ZOOM_IN,
        ZOOM_OUT
    }

    #endregion

    #region Nationality

    public enum Nationality
    {
        None,
        USA,
        UK,
        Canada,
        France,
        Italy,
        Germany,
        Japan,
        Sweden,
        Singapore,
        Spain,
        /// <summary>
        /// Count is 11 because None takes value 0 and is counted, so it equals the number of
        /// nationalities plus one.
        /// </summary>
        Count
    }

    #endregion

    #region PacketType

    public enum PacketType
    {
        CueCoord,
        ItemsConfiguration,
        Layout,
        PlayerResult,
        LayoutBall,
        Profile,
        RuleTurnStatus,
        Shot,
        ZoomFactor
    }

    #endregion

    #region PlayerCommand

    public enum PlayerCommand
    {
        Aim,
        Shoot,
        ResetCamera,
        UpdateCamera,
        UpdateHint,
        SetProfile,
        SetShot,
        SetCueCoord,
        SetZoomFactor,
        SetResult
    }

    #endregion

    #region PlayerDataType

    public enum PlayerDataType
    {
        Proxy,
        Profile,
        Result,
        Shot,
        Camera,
        HintBall,
        HintTarget,
        HintPath,
        CueCoord,
        ZoomFactor
    }

    #endregion

    #region PlayerState

    public enum PlayerState
    {
        /// <summary>
        /// Read these values one hex digit at a time: the lowest digit is 1 for TopState, the next
        /// digit tells LobbyState (1) from GameState (2), and the third gives OpenState (1),
        /// CloseState (2) or EightState (4). For example, CloseState 0x221 is GameState 0x21 with a
        /// 2 in the third digit.
        /// </summary>
        PseudoState         = 0x00,

        TopState            = 0x01,

        LobbyState          = 0x11,
        GameState           = 0x21,

        OpenState           = 0x121,
        CloseState          = 0x221,
        EightState          = 0x421,

        /// <summary>
        /// Each Level constant has a single 1 in one hex digit, from the second digit for Level1 up
        /// to the eighth for Level7.
        /// </summary>
        Level1              = 0x010,
        Level2              = 0x100,
        Level3              = 0x1000,
        Level4              = 0x10000,
        Level5              = 0x100000,
        Level6              = 0x1000000,
        Level7              = 0x10000000
    }

    #endregion

    #region PlayerType

    public enum PlayerType
    {
        Human,
        Computer,
        Network
    }

    #endregion

    #region ProxyID

    public enum ProxyID
    {
        /// <summary>
        /// WhiteBall is 0, so each BallN has the value N; pockets then take 16 to 21, cushions 22
        /// to 27, left jaws 28 to 33, right jaws 34 to 39, Bed 40 and None 41.
        /// </summary>
        WhiteBall,
        Ball1,
        Ball2,
        Ball3,
        Ball4,
        Ball5,
        Ball6,
        Ball7,
        Ball8,
        Ball9,
        Ball10,
        Ball11,
        Ball12,
        Ball13,
        Ball14,
        Ball15,

        Pocket1,
        Pocket2,
        Pocket3,
        Pocket4,
        Pocket5,
        Pocket6,

        Cushion1,
        Cushion2,
        Cushion3,
        Cushion4,
        Cushion5,
        Cushion6,

        Jaw1L,
        Jaw2L,
        Jaw3L,
        Jaw4L,
        Jaw5L,
        Jaw6L,
        Jaw1R,
        Jaw2R,
        Jaw3R,
        Jaw4R,
        Jaw5R,
        Jaw6R,

        Bed,

        None
    }

    #endregion

    #region SoundType

    public enum SoundType
    {
        Chalking,
        HittingBall,
        HittingCushion,
        HittingPocket,
        Shooting,
        /// <summary>
        /// Count is 5, the number of sound kinds above it.
        /// </summary>
        Count
    }

    #endregion

    #region TableSize

    public enum TableSize
    {
        SixFoot,
        SevenFoot,
        EightFoot,
        NineFoot,
        /// <summary>
        /// Count is 4, one past NineFoot.
        /// </summary>
        Count
    }

    #endregion

    #region UnlockLevel

    public enum UnlockLevel
    {
        /// <summary>
        /// Each member sets its value explicitly, so the values 2, 3, 5 and 8 leave gaps and do not
        /// follow declaration order.
        /// </summary>
        UnlockTable = 2,
        UnlockTableSize = 3,
        UnlockBalls = 5,
        MysteriousTheme = 8,
    }

    #endregion
}
