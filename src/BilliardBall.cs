/*
 * Binds one pool ball's BEPUphysics sphere to its XNA model. The constructor builds the body from
 * the proxy's simulation parameters and gives pockets a no-solver rule, so contacts with them are
 * reported without pushing the ball. One static collision handler turns those reports into potting
 * and hitting calls on the turn player, hit and cushion counts, and sounds. Static LoadContent
 * fills the shared texture dictionaries and environment map that Draw and ChangeBallTextures
 * index, so it has to run first. Read sets a target pose that Update eases the body toward, and
 * Write emits its fields in the order Read consumes them.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Billiards
{

    public class BilliardBall : IDrawable, IUpdateable
    {
        /// <summary>
        /// Also stored in body.Tag, which is how the static collision handler tells which ball an
        /// entity is.
        /// </summary>
        private ProxyID id;
        private BEPUphysics.Entities.Prefabs.Sphere body;
        private Model model;

        private bool visible = true;
        private bool selected;
        /// <summary>
        /// True once this ball has been reported against a cushion since RailHitCount was last set
        /// to zero.
        /// </summary>
        private bool hitRail;

        private ShadowDrawer shadowDrawer;
        private Animatable highlightAnimatable;
        private Vector3 highlightColor = Vector3.Zero;

        private static Texture2D FlagSolidTexture;
        private static Texture2D FlagStripeTexture;
        private static TextureCube environmentMap;

        /// <summary>
        /// Shared by every ball: ballHitCount grows on each cue-ball contact with an object ball,
        /// and railHitCount on the first cushion contact of each ball.
        /// </summary>
        private static int ballHitCount = 0;
        private static int railHitCount = 0;
        /// <summary>
        /// Network correction target written by Read; desiredTimeSpan is the time left to reach it,
        /// and zero means no correction is running.
        /// </summary>
        private TimeSpan desiredTimeSpan = TimeSpan.Zero;
        private Vector3 desiredPosition = Vector3.Zero;
        private Quaternion desiredOrientation = Quaternion.Identity;

        /// <summary>
        /// ChangeBallTextures treats flag pixels whose packed value equals this gray as
        /// transparent, so the canvas shows through.
        /// </summary>
        private static Color FlagColorKey = Color.Gray;
        /// <summary>
        /// Current flag for each group; None means the plain canvas with no flag drawn.
        /// </summary>
        private static Nationality flagSolid = Nationality.None;
        private static Nationality flagStripe = Nationality.None;
        /// <summary>
        /// Filled once by LoadContent: Flags holds every nationality from USA up to Count,
        /// DefaultTextures holds the cue ball and balls 1 to 15, and FlagTextures holds balls 1 to
        /// 15, with ball 8 sharing its default texture.
        /// </summary>
        private static Dictionary<Nationality, Texture2D> Flags =
            new Dictionary<Nationality, Texture2D>();
        private static Dictionary<ProxyID, Texture2D> DefaultTextures =
            new Dictionary<ProxyID, Texture2D>();
        private static Dictionary<ProxyID, Texture2D> FlagTextures =
            new Dictionary<ProxyID, Texture2D>();



        #region Properties

        public ProxyID ID
        {
            get { return id; }
        }

        public BEPUphysics.Entities.Prefabs.Sphere Body
        {
            get { return body; }
        }

        public bool Selected
        {
            get { return selected; }
            // While selected, the highlight loops between dim and light gray; Idle stops it.
            set
            {
                selected = value;
                if (selected) highlightAnimatable.State = AnimationState.In;
                else highlightAnimatable.State = AnimationState.Idle;
            }
        }

        public static int BallHitCount
        {
            get { return ballHitCount; }
            set { ballHitCount = value; }
        }

        public bool HitRail
        {
            get { return hitRail; }
            set
            {
                // The shared count rises only while this flag is still false, so repeated cushion
                // reports for one ball in a shot count once.
                if (!HitRail)
                {
                    RailHitCount++;
                }
                hitRail = value;
            }
        }

        public static int RailHitCount
        {
            get { return railHitCount; }
            set
            {
                // Assigning zero first clears HitRail on every ball in the game. Those clears go
                // through HitRail's setter and bump the counter, so the assignment after the loop
                // is what leaves it at zero.
                if (value == 0)
                {
                    foreach (BilliardBall b in BilliardGame.Instance.Balls.Values)
                    {
                        b.HitRail = false;
                    }
                }
                railHitCount = value;
            }
        }

        public static Nationality FlagSolid
        {
            get { return flagSolid; }
            set
            {
                flagSolid = value;
                // ChangeBallTextures advances this with ++; stepping onto the Count sentinel wraps
                // back to None, which returns the group to plain canvases.
                if (flagSolid == Nationality.Count)
                {
                    flagSolid = Nationality.None;
                }
            }
        }

        public static Nationality FlagStripe
        {
            get { return flagStripe; }
            set
            {
                flagStripe = value;
                // Same wrap as FlagSolid, for the stripe group.
                if (flagStripe == Nationality.Count)
                {
                    flagStripe = Nationality.None;
                }
            }
        }

        public static TextureCube EnvironmentMap
        {
            get { return environmentMap; }
        }

        #endregion



        /// <summary>
        /// Needs the proxy to hold a ball entry at index (int)id, and a graphics device to exist
        /// for the shadow drawer.
        /// </summary>
        public BilliardBall(ProxyID id, Model model, List<BEPUphysics.Entities.Prefabs.Sphere> pockets)
        {
            Proxy proxy = BilliardGame.Instance.Proxy;
            SimParams sim = proxy.SimParams;
            float mass = GetMass(sim);

            body = new BEPUphysics.Entities.Prefabs.Sphere(proxy.Ball[(int)id].Center,
                sim.BallRadius, mass);

            Random r = new Random();
            // Each of yaw, pitch and roll is drawn from [0, 1) and scaled to [0, 2π), so each ball
            // starts showing a random face of its texture.
            Vector3 ypr = new Vector3((float)r.NextDouble(),
                (float)r.NextDouble(), (float)r.NextDouble());
            ypr *= MathHelper.TwoPi;
            body.Orientation = Quaternion.CreateFromYawPitchRoll(
                ypr.X, ypr.Y, ypr.Z);

            body.Material.Bounciness = sim.BallRestitution;
            body.Material.KineticFriction = sim.Friction;
            body.Material.StaticFriction = sim.Friction;
            body.AngularDamping = sim.LinearDamping;

            // The collision handler casts Tag back to ProxyID and ignores entities without a tag.
            body.Tag = id;
            // With collision rule "no solver" specified, objects can pass other objects transparently.
            ObservableDictionary<CollisionRules, CollisionRule> collisionRules =
                new ObservableDictionary<CollisionRules,CollisionRule>();
            // Each pocket's rule set maps to NoSolver. The pair is still detected and raises
            // InitialCollisionDetected, which is how potting is noticed, but no contact response
            // is applied.
            foreach (BEPUphysics.Entities.Prefabs.Sphere s in pockets)
            {
                collisionRules.Add(s.CollisionInformation.CollisionRules, CollisionRule.NoSolver);
            }
            body.CollisionInformation.CollisionRules.Specific = collisionRules;

            // Register event handlers from BEPUphysics.
            body.CollisionInformation.Events.InitialCollisionDetected += EventManager_InitialCollisionDetected;

            this.id = id;
            this.model = model;

            shadowDrawer = new ShadowDrawer(BilliardGame.Instance.Graphics.GraphicsDevice);
            highlightAnimatable = new Animatable(this, Color.DimGray, Color.LightGray, Color.DimGray,
                AnimatableMode.Loop, 0.0f);
            highlightAnimatable.State = AnimationState.Idle;

            // The target starts at the current pose with a zero time span, so Update moves nothing
            // until Read supplies network state.
            desiredPosition = body.Position;
            desiredOrientation = body.Orientation;
        }

        /// <summary>
        /// Sphere volume 4/3·π·r³ times Density scaled by 0.0001. For example, radius 1 and Density
        /// 10000 give a density of 1 and a mass of about 4.19.
        /// </summary>
        private static float GetMass(SimParams sim)
        {
            float density = sim.Density * 0.0001f;
            return (float)Math.PI * 4.0f / 3.0f * sim.BallRadius
                * sim.BallRadius * sim.BallRadius * density;
        }

        #region Collision

        /// <summary>
        /// Static, so one handler serves every ball; collidable1 is the ball that raised the event
        /// and collidable2 the other party.
        /// </summary>
        private static void EventManager_InitialCollisionDetected(
            EntityCollidable collidable1, Collidable collidable2,
            BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler collisionPair)
        {
            // See specifically what this entity is colliding with.
            EntityCollidable otherEntityAsCollidable = collidable2 as EntityCollidable;
            if (otherEntityAsCollidable != null)
            {
                Entity e1 = collidable1.Entity;
                Entity e2 = otherEntityAsCollidable.Entity;

                // Untagged entities are skipped, so only bodies given a ProxyID take part.
                if (e1.Tag == null || e2.Tag == null) return;

                ProxyID i1 = (ProxyID)e1.Tag;
                ProxyID i2 = (ProxyID)e2.Tag;

                if (i1 > i2) return; // Handle only once per pair

                // Both entities of the collision were registered, so we can check both.
                // We will not handle anything but entity collisions.

                // Pocketing in BEPU is non-physical, thus collision sound remains.

                // Sound effect
                Vector3 normal = e1.Position - e2.Position;
                // The centre-to-centre vector becomes a unit normal, and vDiff is the two bodies'
                // relative speed along it.
                normal.Normalize();
                float vDiff = Math.Abs(Vector3.Dot(e1.LinearVelocity, normal)
                    - Vector3.Dot(e2.LinearVelocity, normal));
                // vDiff times 20 is clamped to [0, 1000], truncated to an integer and scaled by
                // 0.001, giving a volume from 0 to 1 in steps of 0.001. For example, vDiff 12.345
                // gives 246.9, then 246, then 0.246; any vDiff of 50 or more plays at full volume.
                float scale = (int)MathHelper.Clamp(vDiff * 20.0f, 0.0f, 1000.0f) * 0.001f;

                // Ids from Pocket1 to Pocket6 mean the ball reached a pocket. The turn player is
                // told which ball, and the sound uses a fixed volume instead of the speed-based
                // one.
                if (i2 >= ProxyID.Pocket1 && i2 <= ProxyID.Pocket6) // Pocketed
                {
                    BilliardGame.Instance.GetTurnPlayer().OnPotting(i1);
                    BilliardGame.Instance.PlaySound(SoundType.HittingPocket, 0.5f);
                }
                else
                {
                    // Only a contact with the cue ball first and an object ball second counts as
                    // the turn player's hit.
                    if (i1 == ProxyID.WhiteBall && i2 <= ProxyID.Ball15) // Hitting
                    {
                        BilliardGame.Instance.GetTurnPlayer().OnHitting(i2);
                        ballHitCount++;
                    }

                    // Hitting ball, hitting cushion
                    SoundType type = SoundType.HittingBall;
                    // Any other tagged id above Ball15 plays as a cushion. Object balls mark
                    // HitRail, while the Ball1 bound leaves the cue ball out.
                    if (i2 > ProxyID.Ball15)
                    {
                        type = SoundType.HittingCushion;
                        if (i1 >= ProxyID.Ball1 && i1 <= ProxyID.Ball15)
                        {
                            BilliardGame.Instance.Balls[i1].HitRail = true;
                        }
                    }
                    BilliardGame.Instance.PlaySound(type, scale);
                }
            }
        }

        #endregion

        /// <summary>
        /// An invisible ball draws neither its model nor its shadow.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (!visible) return;

            // Draw the ball
            BallType balltype = BilliardGame.Instance.ItemsConfiguration.BallType;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {

                    // In YellowAndRed mode, object balls use the flag textures built by
                    // ChangeBallTextures; the cue ball always uses its default texture.
                    effect.Parameters["Texture"].SetValue(id != ProxyID.WhiteBall && balltype == BallType.YellowAndRed ?
                        FlagTextures[id] : DefaultTextures[id]);

                    // The emissive color comes from the highlight animation, so a selected ball
                    // pulses.
                    effect.Parameters["EmissiveColor"].SetValue(highlightAnimatable.GetVector3Value());
                    // A single light points straight down at 0.45 intensity on each channel.
                    effect.Parameters["DirLight0Direction"].SetValue(Vector3.Down);
                    effect.Parameters["DirLight0DiffuseColor"].SetValue(
                        0.45f * Vector3.One
                        );


                    // Both effect types take the physics body's world transform, so the drawn ball
                    // follows the simulated position and rotation.
                    if (effect is BasicEffect)
                    {
                        BasicEffect e = (effect as BasicEffect);
                        e.PreferPerPixelLighting = true;
                        e.World = Body.WorldTransform;
                        e.View = BilliardGame.Instance.View;
                        e.Projection = BilliardGame.Instance.Projection;
                        e.LightingEnabled = true;
                    }

                    if (effect is EnvironmentMapEffect)
                    {
                        EnvironmentMapEffect env = (effect as EnvironmentMapEffect);
                        env.World = Body.WorldTransform;
                        env.View = BilliardGame.Instance.View;
                        env.Projection = BilliardGame.Instance.Projection;
                        env.EnvironmentMap = environmentMap;

                        // A quarter of the surface color comes from the environment map
                        // reflection.
                        env.EnvironmentMapAmount = 0.25f;
                        env.EnvironmentMapSpecular = 0.043f * Vector3.One;
                    }
                }
                mesh.Draw();
            }

            // Draw the shadow
            shadowDrawer.Draw(Body.Position);
        }

        #region IDrawable Members

        public int DrawOrder
        {
            get { return 0; }
        }

        public event EventHandler<EventArgs> DrawOrderChanged;

        public bool Visible
        {
            get { return visible; }
            set
            {
                // VisibleChanged fires on every assignment, even when the value is unchanged; Read
                // also assigns through here.
                visible = value;
                if (VisibleChanged != null)
                    VisibleChanged(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> VisibleChanged;

        /// <summary>
        /// Turns a shot into one impulse: a force along the rotated X axis, applied off-centre to
        /// add spin.
        /// </summary>
        public void HandleShot(Shot shot)
        {
            SimParams sim = BilliardGame.Instance.Proxy.SimParams;

            // The shot strength is proportioned to [0, sim.strengthMax].
            // Adjust shot force along heading and pitch.
            Quaternion q = Quaternion.CreateFromYawPitchRoll(shot.Heading, 0.0f, -shot.Pitch);

            float size = BilliardGame.Instance.Proxy.Size;
            float safe = size / 6.0f;

            // Uses the square root of the strength fraction. With StrengthRange.Maximum 10 and
            // Strength 2.5, sqrt(0.25) is 0.5; times 10 and times size/6 (2 for a size of 12)
            // gives 10. So a quarter of the range yields half the full impulse.
            float strength = (float)Math.Sqrt(shot.Strength / sim.StrengthRange.Maximum)
                * sim.StrengthRange.Maximum * safe;

            // Attack force to left right.
            Vector3 f = strength * Vector3.UnitX;
            // Heading becomes yaw and the negated pitch becomes roll, turning the X-axis force
            // toward the aimed direction.
            f = Vector3.Transform(f, q);
            // Rendering spin
            Vector3 spin = 0.75f * new Vector3(0, shot.VerticalSpin / sim.SpinRange.Maximum,
                shot.HorizontalSpin / sim.SpinRange.Maximum) * sim.BallRadius;

            // The contact offset takes vertical and horizontal spin as fractions of
            // SpinRange.Maximum on Y and Z, up to 0.75 radius, and rotates with the shot. Full
            // vertical spin strikes 0.75 r above centre.
            spin = Vector3.Transform(spin, q);

            // Make the ball dynamic
            if (!body.IsDynamic) body.BecomeDynamic(GetMass(sim));

            // Velocities are cleared so the result depends only on this impulse.
            body.LinearVelocity = Vector3.Zero;
            body.AngularVelocity = Vector3.Zero;
            body.ApplyImpulse(body.Position + spin, f);
        }

        #endregion

        #region IEnabled Members

        public bool Enabled
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> EnabledChanged;

        #endregion

        #region IUpdateable Members

        public void Update(GameTime gameTime)
        {
            // Invisible balls are neither corrected nor respotted.
            if (!visible) return;

            // Network resynchronization
            if (desiredTimeSpan > TimeSpan.Zero)
            {
                // A frame longer than the correction time left (a 10 ms pulse against 16 ms
                // frames) completes the move.
                float ratio = Math.Min(1.0f, (float)(gameTime.ElapsedGameTime.TotalMilliseconds
                    / desiredTimeSpan.TotalMilliseconds));
                // With 50 ms left and 16 ms frames, the ratio is 0.32, then 16/34 ≈ 0.47, then
                // 16/18 ≈ 0.89. On the fourth frame only 2 ms remain, so the ratio is 1 and the
                // move completes.
                body.Position = Vector3.Lerp(body.Position, desiredPosition, ratio);
                body.Orientation = Quaternion.Slerp(body.Orientation, desiredOrientation, ratio);
                desiredTimeSpan -= gameTime.ElapsedGameTime;
            }

            // A ball whose Y drops below the bed's D value has left the table and is respotted.
            if (body.Position.Y < BilliardGame.Instance.Proxy.Bed.D)
            {
                BilliardGame.Instance.RespotBall(id);
            }

            // The highlight advances only while the ball is visible.
            highlightAnimatable.Update(gameTime);
        }

        public int UpdateOrder
        {
            get { return 0; }
        }

        public event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region Content Management

        /// <summary>
        /// Must run once before any ball is drawn; each Dictionary.Add here throws on a second
        /// call. Asset names are built from enum names, so ProxyID.Ball1 loads Textures\colorBall1.
        /// </summary>
        internal static void LoadContent(GraphicsDevice device)
        {
            ContentManager content = BilliardGame.Instance.Content;

            FlagSolidTexture = content.Load<Texture2D>(@"Textures\Flags\DefaultSolid");
            FlagStripeTexture = content.Load<Texture2D>(@"Textures\Flags\DefaultStripe");
            
            for (Nationality i = Nationality.USA; i < Nationality.Count; i++)
            {
                Texture2D flag = content.Load<Texture2D>(@"Textures\Flags\" + i);
                Flags.Add(i, flag);
            }

            DefaultTextures.Add(ProxyID.WhiteBall,
                content.Load<Texture2D>(@"Textures\whiteball"));

            for (ProxyID i = ProxyID.Ball1; i <= ProxyID.Ball15; i++)
            {
                Texture2D texture = content.Load<Texture2D>(@"Textures\color" + i);
                DefaultTextures.Add(i, texture);
            }

            // Prepare a blank canvas from the base texture.
            Texture2D canvas = content.Load<Texture2D>(@"Textures\Flags\DefaultSolid");
            // Each solid ball gets its own texture holding a copy of the DefaultSolid pixels, so
            // ChangeBallTextures can later write into it. Ball 8 reuses its default texture and
            // never gets a flag.
            uint[] data = new uint[canvas.Width * canvas.Height];
            canvas.GetData<uint>(data);

            // Draw a flag on the background for solid balls.
            for (ProxyID i = ProxyID.Ball1; i < ProxyID.Ball8; i++)
            {
                Texture2D ballCanvas = new Texture2D(device,
                    canvas.Width, canvas.Height);
                ballCanvas.SetData<uint>(data);
                FlagTextures.Add(i, ballCanvas);
            }
            FlagTextures.Add(ProxyID.Ball8, DefaultTextures[ProxyID.Ball8]);

            // Prepare a blank canvas from the base texture.
            Texture2D stripeCanvas = content.Load<Texture2D>(@"Textures\Flags\DefaultStripe");
            // Stripes 9 to 15 each get a separate copy of the DefaultStripe pixels in the same
            // way.
            uint[] stripeData = new uint[stripeCanvas.Width * stripeCanvas.Height];
            stripeCanvas.GetData<uint>(stripeData);

            // Draw a flag on the background for stripe balls.
            for (ProxyID i = ProxyID.Ball9; i <= ProxyID.Ball15; i++)
            {
                Texture2D ballCanvas = new Texture2D(device,
                    stripeCanvas.Width, stripeCanvas.Height);
                ballCanvas.SetData<uint>(stripeData);
                FlagTextures.Add(i, ballCanvas);
            }
            
            // Six faces are cast from 0 to 5 onto CubeMapFace. Each image must hold as many pixels
            // as a 32 by 32 face for SetData to accept it.
            environmentMap = new TextureCube(device, 32, false, SurfaceFormat.Color);
            for (int i = 0; i <= 5; i++)
            {
                Texture2D temp = content.Load<Texture2D>(
                    @"Textures\cubemap" + i);
                Color[] data32 = new Color[temp.Width * temp.Height];
                temp.GetData<Color>(data32);
                environmentMap.SetData<Color>((CubeMapFace)i, data32);
            }
        }

        /// <summary>
        /// Advances the group's flag and rebuilds its seven textures. Solids covers balls 1 to 7;
        /// any other group value is handled as stripes, balls 9 to 15.
        /// </summary>
        internal static void ChangeBallTextures(BallGroup group)
        {
            Nationality which = Nationality.None;
            Texture2D canvas = null;
            ProxyID begin, end;
            if (group == BallGroup.Solids)
            {
                FlagSolid++;
                which = FlagSolid;
                canvas = FlagSolidTexture;
                begin = ProxyID.Ball1;
                end = ProxyID.Ball7;
            }
            else // (group == BallGroup.Stripes)
            {
                FlagStripe++;
                which = FlagStripe;
                canvas = FlagStripeTexture;
                begin = ProxyID.Ball9;
                end = ProxyID.Ball15;
            }

            // The flag is read into an array of the canvas size, so each flag must match the
            // canvas dimensions.
            int width = canvas.Width;
            int height = canvas.Height;
            uint[] canvasData = new uint[width * height];
            canvas.GetData<uint>(canvasData);

            uint[] flagData = new uint[width * height];
            if (which != Nationality.None)
                Flags[which].GetData<uint>(flagData);

            uint[] texData = new uint[width * height];

            for (ProxyID i = begin; i <= end; i++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int p = y * width + x;
                        // A pixel takes the canvas color when no flag is set or the flag pixel
                        // equals the gray key; otherwise the flag color wins.
                        if (which == Nationality.None ||
                            flagData[p] == FlagColorKey.PackedValue)
                        {
                            texData[p] = canvasData[p];
                        }
                        else
                        {
                            texData[p] = flagData[p];
                        }
                    }
                }
                // texData is identical for every ball in the range, so all of the group's balls
                // show the same composite.
                FlagTextures[i].SetData<uint>(texData);
            }
        }

        #endregion

        #region Network Synchronization

        /// <summary>
        /// Reads in the order Write emits: id, visibility, position, orientation. A packet for
        /// another ball throws. The pose is not applied at once; Update blends toward it over one
        /// TimespanPerPulse.
        /// </summary>
        internal void Read(PacketReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (id != (ProxyID)reader.ReadInt32())
                throw new InvalidOperationException("Inconsistent ProxyID");
            Visible = reader.ReadBoolean();
            desiredPosition = reader.ReadVector3();
            desiredOrientation = reader.ReadQuaternion();
            desiredTimeSpan = BilliardGame.Instance.TimespanPerPulse;
        }

        /// <summary>
        /// Sends the live body pose, not the pending correction target.
        /// </summary>
        internal void Write(PacketWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.Write((Int32)ID);
            writer.Write(Visible);
            writer.Write(Body.Position);
            writer.Write(Body.Orientation);
        }

        #endregion

    }
}
