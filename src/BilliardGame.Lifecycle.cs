/*
 * Handles the game's lifecycle: construction loads per-table-size layout data and registers
 * services, Initialize and LoadContent build components, models, textures, sounds and the physics
 * space, and each Update runs input, UI, rule backend and camera while the system guide is hidden.
 * Network session events feed into the game's state transitions. Several properties resolve the
 * signed-in gamer, their Player entry and profile by matching gamertags against the Players
 * dictionary. The physics space, pocket list and ball table are rebuilt together in LoadContent,
 * and balls join or leave the space as their visibility changes. Drawing and view updates both
 * depend on a turn player being available.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using XE = System.Xml.Linq.XElement;
using BEPU = BEPUphysics;
using TomShane.Neoforce.Controls;
using Billiards.Components;

namespace Billiards
{
    public partial class BilliardGame : TomShane.Neoforce.Controls.Application, IGame, INotifiable
    {
        public void HandleGameStarted(object sender, GameStartedEventArgs e)
        {
            // Logs the event, then starts the game; both session callbacks below log in the same
            // way.
            Program.WriteLine();
            this.StartGame();
        }

        public void HandleHostChanged(object sender, HostChangedEventArgs e)
        {
            Program.WriteLine();
        }

        public void HandleSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Program.WriteLine();
            // A client that signed out returns to the title screen; every other end reason,
            // including host loss or disconnection, aborts the running game.
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    TransitToState(BilliardState.TitleState);
                    break;
                default:
                    AbortGame();
                    break;
            }
            // Join and leave notifications are turned off for every end reason, after the state
            // change has been requested.
            this.NotifyWhenPlayersJoinOrLeave = false;
        }

        bool Multiplayer
        {
            get
            {
                // With no NetworkSessionComponent registered, the game counts as not multiplayer.
                NetworkSessionComponent s = this.SessionComponent;
                return (s != null && s.ActiveGameType == GameType.Multiplayer);
            }
        }

        bool RequireSignIn { get { return true; } }

        public NetworkSessionComponent SessionComponent
        {
            // Scans the component list on every access and yields the first
            // NetworkSessionComponent, or null when none has been added.
            get { return this.Components.OfType<NetworkSessionComponent>().FirstOrDefault(); }
        }

        public SignedInGamer ActiveGamer
        {
            get
            {
                // PlayerIndex.Four serves as the "no active player" marker, so a gamer signed in
                // on that controller slot is never returned here.
                if (Manager.Input.ActivePlayer == PlayerIndex.Four)
                {
                    // No player is active yet
                    return null;
                }
                // Returns the first signed-in gamer whose controller index matches the active
                // input player, or null if that controller has nobody signed in.
                foreach (SignedInGamer player in Gamer.SignedInGamers)
                {
                    if (player.PlayerIndex == Manager.Input.ActivePlayer)
                    {
                        return player;
                    }
                }
                return null;
            }
        }

        string ActiveGamertag
        {
            get
            {
                SignedInGamer gamer = this.ActiveGamer;
                // Empty string rather than null, so callers can test with string.IsNullOrEmpty.
                return (gamer == null) ? string.Empty : gamer.Gamertag;
            }
        }

        Profile ActiveProfile
        {
            get
            {
                Player p = this.ActivePlayer;
                // Without a matching player a fresh Profile is returned each time, so changes made
                // to it are not kept anywhere.
                return (p == null) ? new Profile() : p.Profile;
            }
        }

        Player ActivePlayer
        {
            get
            {
                // Only human players with a gamertag are compared, and the first match in
                // dictionary enumeration order wins.
                foreach (Player p in Players.Values)
                {
                    if (p.PlayerType == PlayerType.Human && !string.IsNullOrEmpty(p.Profile.Gamertag))
                    {
                        // When no gamer is active, the empty tag skips every player and the
                        // property returns null.
                        string activeName = this.ActiveGamertag;
                        // Both tags are upper-cased before an ordinal-free compare, so "Ace" and
                        // "ACE" match; the constructor sets the thread culture to invariant, so
                        // casing does not depend on the machine's locale.
                        if (!String.IsNullOrEmpty(activeName) && string.Compare(
                                    p.Profile.Gamertag.ToUpper(), activeName.ToUpper()) == 0)
                        {
                            return p;
                        }
                    }
                }
                return null;
            }
        }

        public bool TopView
        {
            get { return topView; }
            set
            {
                // While the camera is animating in or out the request is dropped entirely, and
                // topView keeps its old value, so a caller can read back a value other than the
                // one it set.
                if (cameraController.ChangeViewState == AnimationState.In ||
                    cameraController.ChangeViewState == AnimationState.Out)
                {
                    // Camera is moving, ignoring view change request
                    return;
                }

                topView = value;
                if (topView)
                {
                    // The target camera is picked by the current table size, so topViews must hold
                    // an entry for every size, which the constructor guarantees.
                    cameraController.TransitToTopView(topViews[ItemsConfiguration.TableSize]);
                }
                else
                {
                    cameraController.TransitFromTopView(topViews[ItemsConfiguration.TableSize]);
                }
            }
        }

        public Dictionary<PlayerIndex, Player> Players
        {
            get { return players; }
        }

        #region singleton

        // See: http://msdn.microsoft.com/en-us/library/ff650840.aspx

        public static BilliardGame Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// No access modifier makes this constructor private, so instances come only from inside
        /// the class.
        /// </summary>
        BilliardGame()
            : base("Default", false)
        {
            // Invariant culture makes number parsing and formatting (such as decimals in the XML
            // files) behave the same on every locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            this.IsFixedTimeStep = true;
            Content.RootDirectory = "Content";

            // Proxy
            TableSize tableSize;
            // Every table size from SixFoot up to Count needs its Proxy.xml under
            // Content/Xml/<size>; a missing file stops construction.
            for (tableSize = TableSize.SixFoot; tableSize < TableSize.Count; ++tableSize)
            {
                // With the root "Content" this yields Content/Xml/<size>/Proxy.xml, for example
                // Content/Xml/SixFoot/Proxy.xml.
                string tablePath = Path.Combine(Content.RootDirectory, Path.Combine("Xml", Path.Combine(
                    tableSize.ToString(), "Proxy.xml")));
                Proxy proxy = Proxy.Load(tablePath);
                proxies.Add(tableSize, proxy);

                // Open a top view
                Camera topView = new Camera();
                topView.Position = proxy.View.Top;
                topView.Target = proxy.View.Target;
                // The top camera looks straight down, so Forward is used as up to keep the view
                // matrix well defined and the table oriented lengthwise.
                topView.UpVector = Vector3.Forward;
                topViews.Add(tableSize, topView);
            }

            // Track mouse and keyboard input device:
            InitializeInput();
            ItemsConfiguration = new ItemsConfiguration();
            // Must follow the loop, because proxies has to already contain the configured table
            // size.
            proxyField = proxies[ItemsConfiguration.TableSize];

            bedBoundary = new Rectangle();
            gameConfigurationField = new GameConfiguration(GameRuleType.EightBall, PlayerIndex.One,
                GameDifficulty.Medium);

            ruleTurnStatusField = new RuleTurnStatus();
            // Starts with the same PlayerIndex.Four value that ActiveGamer treats as no active
            // player.
            ruleTurnStatusField.VisitPlayer = PlayerIndex.Four;

            BilliardRuleEngine.Instance.Initialize(this);

            // Gamer services are added before the network manager, so Guide and SignedInGamer
            // calls have their backing component registered.
            Components.Add(new GamerServicesComponent(this));

            ControllerConnectionComponent controllerComponent =
                new ControllerConnectionComponent(this);
            controllerComponent.Connected += Controller_Connected;
            controllerComponent.Disconnected += Controller_Disconnected;
            Components.Add(controllerComponent);

            Components.Add(NetworkManager.Instance);
            // Invitations accepted from the system guide are routed to the network manager
            // singleton, with it passed as the sender.
            NetworkSession.InviteAccepted += (sender, e) => NetworkManager.Instance.HandleAcceptInvite(NetworkManager.Instance, e);
        }

        #endregion

        // Animation related function should be call in Initialize:
        protected override void Initialize()
        {
            {
                // Setup background sound and music
                MusicComponent musicComponent = new MusicComponent();
                // Music and sound components are added before base.Initialize so that call
                // initializes them along with every other registered component.
                Components.Add(musicComponent);

                // Setup sound component
                SoundComponent soundComponent = new SoundComponent();
                Components.Add(soundComponent);
            }

            base.Initialize();
            // Graphics setup runs after base.Initialize, which has already triggered LoadContent.
            InitializeGraphics();
        }
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            // We use axis only for debugging:
            axisModel = Content.Load<Model>("Models\\axis");

            // Each pocket model is create for animation usage:
            foreach (Sphere pocket in Proxy.Pocket)
            {
                // Each pocket's model asset is named after its ID, for example Models\<pocket ID>;
                // an Animatable looping between gray and white is attached through Tag so draw
                // code can find it from the model.
                Model model = Content.Load<Model>("Models\\" + pocket.ID);
                Animatable animatable = new Animatable(model, Color.DimGray,
                    Color.White, Color.DimGray, AnimatableMode.Loop);
                model.Tag = animatable;
                pocketModels.Add(pocket.ID, model);
            }

            // Setup table related models:
            TableSize tableSize;
            for (tableSize = TableSize.SixFoot; tableSize < TableSize.Count; ++tableSize)
            {
                string basePath = Path.Combine("Models", tableSize.ToString());
                // Bed, diamond and table models are loaded for every table size up front, so
                // switching size later only picks from these dictionaries.
                bedModels.Add(tableSize, Content.Load<Model>(Path.Combine(basePath, "Bed")));
                diamondModels.Add(tableSize, Content.Load<Model>(Path.Combine(basePath, "Diamonds")));
                tableModels.Add(tableSize, Content.Load<Model>(Path.Combine(basePath, "Table")));
            }

            // Called only once all three per-size dictionaries are filled.
            SelectTableSize(false);

            // Load cuestick model:
            cuestickModel = Content.Load<Model>("Models\\cuestick");
            // The cue stick's Animatable supplies the W value that DrawScene uses to slide the
            // stick in from the camera target.
            cuestickModel.Tag = new Animatable(cuestickModel, Color.Transparent, Color.White, Color.White);

            // Load ball models:
            hintballModel = Content.Load<Model>("Models\\HintBall");

            bedDefaultTexture = Content.Load<Texture2D>("Textures\\NextGenTable_D");
            {
                // The default bed texture is copied pixel by pixel into a second texture of the
                // same size, giving a separate bed texture that starts identical to the default
                // while the loaded asset stays untouched.
                uint[] pixels = new uint[bedDefaultTexture.Width * bedDefaultTexture.Height];
                bedDefaultTexture.GetData<uint>(pixels);
                bedCustomTexture = new Texture2D(GraphicsDevice, bedDefaultTexture.Width, bedDefaultTexture.Height);
                bedCustomTexture.SetData<uint>(pixels);
            }

            // Load all ball related content
            BilliardBall.LoadContent(GraphicsDevice);
            // Physics must be built before the balls, because each ball receives the
            // physicalPockets list that InitializePhysics fills.
            InitializePhysics();
            balls.Clear();
            // The range is inclusive, giving the white ball plus Ball1 through Ball15, each loaded
            // from Models\<id>.
            for (ProxyID id = ProxyID.WhiteBall; id <= ProxyID.Ball15; ++id)
            {
                Model model = Content.Load<Model>(Path.Combine("Models", id.ToString()));
                BilliardBall ball = new BilliardBall(id, model, physicalPockets);
                ball.VisibleChanged += Ball_VisibleChanged;
                balls.Add(id, ball);
            }
            // Load all the sound effects and music
            {
                // Sound is a separate class component:
                for (SoundType soundEffectType = SoundType.Chalking;
                    soundEffectType < SoundType.Count; ++soundEffectType)
                {
                    // Effects are appended in enum order from Chalking up to Count, so an effect's
                    // list position is its offset from Chalking.
                    string assetName = "Audios\\" + soundEffectType;
                    SoundEffect soundEffect = Content.Load<SoundEffect>(assetName);
                    soundEffectList.Add(soundEffect);
                }
            }
        }

        protected override void DrawScene(GameTime gameTime)
        {
            Player player = GetTurnPlayer();
            // With no turn player nothing is drawn, not even the clear.
            if (player == null)
            {
                return;
            }
            this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            if (player.PlayerType == PlayerType.Human)
            {
                // Shot-control preparation runs before the back buffer is cleared and the table is
                // drawn.
                PreDrawShotControl();
            }

            this.GraphicsDevice.Clear(Color.Black);
            DrawModel(tableModel, view, false);
            DrawModel(diamondsModel, view, false);
            DrawModel(bedModel, view, true);

            foreach(BilliardBall ball in balls.Values)
            {
                ball.Draw(gameTime);
            }

            if (this.IsInState(BilliardState.AimState))
            {
                if (showAimingAids)
                {
                    // The ghost path is drawn only when the hint ball is not more than one ball
                    // radius below the cue ball's center; the hint ball itself is still drawn
                    // either way.
                    if (player.HintBall.Y >= balls[ProxyID.WhiteBall].Body.Position.Y - Proxy.SimParams.BallRadius)
                    {
                        // Blue, ghost line
                        float strength = player.Shot.Strength / player.Proxy.SimParams.StrengthRange.Maximum;
                        Vector3 direction = Vector3.Transform(Vector3.UnitX, player.CueCoord.Rot);

                        Vector3 tmp = Vector3.Cross(direction, Vector3.Up);
                        // Crossing with Up twice removes the vertical part of the cue direction,
                        // leaving its horizontal projection; it is not renormalized.
                        direction = Vector3.Cross(Vector3.Up, tmp);

                        DrawPath(strength, player.HintPath, player.HintBall, player.HintTarget, direction, view);

                    }
                    DrawModel(hintballModel, player.HintBall, view, true);
                }

                // Depth testing is off while the cue stick draws so the table and balls cannot
                // hide it, then restored to the default.
                GraphicsDevice.DepthStencilState = DepthStencilState.None;

                Animatable animatable = cuestickModel.Tag as Animatable;
                
                Coord coord = player.CueCoord;
                // The stick moves from the camera target (W = 0) to the cue position (W = 1); at W
                // = 0.5 it sits halfway between them.
                coord.Pos = Vector3.Lerp(cameraController.SourceCamera.Target, player.CueCoord.Pos,
                    animatable.GetVector4Value().W);
                DrawModel(cuestickModel, coord, view);
                
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            
            if (player.PlayerType == PlayerType.Human)
            {
                DrawShotControl();
            }
        }

        #region Exit, Update
        public override void Exit()
        {
            // In trial mode the marketplace is offered to the active player before the game exits.
            if (Guide.IsTrialMode)
            {
                Guide.ShowMarketplace(Manager.Input.ActivePlayer);
            }
            base.Exit();
        }

        protected override void Update(GameTime gameTime)
        {
            // Components, including gamer services, update before the game's own logic for this
            // frame.
            base.Update(gameTime);

            timeStep = gameTime;

            // The sign-in prompt is attempted only once: guideShown is set even when the guide was
            // already open and nothing was shown.
            if (SignedInGamer.SignedInGamers.Count == 0 && !guideShown)
            {
                if (!Guide.IsVisible)
                {
                    // If no one has signed in, prompt the user to sign in/guest
                    Guide.ShowSignIn(1, RequireSignIn);
                }
                guideShown = true;
            }
            // Input, UI, rules and camera freeze while the system guide is on screen.
            if (!Guide.IsVisible)
            {
                UpdateInput();
                UpdateUI(gameTime);
                UpdateBackend(gameTime);
                UpdateView();
            }
            // Polls the storage-device selector each frame until it completes; the request flag is
            // cleared first so the result is consumed only once.
            if (gameSaveRequested && asyncResult != null && asyncResult.IsCompleted)
            {
                gameSaveRequested = false;
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                if (device != null && device.IsConnected)
                {
                    storageDevice = device;
                    SaveProfile(ActiveProfile);
                }
                else
                {
                    // A cancelled or disconnected device skips saving and returns to the lobby.
                    TransitToState(BilliardState.LobbyState);
                }
            }
        }

        private void Ball_VisibleChanged(object sender, System.EventArgs e)
        {
            BilliardBall ball = sender as BilliardBall;
            // The potted flag for a ball is the inverse of its visibility, indexed by the ball's
            // ID value.
            this.RuleTurnStatus.PottedBallBitset[(int)ball.ID] = !ball.Visible;

            if (ball.Visible)
            {
                BEPU.DataStructures.ReadOnlyList<BEPU.Entities.Entity> entities = physicsSystem.Entities;
                // The Contains check keeps a repeated visibility change from adding the body
                // twice.
                if (!entities.Contains(ball.Body))
                {
                    physicsSystem.Add(ball.Body);
                }
            }
            else if (physicsSystem.Entities.Contains(ball.Body))
            {
                // A hidden ball is stopped and parked at the origin before removal, so re-adding
                // it does not resume its old motion.
                ball.Body.LinearVelocity = Vector3.Zero;
                ball.Body.AngularVelocity = Vector3.Zero;
                ball.Body.Position = Vector3.Zero;
                physicsSystem.Remove(ball.Body);
            }
        }
        #endregion

        #region InitializePhysics

        void InitializePhysics()
        {
            // Adjust this to tune the simulation performance:
            physicsSystem = new BEPU.Space();
            // The fixed step is 1/120 s, that is 120 physics steps per simulated second.
            physicsSystem.TimeStepSettings.TimeStepDuration = 0.008333334f;

            physicsSystem.ForceUpdater.Gravity = new Vector3(0.0f, -Proxy.SimParams.Gravity, 0.0f);

            // BiasHigh makes each contact take the higher-biased blend of the two materials'
            // bounciness and friction.
            BEPU.Materials.MaterialManager.BouncinessBlendMethod = BEPU.Materials.PropertyBlendMethod.BiasHigh;
            BEPU.Materials.MaterialManager.FrictionBlendMethod = BEPU.Materials.PropertyBlendMethod.BiasHigh;

            // Create the floor and adjust its friction and bounciness.
            // The origin is the center of the body
            BEPU.Entities.Prefabs.Box bed = new BEPU.Entities.Prefabs.Box(0.5f * Proxy.Bed.D * Vector3.Up,
                1000.0f, Proxy.Bed.D, 1000.0f) { Material = { Bounciness = 0.0f, KineticFriction = Proxy.SimParams.Friction, StaticFriction = Proxy.SimParams.Friction } };
            physicsSystem.Add(bed);

            // Create billiard bumpers from data capsules:
            physicalCushions.Clear();
            // Both lists are cleared and refilled in place rather than replaced, so the pocket
            // list the balls hold stays the same object.
            physicalPockets.Clear();
            foreach (Capsule cushion in Proxy.Cushion)
            {
                Vector3 direction = cushion.End - cushion.Begin;
                // A capsule is centered at the midpoint of its segment, with length equal to the
                // segment length.
                BEPU.Entities.Prefabs.Capsule bumper = new BEPU.Entities.Prefabs.Capsule(cushion.Begin + 0.5f * direction,
                    direction.Length(), Proxy.SimParams.CushionRadius);
                // Cushions have no friction, so only bounciness shapes rebounds off them.
                bumper.Material.StaticFriction = bumper.Material.KineticFriction = 0.0f;
                // The jaws, the IDs after Cushion6, bounce at 0.2 and the cushions at 1.0; the
                // cut-off is a position in the ID enum, so reordering that enum changes which
                // cushions are soft.
                bumper.Material.Bounciness = cushion.ID > ProxyID.Cushion6 ? 0.2f : 1.0f;

                direction.Normalize();
                Vector3 axis = Vector3.Cross(Vector3.Up, direction);
                axis.Normalize();
                // A capsule's axis is its local Y; rotating 90° about Up × direction turns that
                // axis onto the horizontal cushion direction.
                bumper.Orientation = Quaternion.CreateFromAxisAngle(axis, MathHelper.PiOver2);

                // The cushion and pocket IDs stored in Tag identify which proxy element a physics
                // body stands for.
                bumper.Tag = cushion.ID;
                // Each bumper gets its own new CollisionRules object instead of sharing one.
                bumper.CollisionInformation.CollisionRules = new BEPU.CollisionRuleManagement.CollisionRules();
                physicsSystem.Add(bumper);
                physicalCushions.Add(bumper);
            }
            BEPU.Entities.Prefabs.Sphere billiardPocket;
            foreach (Sphere pocket in Proxy.Pocket)
            {
                // Pockets are spheres added to the space and also collected for the balls' use.
                billiardPocket = new BEPU.Entities.Prefabs.Sphere(pocket.Center, pocket.Radius);
                billiardPocket.Tag = pocket.ID;
                physicsSystem.Add(billiardPocket);
                physicalPockets.Add(billiardPocket);
            }
        }

        #endregion

        protected override void BeginRun()
        {
            // State setup runs once the game loop is about to start, and its teardown once the
            // loop has ended.
            InitializeState();
        }

        protected override void EndRun()
        {
            FinalizeState();
        }

        protected override void UnloadContent()
        {
        }

        #region UpdateData
        private void UpdateBackend(GameTime gameTime)
        {
            // Updates first, then drains queued notifications: each pass starts an UPDATE message,
            // OnNotify(ref e) may rewrite it, and a true result dispatches the rewritten ID and
            // parameters.
            OnUpdate(gameTime);
            // The loop exits only once HasNotifyMsg reports an empty queue.
            while (HasNotifyMsg())
            {
                MessageEventArgs e = new MessageEventArgs(Message.UPDATE, 0, 0);
                if (OnNotify(ref e))
                {
                    OnNotify(e.ID, e.Param1, e.Param2);
                }
            }
        }

        private void UpdateView()
        {
            // Without a turn player the previous view matrix stays in use.
            Player player = GetTurnPlayer();
            if (player == null)
            {
                return;
            }

            // The view matrix is rebuilt every frame from the turn player's camera, so each
            // player's own camera decides what is drawn.
            view = Matrix.CreateLookAt(player.Camera.Position, player.Camera.Target, player.Camera.UpVector);
        }

        #endregion
    }
}
