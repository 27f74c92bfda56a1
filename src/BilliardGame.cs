/*
 * Runs a two-player billiards match: a BEPUphysics simulation, turn and rule state, local,
 * computer and network players, and the lobby and menu screens. Each frame OnUpdate queues one
 * reusable UPDATE message. Players and game objects receive messages through DispatchEvent, and
 * they also poll this class through OnNotify for messages queued with SendMessage. Turn progress
 * lives in one RuleTurnStatus value. Assigning it through its property reconciles gamertags and
 * ball groups, refreshes the HUD and calls RequestSync, so the side whose player holds the turn
 * pushes layout, status and configuration to the remote peer. The expected order is StartLobby,
 * then StartGame (which runs InitializeGame), then TakeTurn and ChangeTurn per shot, then
 * AbortGame or LeaveSession.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

using TomShane.Neoforce.Controls;

namespace Billiards 
{
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        /// <summary>
        /// Play area of the table bed; callers read it through this property and cannot replace it.
        /// </summary>
        public Rectangle BedBoundary { get { return bedBoundary; } }
        /// <summary>
        /// Cycles between the two players without changing the current turn: One gives Two, and Two
        /// steps to Three, which is past Two and wraps back to One.
        /// </summary>
        public PlayerIndex NextTurnPlayerIndex { get 
        {
            // PlayerIndex arithmetic works on the underlying enum number, so adding one simply
            // moves to the next index.
            PlayerIndex next = RuleTurnStatus.TurnPlayerIndex + 1;
            if (next > PlayerIndex.Two) next = PlayerIndex.One;
            return next; 
        } }
        /// <summary>
        /// Mirror of NextTurnPlayerIndex. One minus one is -1, which is below zero and wraps to
        /// Two; Two gives One.
        /// </summary>
        public PlayerIndex LastTurnPlayerIndex { get 
        {
            PlayerIndex last = RuleTurnStatus.TurnPlayerIndex - 1;
            if (last < 0) last = PlayerIndex.Two;
            return last;
        } }

        private const float safeAreaProportion = 0.9f;
        /// <summary>
        /// Packed colour value matched against the bed texture when the table colour is changed.
        /// </summary>
        private const uint bedTextureColorKey = 0xFFD2CC3Fu; //colour code for the table bed image

        /// <summary>
        /// Only one UPDATE message object exists, and OnUpdate rewrites its Param1 every frame, so
        /// receivers must not keep a reference to it across frames.
        /// </summary>
        private MessageEventArgs updateEvent = new MessageEventArgs(Message.UPDATE, 0, 0);
        /// <summary>
        /// FIFO queue filled by SendMessage and drained one entry at a time by OnNotify.
        /// </summary>
        private Queue<MessageEventArgs> msgQueue = new Queue<MessageEventArgs>();

        private CameraController cameraController;
        private OrbitCameraController orbitCameraController;

        //Boundaries of the table bed and play area
        private Rectangle bedBoundary;
        /// <summary>
        /// Rectangle in the physics X/Z plane. UpdatePlayback moves any dynamic body whose
        /// truncated position falls outside it.
        /// </summary>
        private Rectangle tableBoundary;

        /// <summary>
        /// The fields named ...Field and ...FieldSpecified back the serialisable properties in the
        /// region below. The Specified flags are only stored here and are never read by this class.
        /// </summary>
        private Proxy proxyField;
        private GameConfiguration gameConfigurationField;
        private ItemsConfiguration itemsConfiguration;
        private RuleTurnStatus ruleTurnStatusField;
        private bool isHostField;
        private bool isHostFieldSpecified;
        private bool isPausedField;
        private bool isPausedFieldSpecified;
        private ProxyID ballPocketedField;
        private bool ballPocketedFieldSpecified;

        /// <summary>
        /// When set, HandleGamerJoined rewrites the network gamer IDs and controller slots, and
        /// HandleGamerLeft aborts the game.
        /// </summary>
        private bool notifyWhenPlayersJoinOrLeave;

        private bool firstRun = true;
        private bool gameCompleted;
        private bool guideShown;
        private bool topView;

        /// <summary>
        /// Aiming time limit in seconds for each shot
        /// </summary>
        private readonly TimeSpan aimDuration = new TimeSpan(0, 0, 13);
        /// <summary>
        /// Twelve spaces put in front of the lobby button captions so the text starts clear of the
        /// button's left edge.
        /// </summary>
        private const string indent = "            ";

        /// <summary>
        /// Seconds remaining to aim; ChangeTurn resets it to the full 13 seconds of aimDuration.
        /// </summary>
        private double aimTimeLeft;

        /// <summary>
        /// Current and previous button sets for each controller. Keeping the previous set lets code
        /// tell a new press apart from a held button.
        /// </summary>
        private Dictionary<PlayerIndex, Buttons> buttonStates = new Dictionary<PlayerIndex, Buttons>();
        private Dictionary<PlayerIndex, Buttons> lastButtonStates = new Dictionary<PlayerIndex, Buttons>();

        private Dictionary<PlayerIndex, Player> players = new Dictionary<PlayerIndex, Player>();
        /// <summary>
        /// Maps each ball ID to its visual and physics object. RespotBall and HandleShot index it
        /// directly, so every ProxyID they receive must have an entry.
        /// </summary>
        private Dictionary<ProxyID, BilliardBall> balls = new Dictionary<ProxyID, BilliardBall>();
        private Dictionary<ProxyID, Model> pocketModels = new Dictionary<ProxyID, Model>();
        private Dictionary<TableSize, Camera> topViews = new Dictionary<TableSize, Camera>();
        private Dictionary<TableSize, Model> bedModels = new Dictionary<TableSize, Model>();
        private Dictionary<TableSize, Model> diamondModels = new Dictionary<TableSize, Model>();
        private Dictionary<TableSize, Model> tableModels = new Dictionary<TableSize, Model>();
        private Dictionary<TableSize, Proxy> proxies = new Dictionary<TableSize, Proxy>();
        private GameTime timeStep;
        // The user interface is laid out for 1280 x 720.
        private int displayWidth = 1280;
        private int displayHeight = 720;
        private List<BEPUphysics.Entities.Prefabs.Capsule> physicalCushions = new List<BEPUphysics.Entities.Prefabs.Capsule>();
        /// <summary>
        /// Pocket spheres in the physics space. UpdatePlayback parks escaped balls at the first
        /// entry, so the list must not be empty during play.
        /// </summary>
        private List<BEPUphysics.Entities.Prefabs.Sphere> physicalPockets = new List<BEPUphysics.Entities.Prefabs.Sphere>();
        private List<SoundEffect> soundEffectList = new List<SoundEffect>();
        private Matrix projection;
        private Matrix view;

        private Model axisModel;
        private Model bedModel;
        private Model cuestickModel;
        private Model diamondsModel;
        private Model tableModel;
        private Model hintballModel;

        private PathDrawer pathDrawer;

        private BEPUphysics.Space physicsSystem;
        private StorageDevice storageDevice;

        public KeyboardState KeyState;
        public SpriteBatch SpriteBatch;

        //tuple lists to translate between user interface selections and the table color number
        private string[] tableColorOptionNames = { "GREEN", "BLUE", "RED", "PURPLE" };
        /// <summary>
        /// Parallel to tableColorOptionNames: entry i is the packed colour for name i, so index 0
        /// is GREEN and index 3 is PURPLE. ItemsConfiguration wraps an index equal to the count (4)
        /// back to 0.
        /// </summary>
        private uint[] tableColorOptions =
        {
            new Color(30, 120, 60).PackedValue, new Color(30, 80, 150).PackedValue,
            new Color(150, 30, 40).PackedValue, new Color(100, 40, 130).PackedValue
        };

        //reference colour 2D texture of the table bed for varying table colors
        //load one for the default colors, and one for the plain colors w/o the oak finishing
        private Texture2D bedDefaultTexture;
        private Texture2D bedCustomTexture;

        /// <summary>
        /// State machine tables. stateTable holds the operation run while a state is active, and
        /// the entry and exit tables hold the transitions run when TransitToState enters or leaves
        /// a state.
        /// </summary>
        private Dictionary<BilliardState, StateOp> stateTable = new Dictionary<BilliardState, StateOp>();
        private Dictionary<BilliardState, Transition> stateEntryTable = new Dictionary<BilliardState, Transition>();
        private Dictionary<BilliardState, Transition> stateExitTable = new Dictionary<BilliardState, Transition>();
        private BilliardState state;
        private BilliardState[] stateLevel =
        {
            BilliardState.Level1, BilliardState.Level2, BilliardState.Level3, BilliardState.Level4,
            BilliardState.Level5, BilliardState.Level6, BilliardState.Level7
        }; //stack for keeping track of nested submenu and resume from menu

        // User interface parts
        private ProgressBar uiCountDownBar;
        private ProgressBar uiStrengthBar;
        private ImageBox uiShotControls;
        private ImageBox uiSpinPoint;
        private int uiSpinRadius; //based on the image size of uiShotControls
        private int uiSpinPointRadius; //based on the image size of uiSpinPoint

        /// <summary>
        /// Off-screen render target and camera data for the small ball picture in the pitch and
        /// spin control.
        /// </summary>
        private RenderTarget2D shotPitchControlTexture;
        private Rectangle shotPitchControlRectangle;
        private Matrix shotPitchControlView;
        private Vector3 shotPitchControlBall;
        private Coord shotPitchControlCueCoord;

        private Control controlInFocus;
        /// <summary>
        /// Each menu screen maps to its window. StartLobby and AbortGame toggle Visible on these
        /// entries to show or hide whole screens.
        /// </summary>
        private Dictionary<Menu, Window> uiMenuTable = new Dictionary<Menu, Window>();
        private ImageBox uiTitleImage;
        private ImageBox uiHelpImage;
        private ImageBox uiLevelUpImage;
        private ImageBox uiCreditsImage;
        private ImageBox uiGamerAvatar1;
        private ImageBox uiGamerAvatar2;
        private ImageBox uiMenuControls;
        private ImageBox uiYouWonImage;
        private ImageBox uiYouLostImage;
        private ImageBox uiPlayer1WonImage;
        private ImageBox uiPlayer2WonImage;
        private ImageBox uiMultiplayerLockImage;
        private ImageBox uiTableLockImage;
        private ImageBox uiTableSizeLockImage;
        private ImageBox uiBallsLockImage;
        private Texture2D uiPokerFront;
        private Texture2D uiPokerBack;
        private Label uiLockDescText;
        private Label uiTextLabel;
        private Label uiLuckyDrawPrize;
        private Label uiMessageText;
        private Label uiSelectGameType;
        private Label[] uiResult1;
        private Label[] uiResult2;
        private MainMenu uiCommonHud;
        private MainMenu uiGameHud;
        private Menu activeMenu = Menu.Off;
        private Menu lastMenu;
        private Button uiHelpOption;
        private Button uiResultsClose;
        private Button uiSelectSinglePlayer;
        private Button uiSelectMultiplayer;
        private Button uiSelectTable;
        private Button uiSelectTableSize;
        private Button uiSelectBalls;
        private Button uiSelectSolidFlag;
        private Button uiSelectStripeFlag;
        private Button uiSelectMode;
        private Button uiSelectPlayer1;
        private Button uiSelectPlayer2;
        private Button uiSelectDifficulty;
        private Button uiSelectConfirm;
        private Button[] uiLuckyDrawItems;
        private Button uiLuckyDrawClose;
        
        /// <summary>
        /// Fields for an asynchronous storage request: asyncResult holds the pending operation and
        /// gameSaveRequested marks that a save is wanted.
        /// </summary>
        private bool gameSaveRequested;
        private IAsyncResult asyncResult;

        private bool showAimingAids;
        private PlayerIndex defaultControllerIndex;

        /// <summary>
        /// Length of one pulse: TicksPerSecond (10,000,000) times 0.01 is 100,000 ticks, which is
        /// 10 milliseconds.
        /// </summary>
        private readonly TimeSpan timespanPerPulse = new TimeSpan ((int) (TimeSpan.TicksPerSecond * 0.01f));
        /// <summary>
        /// Game time collected by OnUpdate while the game is not paused, measured against
        /// timespanPerPulse for ball synchronisation.
        /// </summary>
        private TimeSpan ballSyncTimeSpan = TimeSpan.Zero;

        /// <summary>
        /// Static, so a single invite handler is shared by every instance of the game class.
        /// </summary>
        private static EventHandler<InviteAcceptedEventArgs> inviteAcceptedHandler;

        /// <summary>
        /// Event handler for BilliardGame objects.  
        /// </summary>
        /// <param name="gameTime"></param>
        public void OnUpdate(GameTime gameTime) 
	    {
            // Returning here also stops ballSyncTimeSpan from growing, so a pause never builds up
            // a backlog of sync time.
            if (IsPaused) return; //Don't update the physics when the game is paused
            ballSyncTimeSpan += gameTime.ElapsedGameTime;
            // Milliseconds is only the millisecond part of the TimeSpan (0 to 999), not the total.
            // A 16.7 ms frame sends 16, and a 1.2 s frame sends 200.
            updateEvent.Param1 = gameTime.ElapsedGameTime.Milliseconds;
            DispatchEvent(updateEvent);
        }

        /// <summary>
        /// INotifiable polling call: each call hands back at most one queued message through e and
        /// returns true, or returns false and leaves e unchanged when the queue is empty.
        /// </summary>
        public bool OnNotify(ref MessageEventArgs e)
        {
            if (msgQueue.Count > 0)
            {
                e = msgQueue.Dequeue();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search over the players by their byte ID. Returns null when no player matches,
        /// and callers such as HandleShot and RaisePropertyChanged use the result without checking.
        /// </summary>
        public Player GetPlayerByID(byte id)
        {
            foreach (Player player in players.Values)
            {
                if (player.ID == id) return player;
            }
            return null;
        }

        /// <summary>
        /// Returns null until CreatePlayers has added a player for the current turn index.
        /// </summary>
        public Player GetTurnPlayer()
        {
            if (players.ContainsKey(RuleTurnStatus.TurnPlayerIndex))
            {
                return players[RuleTurnStatus.TurnPlayerIndex];
            }
            return null;
        }

        public Player GetLastTurnPlayer()
        {
            if (players.ContainsKey(LastTurnPlayerIndex))
            {
                return players[LastTurnPlayerIndex];
            }
            return null;
        }

        /// <summary>
        /// Reads the status, changes the copy and assigns it back, so the RuleTurnStatus setter
        /// runs: it reconciles tags and groups, moves the HUD focus and syncs the status to the
        /// peer.
        /// </summary>
        public void ChangeTurn()
        {
            RuleTurnStatus status = RuleTurnStatus;

            //Switch turn to the next player
            //Assign the turn player to be next up
            status.TurnPlayerIndex = NextTurnPlayerIndex;

            RuleTurnStatus = status;
            Program.WriteLine("RuleTurnStatus.TurnPlayerIndex = " + RuleTurnStatus.TurnPlayerIndex);
            // Every new turn gets the full aiming time again.
            aimTimeLeft = aimDuration.TotalSeconds;
            // A player must exist for the new turn index. Human players get input and the shot
            // controls back; computer and network players have the controls hidden.
            Player turnPlayer = GetTurnPlayer();
            if (turnPlayer.PlayerType == PlayerType.Human)
            {
                turnPlayer.InputEnabled = true;
                ShowShotControls(); //Restore the ShotControls    
            }
            else
            {
                //hide the pitchJoystick
                HideShotControls();
            }
        }

        /// <summary>
        /// Zooms in for the turn player and the camera, starts the camera animation, then sets the
        /// cue stick animation to In. The cue stick model's Tag must hold an Animatable.
        /// </summary>
        public void ChangeView()
        {
            GetTurnPlayer().OnNotify(Message.ZOOM_IN, 0, 0);
            cameraController.OnNotify(Message.ZOOM_IN, 0, 0);
            // The two parameters go to the camera controller unchanged.
            cameraController.OnNotify(Message.START_ANIMATION, 1, 1000);
            Animatable anim = cuestickModel.Tag as Animatable;
            anim.State = AnimationState.In;
        }

        /// <summary>
        /// The HUD keeps its gamertag and group labels in a dictionary stored in uiGameHud.Tag, and
        /// each label's Tag holds its Animatable. The labels for the player on turn animate In, and
        /// the other player's labels go Idle.
        /// </summary>
        public void ChangeGamerTagFocus()
        {
            if (uiGameHud == null) return;
            Dictionary<GamerLabel, Label> tagLabels = uiGameHud.Tag as Dictionary<GamerLabel, Label>;
            Animatable anim1 = tagLabels[GamerLabel.Tag1].Tag as Animatable;
            Animatable anim2 = tagLabels[GamerLabel.Tag2].Tag as Animatable;
            Animatable anim3 = tagLabels[GamerLabel.Group1].Tag as Animatable;
            Animatable anim4 = tagLabels[GamerLabel.Group2].Tag as Animatable;
            if (RuleTurnStatus.TurnPlayerIndex == PlayerIndex.One)
            {
                anim1.State = AnimationState.In;
                anim2.State = AnimationState.Idle;
                // An Idle label gets its colour from the animation's current value right away
                // instead of waiting for the next animation update.
                tagLabels[GamerLabel.Tag2].TextColor = new Color(anim2.GetVector4Value());
                anim3.State = AnimationState.In;
                anim4.State = AnimationState.Idle;
                tagLabels[GamerLabel.Group2].TextColor = new Color(anim4.GetVector4Value());
            }
            else
            {
                anim1.State = AnimationState.Idle;
                tagLabels[GamerLabel.Tag1].TextColor = new Color(anim1.GetVector4Value());
                anim2.State = AnimationState.In;
                anim3.State = AnimationState.Idle;
                tagLabels[GamerLabel.Group1].TextColor = new Color(anim3.GetVector4Value());
                anim4.State = AnimationState.In;
            }
        }

        /// <summary>
        /// HandleGameEnded disposes the session component. A QUIT message is then sent only in
        /// multiplayer so the other objects shut down their network part.
        /// </summary>
        public void LeaveSession()
        {
            HideText(); //remove any text display
            var session = SessionComponent;
            if (session != null)
            {
                //Manually end the session and dispose the session component
                HandleGameEnded(SessionComponent, new GameEndedEventArgs());
                if (Multiplayer)
                    DispatchEvent(new MessageEventArgs(Message.QUIT, 0, 0));
            }
        }

        /// <summary>
        /// Pause the game
        /// </summary>
        public void PauseGame()
        {
            // Pausing is only allowed during play; a call from any other state does nothing.
            if (IsInState(BilliardState.PlayState))
            {
                IsPaused = true;
            }
        }

        /// <summary>
        /// Resume the game
        /// </summary>
        public void ResumeGame()
        {
            // Unpausing happens in every state. What else is restored depends on the state.
            IsPaused = false;
            if (IsInState(BilliardState.PlayState))
            {
                uiMenuControls.Visible = false;
            }
            if (IsInState(BilliardState.LobbyState))
            {
                // The lobby restarts only when no menu or the help menu is open, so other open
                // lobby menus are kept.
                if (activeMenu == Menu.Off || activeMenu == Menu.Help)
                {
                    StartLobby();
                }
            }
        }

        /// <summary>
        /// On exiting the neoforce result menu and returned to lobby
        /// </summary>
        public void StartLobby()
        {
            // Any earlier choices are dropped: the rule goes back to eight-ball with controller
            // One on easy difficulty, and the buttons below show those same defaults.
            gameConfigurationField = new GameConfiguration(GameRuleType.EightBall, PlayerIndex.One, GameDifficulty.Easy);

            uiSelectMode.Text = indent + "SINGLE PLAYER";
            uiSelectDifficulty.Text = indent + GameDifficulty.Easy.ToString().ToUpper();
            uiSelectPlayer1.Text = indent + "NONE";
            uiSelectPlayer2.Text = indent + "NONE";
            uiSelectPlayer1.Visible = false;
            uiSelectPlayer2.Visible = false;
            uiSelectDifficulty.Visible = true;
            uiMenuTable[Menu.SelectGame].Visible = true;
            // The network manager is reinitialised every time the lobby opens.
            NetworkManager.Instance.Initialize();
        }

        /// <summary>
        /// Start the game, go from the neoforce result menu to the neoforce game menu
        /// </summary>
        public void StartGame()
        {
            // Players and balls are rebuilt before old network responses are cleared, and the rule
            // engine gets the active game type before START_GAME is sent, so receivers see a
            // complete game.
            InitializeGame(null);
            NetworkManager.Instance.ClearResponses(); //Clear any responses in the network responses queue

            BilliardRuleEngine.Instance.ActiveGameType = gameConfigurationField.Rule;

            var e = new MessageEventArgs(Message.START_GAME, 0, 0);
            DispatchEvent(e);

            uiMenuControls.Visible = false;
        }

        /// <summary>
        /// Cancel the game, meaning from neoforce select game to neoforce result menu
        /// </summary>
        public void AbortGame()
        {
            // Going through EndState runs its exit and entry transitions before the lobby is
            // entered, the same path as a game that ends normally.
            TransitToState(BilliardState.EndState); //conventional way to exit the game
            // Hidden between the two transitions so the results window is not visible when the
            // lobby state is entered.
            uiMenuTable[Menu.Results].Visible = false;
            TransitToState(BilliardState.LobbyState); //to the neo lobby state
        }

        /// <summary>
        /// Writes the status field directly instead of using the RuleTurnStatus setter, so no tag
        /// reconciliation or sync happens before the players exist.
        /// </summary>
        private void InitializeGame(string defaultGamertag)
        {
            ruleTurnStatusField = new RuleTurnStatus();
            // -1 is outside the PlayerIndex range, so no player is marked as visiting.
            ruleTurnStatusField.VisitPlayer = (PlayerIndex)(-1);
            // Sixteen potted-ball flags, all false when the array is created.
            ruleTurnStatusField.PottedBallBitset = new bool[16];

            CreatePlayers(defaultGamertag);
            // Every ball goes back to its position in the proxy layout, and the cue ball is moved
            // off any ball it overlaps.
            foreach (var ball in Proxy.Ball) RespotBall(ball.ID);
            foreach (var player in players.Values) player.ResetCamera();

            //refresh the table color
            GameTime step = new GameTime(TimeSpan.Zero,TimeSpan.Zero);
            // A zero-length step takes the early return in UpdatePlayback, so nothing moves. The
            // ItemsConfiguration sync that follows is what pushes the table setup to the peer.
            UpdatePlayback(step);
            RaisePropertyChanged(GameDataType.ItemsConfiguration);
        }

        /// <summary>
        /// Steps physics, checks whether all balls have stopped, parks escaped bodies in a pocket,
        /// syncs the layout and lets the turn player aim once everything is still. Does nothing
        /// when the elapsed time is zero.
        /// </summary>
        private void UpdatePlayback(GameTime step)
        {
            if (step.ElapsedGameTime == TimeSpan.Zero) return;

            // Runs about one and a half frames of physics. With a 1/60 s frame and a 1/60 s
            // physics step, 1.5 rounds to 2 steps. With a 1/120 s physics step, 3.0 gives 3 steps.
            int steps = (int)Math.Round((1.5) * TargetElapsedTime.TotalSeconds / physicsSystem.TimeStepSettings.TimeStepDuration);
            for (int n=0; n < steps; n++) physicsSystem.Update();

            bool ballAtRest = true;
            for (int n = 0; n < physicsSystem.Entities.Count; n++)
            {
                var body = physicsSystem.Entities[n];
                if (body.IsDynamic)
                {
                    // The speed test uses only the table-plane components, |X| + |Z|, so vertical
                    // motion is ignored. A ball moving at (0.006, 0, 0.005) sums to 0.011, which
                    // is above 0.01, so it still counts as moving.
                    var v = Math.Abs(body.LinearVelocity.X) + Math.Abs(body.LinearVelocity.Z);
                    if (v > 0.01f) ballAtRest = false;
                    // Position components are truncated to int before the containment test, so the
                    // boundary is checked to whole units.
                    if (!tableBoundary.Contains((int)body.Position.X, (int)body.Position.Z))
                    {
                        // A ball that has left the table area is placed at the first pocket and
                        // stopped there.
                        body.Position = physicalPockets.FirstOrDefault().Position;
                        body.LinearVelocity = Vector3.Zero;
                    }
                }
            }

            // The layout is synced every time physics is stepped, whether or not the balls are
            // still moving.
            RequestSync(GameDataType.Layout);

            // Aim is requested only once every dynamic body is under the speed limit.
            if (ballAtRest) 
                GetTurnPlayer().Aim();
        }

        //re-position the whiteball in the physical world
        //spiral it outward until there is no balls obscuring the shot
        //needed just like the glitchy black ball re-spotting
        private void RespotWhiteball(BEPUphysics.Entities.Entity body)
        {
            // Zero-time update so the physics state is current before overlaps are tested.
            physicsSystem.Update(0f);

            bool ballHit = false;
            // Two balls count as overlapping when their centres are closer than 2.1 radii, which
            // leaves a gap of 0.1 radius. Squared distances are compared, so the limit is 4.41
            // times the radius squared.
            float radius = Proxy.SimParams.BallRadius;

            //test overlapped balls
            foreach (var sphere in Proxy.Ball)
            {
                // Overlap is tested against the layout centres in Proxy.Ball, not against the
                // physics bodies.
                if (sphere.ID != ProxyID.WhiteBall)
                {
                    float ds = (sphere.Center - body.Position).LengthSquared();
                    if (ds < (2.1f * radius) * (2.1f * radius))
                    {
                        ballHit = true;
                        break;
                    }
                }
            }

            // sign is a step counter that grows by one on each try; it is not a plus or minus
            // sign.
            int sign = 1;
            float dr = 0.5f * radius;
            // Each try reverses direction along Z and adds a larger step, so the cue ball searches
            // on both sides of its start point. With radius 1 the offsets from the start are -1.5,
            // +2, -4.5, +6 and so on, until nothing overlaps.
            while (ballHit)
            {
                //use the squared distance in place of expensive calls to Math.Sqrt()
                dr = -Math.Sign(dr) * (Math.Abs(dr) + sign++);

                var dz = body.Position;
                dz.Z += dr;
                body.Position = dz;
                // The flag is cleared here and set again only if the new position still overlaps a
                // ball.
                ballHit = false;
                foreach (var sphere in Proxy.Ball)
                {
                    if (sphere.ID != ProxyID.WhiteBall)
                    {
                        float ds = (sphere.Center - body.Position).LengthSquared();
                        if (ds < (2.1f * radius) * (2.1f * radius))
                        {
                            ballHit = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts one ball back at its layout position, stopped and visible. Proxy.Ball is indexed by
        /// the numeric ProxyID, so the layout list must be in ID order.
        /// </summary>
        public void RespotBall(ProxyID id)
        {
            BEPUphysics.Entities.Prefabs.Sphere ball = balls[id].Body;

            ball.Position = Proxy.Ball[(int)id].Center;
            ball.LinearVelocity = Vector3.Zero;
            // The cue ball is also moved along Z until it no longer touches another ball.
            if (id == ProxyID.WhiteBall) RespotWhiteball(ball);
            balls[id].Visible = true;

            //Apply the position change to the scene graph
            physicsSystem.Update(0f);
        }

        /// <summary>
        /// Chooses the next state from the match state. A match state outside Break, Turn and End
        /// leaves the state unchanged, but the status and command below are still sent.
        /// </summary>
        public void TakeTurn()
        {
            switch (RuleTurnStatus.MatchState)
            {
                case MatchStateType.Break:
                    TransitToState(BilliardState.BreakState);
                    break;
                case MatchStateType.Turn:
                    TransitToState(BilliardState.TurnState);
                    break;
                // Setting gameCompleted before the transition makes the flag visible to EndState's
                // entry code.
                case MatchStateType.End:
                    gameCompleted = true;
                    TransitToState(BilliardState.EndState);
                    break;
            }
            // The status goes out first and the command second, so the remote side has the current
            // status when it follows the TakeTurn command.
            RequestSync(GameDataType.RuleTurnStatus);
            SendCommand(GameCommand.TakeTurn); //remote player has to follow the lead
        }

        public void ToggleGame()
        {
            IsPaused = !IsPaused;
        }

        /// <summary>
        /// won is relative to the player on turn. With two humans the images name player 1 or 2 by
        /// the turn player's index. Against the computer the images are from the human's view, so a
        /// computer win shows the lost image.
        /// </summary>
        public void SetWon(bool won)
        {
            Player player = GetTurnPlayer();
            // Two human players means a local game for two. Any other mix is a human playing the
            // computer.
            if (Players.Values.OfType<BilliardHumanPlayer>().Count() == 2)
            {
                //Double player
                if (player.Profile.Index == PlayerIndex.One)
                {
                    uiPlayer1WonImage.Visible = won;
                    uiPlayer2WonImage.Visible = !won;
                }
                else
                {
                    uiPlayer1WonImage.Visible = !won;
                    uiPlayer2WonImage.Visible = won;
                }
            }
            
            else
            {
                //Player vs computer
                if (GetTurnPlayer().PlayerType == PlayerType.Computer)
                {
                    // won describes the computer here, so the images are swapped.
                    uiYouWonImage.Visible = !won;
                    uiYouLostImage.Visible = won;
                } else {
                    uiYouWonImage.Visible = won;
                    uiYouLostImage.Visible = !won;

                    // The SetWon command is sent only when the human on turn loses.
                    if (!won)
                    {
                        SendCommand(GameCommand.SetWon);
                    }
                }
            }
        }

        /// <summary>
        /// Handles items configuration received from the peer. Assigning the field directly avoids
        /// the setter's RequestSync, which would send the data straight back. Colour and size are
        /// applied before StartGame builds the game.
        /// </summary>
        private void SetItemsConfiguration(ItemsConfiguration data)
        {
            itemsConfiguration = data;
            SelectTableColor();
            SelectTableSize(true);
            StartGame();
        }

        /// <summary>
        /// Handles turn status received from the peer. Assigning the field bypasses the setter, so
        /// tags are not reconciled and the status is not synced again; only the HUD focus and ball
        /// groups are refreshed.
        /// </summary>
        internal void SetRuleTurnStatus(RuleTurnStatus data)
        {
            ruleTurnStatusField = data;
            ChangeGamerTagFocus();
            UpdateTurnGroup();
        }

        private void SetNetworkPlayerProfile(Profile data)
        {
            // The received profile goes to the first network player. It is ignored when there is
            // no network player, as in a local game.
            Player player = players.Values.OfType<BilliardNetworkPlayer>().FirstOrDefault();
            if (player == null) return;
            player.Profile = data;
        }

        /// <summary>
        /// Only the side controlling the turn sends ball positions, so a network turn player's
        /// machine is the one that sends them.
        /// </summary>
        public void RequestSyncBall(ProxyID id)
        {
            Player player = GetTurnPlayer();
            if (player.PlayerType == PlayerType.Network) return;
            SendLayoutBall(id, GameCommand.SetLayoutBall, player.ID, SendDataOptions.None);
        }

        /// <summary>
        /// Sync runs from the side that owns the turn. A local or computer turn player sends any
        /// data type under its own ID. When the turn player is remote, only NetworkPlayerProfile is
        /// sent, under the first local human's ID.
        /// </summary>
        public void RequestSync(GameDataType type)
        {
            Player player = GetTurnPlayer();
            if (player == null) return;
            if (player.PlayerType != PlayerType.Network)
            {
                HandleSync(type, player.ID);
                return;
            }
            if (type == GameDataType.NetworkPlayerProfile)
            {
                // Needs at least one human player, otherwise FirstOrDefault returns null and
                // reading ID throws.
                HandleSync(type, players.Values.OfType<BilliardHumanPlayer>().FirstOrDefault().ID);
            }
        }

        /// <summary>
        /// Sends the command under the turn player's ID, so a turn player must exist.
        /// </summary>
        public void SendCommand(GameCommand command)
        {
            SendCommand(command, GetTurnPlayer().ID);
        }

        public bool HasNotifyMsg()
        {
            return msgQueue.Count > 0;
        }

        public void SendMessage(Message msg, int param1, int param2)
        {
            MessageEventArgs e = new MessageEventArgs(msg, param1, param2);
            msgQueue.Enqueue(e);
        }

        /// <summary>
        /// The cue ball is struck only when the shooter is local. A network player's shot arrives
        /// through synced layout and ball data, while the sound and SHOT message below run on both
        /// sides.
        /// </summary>
        public void HandleShot(Shot shot, byte playerID)
        {
            Player player = GetPlayerByID(playerID);
            if (player.PlayerType != PlayerType.Network)
            {
                balls[ProxyID.WhiteBall].HandleShot(shot);
            }
            Program.WriteLine();
            // Strength as a share of the maximum, truncated to three decimals: 7.3 of 10 gives
            // 730, which becomes 0.73. A ratio of 0.12345 becomes 0.123.
            var shotStrength = (int)((shot.Strength / Proxy.SimParams.StrengthRange.Maximum) * 1000f) * 0.001f;
            PlaySound(SoundType.Shooting, shotStrength);
            // Param1 is the turn index and Param2 is the shooter's ID.
            DispatchEvent(new MessageEventArgs(Message.SHOT, (int)RuleTurnStatus.TurnPlayerIndex, playerID));
        }

        /// <summary>
        /// Clears the first ball hit and the match status before the next shot. Assigning through
        /// the property also syncs the change.
        /// </summary>
        private void ResetTurn()
        {
            RuleTurnStatus turn = RuleTurnStatus;
            turn.FirstBallHit = ProxyID.None;
            turn.Status = MatchStatusType.None;
            RuleTurnStatus = turn;
        }

        #region "INotifyPropertyChanged Members"
        
        /// <summary>
        /// Setting the proxy hands it to the player whose ID matches Proxy.GamerID and then syncs
        /// it.
        /// </summary>
        public Proxy Proxy
        {
            get
            {
                return this.proxyField;
            }
            set
            {
                this.proxyField = value;
                RaisePropertyChanged(GameDataType.Proxy);
            }
        }
        public GameConfiguration GameConfiguration
        {
            get
            {
                return this.gameConfigurationField;
            }
            set
            {
                this.gameConfigurationField = value;
                RaisePropertyChanged(GameDataType.GameConfiguration);
            }
        }
        /// <summary>
        /// The getter rewrites out-of-range values in the stored field itself: a ball type or table
        /// size equal to its Count sentinel gets a default, and a colour index equal to the number
        /// of options goes back to 0.
        /// </summary>
        public ItemsConfiguration ItemsConfiguration
        {
            get
            {
                if (itemsConfiguration.BallType == BallType.Count) itemsConfiguration.BallType = BallType.SolidAndStrip;
                if (itemsConfiguration.TableColorIndex == tableColorOptions.Count()) itemsConfiguration.TableColorIndex = 0;
                if (itemsConfiguration.TableSize == TableSize.Count) itemsConfiguration.TableSize = TableSize.SixFoot;        
                return this.itemsConfiguration;
            }
            set
            {
                itemsConfiguration = value;
                RaisePropertyChanged(GameDataType.ItemsConfiguration);
            }
        }
        /// <summary>
        /// The setter reconciles each player with the new status and then refreshes the HUD and
        /// syncs to the peer.
        /// </summary>
        public RuleTurnStatus RuleTurnStatus
        {
            get
            {
                return this.ruleTurnStatusField;
            }
            set
            {
                ruleTurnStatusField = value;
                // Each player's ball group comes from its slot. Gamertags travel both ways: a
                // network player takes its tag from the status, and a local player writes its own
                // tag into the status, so the peer receives it.
                foreach (var player in players.Values)
                {
                    if (player.Profile.Index == PlayerIndex.One)
                    {
                        player.TurnGroup = ruleTurnStatusField.PlayerOneBallGroup;
                        if (player.PlayerType == PlayerType.Network)
                        {
                            // The profile is read, edited and assigned back, so the change goes
                            // through the Profile setter.
                            var profile = player.Profile;
                            profile.Gamertag = ruleTurnStatusField.PlayerOneTag;
                            player.Profile = profile;
                        }
                        else
                        {
                            ruleTurnStatusField.PlayerOneTag = player.Profile.Gamertag;
                        }
                    }
                    else
                    {
                        player.TurnGroup = ruleTurnStatusField.PlayerTwoBallGroup;
                        if (player.PlayerType == PlayerType.Network)
                        {
                            var profile = player.Profile;
                            profile.Gamertag = ruleTurnStatusField.PlayerTwoTag;
                            player.Profile = profile;
                        }
                        else
                        {
                            ruleTurnStatusField.PlayerTwoTag = player.Profile.Gamertag;
                        }
                    }
                }
                // Status values received without the flag array get sixteen false flags, so later
                // code can index it without checking for null.
                if (ruleTurnStatusField.PottedBallBitset == null)
                {
                    ruleTurnStatusField.PottedBallBitset = new bool[16];
                    for (var i = 0; i < ruleTurnStatusField.PottedBallBitset.Length; i++ )
                        ruleTurnStatusField.PottedBallBitset[i] = false;
                }
                ChangeGamerTagFocus(); //update the gamertag with the focus
                UpdateTurnGroup();
                // Runs after the HUD update, so the peer receives the status that was just shown.
                RaisePropertyChanged(GameDataType.RuleTurnStatus);
            }
        }
        public bool IsHost
        {
            get
            {
                return this.isHostField;
            }
            set
            {
                this.isHostField = value;
            }
        }
        public bool IsHostSpecified
        {
            get
            {
                return this.isHostFieldSpecified;
            }
            set
            {
                this.isHostFieldSpecified = value;
            }
        }
        public bool IsPaused
        {
            get
            {
                return this.isPausedField;
            }
            set
            {
                this.isPausedField = value;
            }
        }
        public bool IsPausedSpecified
        {
            get
            {
                return this.isPausedFieldSpecified;
            }
            set
            {
                this.isPausedFieldSpecified = value;
            }
        }
        public ProxyID BallPocketed
        {
            get
            {
                return this.ballPocketedField;
            }
            set
            {
                this.ballPocketedField = value;
            }
        }
        public bool BallPocketedSpecified
        {
            get
            {
                return this.ballPocketedFieldSpecified;
            }
            set
            {
                this.ballPocketedFieldSpecified = value;
            }
        }

        /// <summary>
        /// Every data type is synced; only Proxy first hands the new proxy to its owning player.
        /// </summary>
        public void RaisePropertyChanged(GameDataType type)
        {
            switch (type)
            {
                case GameDataType.Proxy:
                    GetPlayerByID(Proxy.GamerID).Proxy = Proxy;
                    break;
            }
            RequestSync(type);
        }
        #endregion

        public bool NotifyWhenPlayersJoinOrLeave
        {
            get { return this.notifyWhenPlayersJoinOrLeave; }
            set { this.notifyWhenPlayersJoinOrLeave = value; }
        }

        /// <summary>
        /// INotifiable message entry. Only REQUEST_CHANGE_TURN is handled; other messages are
        /// ignored.
        /// </summary>
        public void OnNotify(Message id, int param1, int param2)
        {
            switch (id)
            {
                case Message.REQUEST_CHANGE_TURN:
                    // TakeTurn sends its own command after the turn status.
                    TakeTurn();
                    // param1 carries the MatchStatusType flags of the finished shot.
                    MatchStatusType status = (MatchStatusType)param1;
                    // The command is sent under the ID of the player who just shot, read before
                    // ChangeTurn runs. For example, if player One fouls, ChangeTurn goes out with
                    // One's ID, the turn moves to Two, and ChangeView then goes out with Two's ID.
                    if ((status & MatchStatusType.Foul) == MatchStatusType.Foul || status == MatchStatusType.None)
                    {
                        //i.e. MatchStatusType.None has the same effect as MatchStatusType.Foul
                        SendCommand(GameCommand.ChangeTurn, GetTurnPlayer().ID);
                        this.ChangeTurn();
                    }
                    // A view change is sent and applied after every turn request, whether or not
                    // the turn changed.
                    SendCommand(GameCommand.ChangeView, GetTurnPlayer().ID);
                    ChangeView();
                    break;
            }
        }

        /// <summary>
        /// Stores the gamer IDs and copies the local controller into the other controller slot: a
        /// host copies slot 0 to slot 1, and a guest copies slot 1 to slot 0.
        /// </summary>
        public void HandleSessionCreated(byte[] localGamerIDs, byte[] networkGamerIDs, bool isHost)
        {
            gameConfigurationField.LocalGamerIDs = localGamerIDs;
            gameConfigurationField.NetworkGamerIDs = networkGamerIDs;
            if (isHost)
            {
                gameConfigurationField.ControllerIDs[1] = gameConfigurationField.ControllerIDs[0];
            }
            else
            {
                gameConfigurationField.ControllerIDs[0] = gameConfigurationField.ControllerIDs[1];
            }
        }

        /// <summary>
        /// Disposes the session component if there is one. Both LeaveSession and the network layer
        /// can call it.
        /// </summary>
        public void HandleGameEnded(object sender, GameEndedEventArgs e)
        {
            Program.WriteLine();
            var session = SessionComponent;
            if (session != null) session.Dispose();
        }

        public void HandleGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            Program.WriteLine();
            if (NotifyWhenPlayersJoinOrLeave)
            {
                // Slot 0 is left at 0 and slot 1 gets the joining gamer's ID.
                byte[] networkGamerIDs = new byte[2] { 0, e.Gamer.Id };
                gameConfigurationField.NetworkGamerIDs = networkGamerIDs;
                // If the gamer who joined is the host, this machine is the guest, so the
                // controller slots are copied in the guest direction.
                if (e.Gamer.IsHost)
                { //then this local player is a Guest in the session
                    gameConfigurationField.ControllerIDs[0] = gameConfigurationField.ControllerIDs[1];
                }
                else //else this local player is the Host of the session
                {
                    gameConfigurationField.ControllerIDs[1] = gameConfigurationField.ControllerIDs[0];
                }
            }
        }

        /// <summary>
        /// Aborts the game only when join and leave notifications are on, but the session is
        /// disposed in every case.
        /// </summary>
        public void HandleGamerLeft(object sender, GamerLeftEventArgs e)
        {
            Program.WriteLine();
            if (NotifyWhenPlayersJoinOrLeave)
            {
                AbortGame();
            }
            var session = SessionComponent;
            if (session != null) session.Dispose();
        }
    }
}
