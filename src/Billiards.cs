/*
 * Statistics holds the scoring constants and an experience table, and GetExpLevelAndPoint turns a
 * point total into a level plus the points left inside that level. Local players report hitting,
 * potting and aiming to the game as dispatched messages. The human player loads its profile and
 * writes its gamertag into the shared rule turn status when it is built. On each update with input
 * enabled, it turns gamepad state into shot strength, spin, pitch, heading, zoom and white ball
 * moves. UpdateHint casts a ray from the white ball to the nearest ball or cushion and stores the
 * contact point, path and target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.GamerServices;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace Billiards
{
    public static class Statistics
    {
        public static int PointPerShot = 10;
        public static int PointPerSunk = 50;
        public static int TokenPerSunk = 100;
        /// <summary>
        /// Backing store for PointPerLevel, shared by every caller; it is filled only through the
        /// PointPerLevel getter.
        /// </summary>
        private static readonly Dictionary<ExpLevel, int> pointPerLevel = new Dictionary<ExpLevel, int>();
        public static Dictionary<ExpLevel, int> PointPerLevel
        {
            get
            {
                // The table is filled on first access, and every key from L1 to L10 must be
                // present. GetExpLevelAndPoint indexes every level below Count, so a missing key
                // would throw KeyNotFoundException.
                if (pointPerLevel.Count == 0)
                {
                    pointPerLevel.Add(ExpLevel.L1, 0);
                    pointPerLevel.Add(ExpLevel.L2, 1000);
                    pointPerLevel.Add(ExpLevel.L3, 2000);
                    pointPerLevel.Add(ExpLevel.L4, 3000);
                    pointPerLevel.Add(ExpLevel.L5, 5000);
                    pointPerLevel.Add(ExpLevel.L6, 8000);
                    pointPerLevel.Add(ExpLevel.L7, 13000);
                    pointPerLevel.Add(ExpLevel.L8, 21000);
                    pointPerLevel.Add(ExpLevel.L9, 34000);
                    pointPerLevel.Add(ExpLevel.L10, 55000);
                }
                return pointPerLevel;
            }
        }
        /// <param name="point">total point</param>
        /// <param name="level">starts from L1 to L10</param>
        public static void GetExpLevelAndPoint(ref int point, ref int level)
        {
            for (ExpLevel i = ExpLevel.L1; i < ExpLevel.Count; i++)
            {
                point -= PointPerLevel[i];
                level = (int)i;
                // For the last level there is no next key, so the loop carries on until Count
                // without breaking.
                ExpLevel key = i + 1;
                if (PointPerLevel.ContainsKey(key) && point < PointPerLevel[key])
                {
                    break;
                }
            }
            level += 1;
        }

    }


    /// <summary>
    /// Each override dispatches one game message, with the ball ID as the first parameter and zero
    /// as the second.
    /// </summary>
    public class BilliardLocalPlayer : Player
    {
        public BilliardLocalPlayer(BilliardGame game, byte id, string gamertag, Microsoft.Xna.Framework.PlayerIndex playerIndex)
            : base(game, id, gamertag, playerIndex)
        {

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void OnHitting(ProxyID ball)
        {
            mGame.DispatchEvent(new MessageEventArgs(Message.HITTING, (int)ball, 0));
        }

        public override void OnPotting(ProxyID ball)
        {
            mGame.DispatchEvent(new MessageEventArgs(Message.POTTING, (int)ball, 0));
        }

        public override void Aim()
        {
            mGame.DispatchEvent(new MessageEventArgs(Message.AIM, 0, 0));
        }
    }


    public class BilliardHumanPlayer : BilliardLocalPlayer
    {
        /// <summary>
        /// Assigned from Proxy in the constructor; UpdateHint gives it a new Ball array on every
        /// call and reads ball positions only from that array.
        /// </summary>
        private Proxy hintProxy;
        
        private readonly PlayerIndex controllerIndex;

        public PlayerIndex ControllerIndex
        {
            get { return controllerIndex; }
        }
        
        private readonly Profile oldProfile;

        public Profile OldProfile
        {
            get { return oldProfile; }
        }

        #region Constructor

        /// <summary>
        /// LoadProfile is called twice for the same gamertag, once for Profile and once for
        /// OldProfile, and both get the same index. The rule turn status is edited locally and then
        /// stored back with SetRuleTurnStatus.
        /// </summary>
        public BilliardHumanPlayer(BilliardGame game, byte id, string gamertag, PlayerIndex playerIndex, PlayerIndex controllerIndex) : base(game, id, gamertag, playerIndex)
        {
            hintProxy = Proxy;
            Profile profile = game.LoadProfile(gamertag);
            profile.Index = playerIndex;
            Profile = profile;
            oldProfile = game.LoadProfile(gamertag);
            oldProfile.Index = playerIndex;

            RuleTurnStatus status = game.RuleTurnStatus;
            // A slot no player has filled yet holds an empty tag; a tag already there stays, so a
            // second local player keeps the first one's.
            if (status.PlayerOneTag == null) status.PlayerOneTag = "";
            if (status.PlayerTwoTag == null) status.PlayerTwoTag = "";
            if (playerIndex == PlayerIndex.One)
                status.PlayerOneTag = gamertag;
            else
                status.PlayerTwoTag = gamertag;
            game.SetRuleTurnStatus(status);

            this.controllerIndex = controllerIndex;
        }

        #endregion

        public override PlayerType PlayerType
        {
            get
            {
                return PlayerType.Human;
            }
        }

        #region Input
        protected override void OnGamePadPropertyChanged(GamePadTriggers triggers)
        {
            //the right trigger sends a button press
            if (triggers.Right > 0.0f)
            {
                // The right trigger's button mask is sent with PRESS_BUTTON when the trigger is
                // pulled.
                mGame.DispatchEvent(new MessageEventArgs(Message.PRESS_BUTTON, (int)Microsoft.Xna.Framework.Input.Buttons.RightTrigger, 0));
            }
            base.OnGamePadPropertyChanged(triggers);
        }
        #endregion

        #region Player Data
        public override Coord CueCoord
        {
            get
            {
                return base.CueCoord;
            }
            set
            {
                base.CueCoord = value;
                // Every assignment raises a CueCoord change, which the override of
                // RaisePropertyChanged turns into a sync request first. UpdateInput assigns
                // CueCoord on every call.
                RaisePropertyChanged(PlayerDataType.CueCoord);
            }
        }
        #endregion

        #region Update

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (InputEnabled)
            {
                UpdateInput();
            }
        }

        /// <summary>
        /// ZOOM_IN disables input and then runs UpdateInput once more, so the RightShoulder
        /// selection check is skipped on that pass. Input stays off until END_OF_ANIMATION arrives.
        /// </summary>
        public override void OnNotify(Message msg, int param1, int param2)
        {
            base.OnNotify(msg, param1, param2);
            switch (msg)
            {
                case Message.ZOOM_IN:
                    InputEnabled = false;
                    UpdateInput();
                    break;

                case Message.END_OF_ANIMATION:
                    InputEnabled = true;
                    break;
            }
        }
        public override void UpdateHint()
        {
            // The hint proxy gets its own array of all sixteen balls, indexed by ProxyID. The loop
            // fills entries from WhiteBall through Ball15.
            hintProxy.Ball = new Sphere[16];
            // The ID is used as the array index at 219, so these IDs must lie within 0 to 15.
            for (ProxyID i = ProxyID.WhiteBall; i <= ProxyID.Ball15; ++i)
            {
                BilliardBall ball = mGame.Balls[i];
                Sphere sphere = new Sphere();
                sphere.ID = i;
                sphere.Center = ball.Body.Position;
                // The radius is doubled so that the ray reaching this sphere means the white
                // ball's centre is two radii from the ball's centre, which is where the two balls
                // touch.
                sphere.Radius = 2 * Proxy.SimParams.BallRadius;
                hintProxy.Ball[(int) i] = sphere;
            }

            Vector3 whitePosition = mGame.Balls[ProxyID.WhiteBall].Body.Position;
            Vector3 headingVector = Vector3.UnitX;

            // Heading is an angle in radians about the up axis. A heading of 0 aims along +X, and
            // a heading of π/2 turns +X into −Z.
            Quaternion headingRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, Shot.Heading);
            headingVector = Vector3.Transform(headingVector, headingRotation);

            float t = Single.MaxValue;
            bool intersected = false;

            Ray shotLine = new Ray(whitePosition, headingVector);
            // Cleared first so that a shot line that hits nothing leaves a zero hint point and an
            // empty path.
            HintBall = Vector3.Zero;
            HintPath = new BallPath();
            Sphere fatSphereIntersection = new Sphere();
            foreach (Sphere s in hintProxy.Ball)
            {
                if (s.ID == ProxyID.WhiteBall) continue;

                // The sphere is padded by a further 10 percent, to 2.2 ball radii.
                BoundingSphere fatSphere = new BoundingSphere(s.Center, 1.1f * s.Radius);
                float? shotIntersection = shotLine.Intersects(fatSphere);

                if (shotIntersection.HasValue)
                {
                    Vector3 directVector = s.Center - whitePosition;
                    directVector.Normalize();

                    float dot = Vector3.Dot(directVector, headingVector);
                    // Skips balls whose centre lies behind the heading.
                    if (dot < 0)
                        continue;

                    // t keeps the smallest hit distance found so far, starting from MaxValue, and
                    // fatSphereIntersection records the ball at that distance.
                    float lengthOfS = MathHelper.Min(t, shotIntersection.Value);
                    if (shotIntersection.Value < t)
                    {
                        fatSphereIntersection = s;
                    }

                    t = lengthOfS;
                    intersected = true;
                }
            }

            float? bedIntersection;
            // When no ball is in the way, four boxes 10 units thick and spanning d ± 10 in height
            // are placed outside the top, bottom, left and right edges of the bed rectangle. The
            // Rectangle's Top and Bottom are used as Z.
            if (!intersected)
            {
                Rectangle bedBoundary = BilliardGame.Instance.BedBoundary;
                float d = BilliardGame.Instance.Proxy.Bed.D;

                List<BoundingBox> bedBoxes = new List<BoundingBox>();
                Vector3 p1 = new Vector3(bedBoundary.Left, d - 10, bedBoundary.Top - 10);
                Vector3 p2 = new Vector3(bedBoundary.Right, d + 10, bedBoundary.Top);
                bedBoxes.Add(new BoundingBox(p1, p2));

                p1 = new Vector3(bedBoundary.Left, d - 10, bedBoundary.Bottom);
                p2 = new Vector3(bedBoundary.Right, d + 10, bedBoundary.Bottom + 10);
                bedBoxes.Add(new BoundingBox(p1, p2));

                p1 = new Vector3(bedBoundary.Left - 10, d - 10, bedBoundary.Top);
                p2 = new Vector3(bedBoundary.Left, d + 10, bedBoundary.Bottom);
                bedBoxes.Add(new BoundingBox(p1, p2));

                p1 = new Vector3(bedBoundary.Right, d - 10, bedBoundary.Top);
                p2 = new Vector3(bedBoundary.Right + 10, d + 10, bedBoundary.Bottom);
                bedBoxes.Add(new BoundingBox(p1, p2));

                // The boxes are tried in list order, and the first one the ray meets ends the
                // search.
                foreach (BoundingBox box in bedBoxes)
                {
                    bedIntersection = shotLine.Intersects(box);
                    if (bedIntersection.HasValue)
                    {
                        Vector3 bedIntersectPoint = shotLine.Position + bedIntersection.Value * shotLine.Direction;
                        Vector3 directVector = bedIntersectPoint - whitePosition;

                        // The squared distance from the white ball to the hit point is compared
                        // with BallRadius. Within it, the loop stops without recording a hit.
                        if (directVector.LengthSquared() <= Proxy.SimParams.BallRadius)
                            break;

                        t = bedIntersection.Value;
                        intersected = true;
                        break;
                    }
                }
            }

            if (intersected)
            {
                // The contact point lies on the shot line at distance t from the white ball. The
                // path is a straight line whose middle control point is the midpoint.
                Vector3 ballTouchBoundary = shotLine.Position + t * shotLine.Direction;
                HintBall = ballTouchBoundary;

                BallPath path = new BallPath();
                path.P1 = whitePosition;
                path.P2 = 0.5f * (ballTouchBoundary + whitePosition);
                path.P3 = HintBall;
                HintPath = path;

                HintTarget = HintBall;
                // Step 237 never records the white ball, so a recorded ball moves the target to
                // that ball's centre instead of the contact point.
                if (fatSphereIntersection.ID != ProxyID.WhiteBall)
                {
                    HintTarget = fatSphereIntersection.Center;
                }
            }
        }

        private void UpdateInput()
        {
            const float MAX_PITCH = 20.0f;
            const float MAX_ZOOM = 1.0f;

            Shot shot = Shot;
            CueCoord = ShotCueCoord;
            // The left trigger slows every adjustment. Released, it gives 0.1 × 1 = 0.1; fully
            // pulled, the clamp stops at 0.1 and gives 0.01.
            float distanceScalar = 0.1f * MathHelper.Clamp(1 - Triggers.Left, 0.1f, 1.0f);
            // Only one mode acts per update, in priority order A (strength), X (spin), Y (pitch),
            // and otherwise aiming.
            if (Buttons.A == ButtonState.Pressed)
            {
                // With the stick fully right and no trigger, strength rises by 10 per update
                // before the clamp.
                shot.Strength += ThumbSticks.Left.X * distanceScalar * 100.0f;
                shot.Strength = MathHelper.Clamp(shot.Strength, Proxy.SimParams.StrengthRange.Minimum, Proxy.SimParams.StrengthRange.Maximum);

            }
            else if (Buttons.X == ButtonState.Pressed)
            {
                shot.HorizontalSpin += ThumbSticks.Left.X * distanceScalar * 100.0f;
                shot.VerticalSpin += ThumbSticks.Left.Y * distanceScalar * 100.0f;
                float len = new Vector2(shot.HorizontalSpin, shot.VerticalSpin).Length();
                // Scales the spin vector back onto a circle of radius SpinRange.Maximum and keeps
                // its direction. For example, (30, 40) has length 50, and with a maximum of 25 it
                // becomes (15, 20).
                if (len > Proxy.SimParams.SpinRange.Maximum)
                {
                    shot.HorizontalSpin = shot.HorizontalSpin * (Proxy.SimParams.SpinRange.Maximum / len);
                    shot.VerticalSpin = shot.VerticalSpin * (Proxy.SimParams.SpinRange.Maximum / len);
                }
            }
            else if (Buttons.Y == ButtonState.Pressed)
            {
                // With the stick fully up and no trigger, pitch rises by 0.1 × 20 = 2 degrees per
                // update. The pitch range is given in degrees and converted before clamping.
                shot.Pitch += MathHelper.ToRadians(ThumbSticks.Left.Y * distanceScalar * MAX_PITCH);
                shot.Pitch = MathHelper.Clamp(shot.Pitch, MathHelper.ToRadians(Proxy.SimParams.PitchRange.Minimum), MathHelper.ToRadians(Proxy.SimParams.PitchRange.Maximum));
            }
            else
            {
                if (InputEnabled)
                {
                    // Holding RightShoulder sets BallsSelected and releasing it clears it; each
                    // change happens once per transition.
                    if (Buttons.RightShoulder == ButtonState.Pressed && !BallsSelected)
                        BallsSelected = true;
                    else if (Buttons.RightShoulder == ButtonState.Released && BallsSelected)
                        BallsSelected = false;
                }

                // Without inversion, right stick X turns the heading the opposite way: a full push
                // with no trigger changes it by −0.02 radians per update.
                float invertedX = Profile.InvertHorizontal ? distanceScalar : -distanceScalar;
                float invertedY = Profile.InvertVertical ? -distanceScalar : distanceScalar;
                shot.Heading += ThumbSticks.Right.X * invertedX * 0.2f;

                if (ThumbSticks.Right.Y != 0.0f)
                {
                    // Zoom changes only while right stick Y is off centre, and stays within 0 to
                    // MAX_ZOOM.
                    ZoomFactor += ThumbSticks.Right.Y * invertedY;
                    ZoomFactor = MathHelper.Clamp(ZoomFactor, 0, MAX_ZOOM);
                }

                if (mGame.IsInState(BilliardState.AimState))
                    Camera = AimCamera;

                // The left stick moves the white ball by up to 10 × 0.1 = 1 unit per update on
                // each axis.
                mGame.PositionWhiteball(Camera, ThumbSticks.Left.X * distanceScalar * 10.0f, ThumbSticks.Left.Y * distanceScalar * 10.0f);

            }
            // The edited shot is assigned back to Shot before the game refreshes its shot controls
            // for this player.
            Shot = shot;
            mGame.UpdateShotControls(this);

        }

        #endregion

        public override void RaisePropertyChanged(PlayerDataType type)
        {
            // The sync request is made before the base class raises the change.
            RequestSync(type);
            base.RaisePropertyChanged(type);
        }
    }


}
