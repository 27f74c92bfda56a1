/*
 * Enumerations shared across the game. BilliardState is a flags enum whose nested states include
 * their parent's bits, and MatchStatusType combines statuses as bit flags. Members named Count or
 * ITEM_COUNT come last, so each one's value equals the number of members before it.
 */
using System;


namespace Billiards
{
    public enum AnimatableMode
    {
        Forward,
        Stay,
        Loop,
    }

    public enum AnimationState
    {
        Idle,
        /// <summary>
        /// BilliardBall's Selected uses In while a ball is selected and Idle otherwise.
        /// </summary>
        In,
        Stay,
        Out,
    }

    public enum BallGroup
    {
        Open,
        /// <summary>
        /// ChangeBallTextures treats Solids as balls 1 to 7 and every other value as stripes.
        /// </summary>
        Solids,
        Stripes,
        Eight,
        ITEM_COUNT,
    }

    public enum BallType
    {
        SolidAndStrip, // Normal colours.
        /// <summary>
        /// In this mode, BilliardBall.Draw gives object balls their flag textures.
        /// </summary>
        YellowAndRed,
        Count,
    }

    [Flags]
    public enum BilliardState
    {
        // Client-server related states
        PseudoState = 0x0,
        TopState = 0x1,

        // Client states
        TitleState = TopState | 0x10,
        LobbyState = TopState | 0x20,
        /// <summary>
        /// Each state ORs in its parent, so BreakState is 0x11141 and contains AimState 0x1141,
        /// PlayState 0x141, GameState 0x41 and TopState. Testing (state &amp; AimState) == AimState
        /// is therefore true for both BreakState and TurnState.
        /// </summary>
        GameState = TopState | 0x40,

        // Server states
        PlayState = GameState | 0x100,
        AimState = PlayState | 0x1000,
        BreakState = AimState | 0x10000,
        TurnState = AimState | 0x20000,
        PlaybackState = PlayState | 0x2000,
        EndState = GameState | 0x200,

        // Gameplay relevant states
        Level1 = TopState << 4,
        Level2 = Level1 << 4,
        Level3 = Level2 << 4,
        Level4 = Level3 << 4,
        Level5 = Level4 << 4,
        Level6 = Level5 << 4,
        Level7 = Level6 << 4,
    }

    public enum CommandType
    {
        Game,
        Player,
    }

    public enum ExpLevel
    {
        L1,
        L2,
        L3,
        L4,
        L5,
        L6,
        L7,
        L8,
        L9,
        L10,
        /// <summary>
        /// Count is 10, one past L10.
        /// </summary>
        Count,
    }

    public enum FontSize
    {
        Heading1,
        Heading2,
        Heading3,
        Heading4,
        Heading5,
    }

    public enum GameCommand
    {
        ChangeTurn,
        ChangeView,
        LeaveSession,
        PauseGame,
        ResumeGame,
        StartGame,
        TakeTurn,
        ToggleGame,
        SetItemsConfiguration,
        SetLayout,
        SetRuleTurnStatus,
        GetRuleTurnStatus,
        SetLayoutBall,
        SetNetworkPlayerProfile,
        SetWon,
    }

    public enum GameDataType
    {
        Proxy,
        GameConfiguration,
        ItemsConfiguration,
        Layout,
        RuleTurnStatus,
        NetworkPlayerProfile,
    }

    public enum GameRuleType
    {
        EightBall,
        NineBall,
        Snooker,
    }

    public enum GameType
    {
        SinglePlayer,
        Multiplayer,
    }

    public enum LuckyDrawItem
    {
        Additional50Points,
        Additional100Points,
        Additional200Points,
        Additional400Points,
        DoublePoints,
        TriplePoints,
        /// <summary>
        /// Count is 6.
        /// </summary>
        Count,
    }

    public enum MatchStateType
    {
        Break,
        Turn,
        End,
    }

    [Flags]
    public enum MatchStatusType
    {
        /// <summary>
        /// None is 0; the other statuses combine, so WonTurn | Foul is 5.
        /// </summary>
        None,
        WonTurn = 1 << 0,
        WonMatch = 1 << 1,
        Foul = 1 << 2,
        LossMatch = 1 << 3,
    }

    /// <summary>
    /// Key of the textures that MeshRenderer shares between balls.
    /// </summary>
    public enum TextureID
    {
    }
}
