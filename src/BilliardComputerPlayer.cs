using System;
using System.Collections;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;

namespace Billiards
{
    /// <summary>
    /// Represents a computer player.
    /// </summary>
    public class BilliardComputerPlayer : BilliardLocalPlayer
    {
        /// <summary>
        /// Only Hard aims exactly; Easy and Medium add a random heading error in CalculateShot.
        /// </summary>
        private GameDifficulty difficulty;

        /// <summary>
        /// Constructs a <see cref="BilliardComputerPlayer"/> object instance
        /// with the specified <see cref="GamerServices.GameDifficulty"/>.
        /// </summary>
        /// <param name="difficulty">
        /// The <see cref="GamerServices.GameDifficulty"/>
        /// to initialize for.
        /// </param>
        public BilliardComputerPlayer(
            BilliardGame game, string gamertag, PlayerIndex playerIndex, GameDifficulty difficulty)
            : base(game, 0, gamertag, playerIndex)
        {
            this.difficulty = difficulty;
        }

        public override PlayerType PlayerType
        {
            get
            {
                return PlayerType.Computer;
            }
        }

        /// <summary>
        /// Bit i is set when ball i belongs to this player's range, is still on the table, and has
        /// at least one pocket with a valid cut angle and clear paths. The result is all false when
        /// the cue ball (bit 0) has been potted.
        /// </summary>
        private BitArray PottableBallBits
        {
            get
            {
                BitArray pottableBallList = new BitArray(16, false);

                if (mGame.RuleTurnStatus.PottedBallBitset[(int)ProxyID.WhiteBall])
                    return pottableBallList;

                ProxyID firstBallId = ProxyID.WhiteBall;
                ProxyID lastBallId = ProxyID.WhiteBall;
                this.GetBallRange(out firstBallId, out lastBallId);

                Vector3 whiteBallPos = mGame.Balls[ProxyID.WhiteBall].Body.Position;

                for (int i = (int)firstBallId; i <= (int)lastBallId; i++)
                {
                    if (mGame.RuleTurnStatus.PottedBallBitset[i] == true)
                        continue;

                    // The eight is only a legal target once the player's group is Eight.
                    if (this.TurnGroup != BallGroup.Eight && (ProxyID)i == ProxyID.Ball8)
                        continue;

                    Vector3 ballPosition = mGame.Balls[(ProxyID)i].Body.Position;
                    foreach (Vector3 pottingTarget in this.Proxy.PottingTarget)
                    {
                        // The hint ball is the spot two radii behind the object ball, on the line
                        // away from the pocket, where the cue ball's centre must be at contact to
                        // send the object ball into the pocket.
                        Vector3 ballToPotter = ballPosition - pottingTarget;

                        ballToPotter.Normalize();
                        ballToPotter *= (2 * this.Proxy.SimParams.BallRadius);

                        Vector3 hintBall = ballPosition + ballToPotter;

                        if (this.CheckShotAngle( // whether we can pot it
                            whiteBallPos, hintBall, pottingTarget) &&

                            /* 
                             * Try a line from whiteBallPos to hintBall
                             * to see whether other balls will get
                             * into the way.
                             */
                            this.CheckShotClearance( 
                            (ProxyID)i, whiteBallPos, hintBall) &&

                            /* 
                             * As will try another line from hintBall to 
                             * pottingTarget.
                             */
                            this.CheckShotClearance(
                            (ProxyID)i, hintBall, pottingTarget))
                        {
                            pottableBallList[i] = true;
                            // One reachable pocket is enough to mark the ball, so the remaining
                            // pockets are skipped.
                            break;
                        }
                    }
                }

                return pottableBallList;
            }
        }

        public override void OnNotify(Message msg, int param1, int param2)
        {
            base.OnNotify(msg, param1, param2);
            switch (msg)
            {
                case Message.ZOOM_IN:
                    this.CalculateShot();
                    // The shot must be computed before CueCoord is copied from ShotCueCoord, or
                    // the cue would aim with the previous shot.
                    CueCoord = ShotCueCoord;
                    break;
                case Message.END_OF_ANIMATION:
                        mGame.DispatchEvent(
                            new MessageEventArgs(Message.SHOOT, 0, 0));
                    break;
            }
        }

        private void CalculateShot()
        {
            shotField = new Shot();
            if (mGame.RuleTurnStatus.Status == MatchStatusType.Foul)
            {
                PositionWhiteball(15.0f);
            }
            /* We can just see the whiteball here. */
            BitArray pottableBallBits = PottableBallBits;

            // Look whether we can pot anything.
            bool canpot = false;
            foreach (bool b in pottableBallBits)
            {
                if (b) { canpot = true; break; }
            }

            /* 
             * Yes, we can, let's calculate the shotField.
             * If there's more than two balls can be potted, 
             * choose the shot with the highest 
             * dot product value.
             */
            if (canpot)
            {
                // Starting at 0.1 rather than 0 rejects near-90-degree cuts; if no ball beats it,
                // the computer pushes out.
                float maximumDotProduct = 0.1f;
                for (ProxyID i = ProxyID.WhiteBall; i <= ProxyID.Ball15; i++)
                {
                    // Each candidate starts from a copy, so a rejected ball never changes
                    // shotField.
                    Shot bestShot = (Shot)shotField.Copy();

                    if (pottableBallBits[(int)i] == false) continue;
                    float dotProduct = this.CalculateShotParameters(
                            i, ref bestShot);
                    if (maximumDotProduct < dotProduct)
                    {
                        shotField = (Shot)bestShot.Copy();
                        maximumDotProduct = dotProduct;
                    }
                }

                // No ball beat the limit: the computer plays a push-out instead.
                if (maximumDotProduct == 0.1f)
                {
                    CalculatePushOut();
                    return;
                }

                // A little bit imprecision as AI goes.
                if (this.difficulty != GameDifficulty.Hard)
                {
                    float bound = (this.difficulty == GameDifficulty.Easy) ?
                        0.1f : 0.025f;
                    // A new Random per shot is seeded from the clock, so two shots computed in the
                    // same tick can receive the same error.
                    Random r = new Random();
                    // NextDouble is in [0,1), so the modulo keeps the error in [0, bound): at most
                    // 0.1 rad on Easy and 0.025 rad on Medium, and always added in the same
                    // direction.
                    float delta = (float)r.NextDouble() % bound;

                    /* 
                     * Nobody's perfect, even the AI.
                     */
                    shotField.Heading += delta;
                }
            }
            else
            {
                // We can't pot anything.
                CalculatePushOut();
            }
        }

        /// <summary>
        /// Position ball nicely if player got fouled.
        /// </summary>
        /// <param name="radius">Distance from the target ball</param>
        private void PositionWhiteball(float radius)
        {
            ProxyID firstBallId = ProxyID.WhiteBall;
            ProxyID lastBallId = ProxyID.WhiteBall;
            this.GetBallRange(out firstBallId, out lastBallId);

            for(ProxyID pid = firstBallId; pid <= lastBallId; pid++)
            {
                BEPUphysics.Entities.Entity entity = 
                    mGame.Balls[pid].Body;
                Vector3 position = entity.Position;

                // Stepping by 10 rad against a limit of 2 pi means only angle 0 is tried, and
                // destination is never applied to the cue ball.
                for (float angle = 0; angle < MathHelper.TwoPi; angle += 10f)
                {
                    Quaternion q = Quaternion.CreateFromYawPitchRoll(angle, 0, 0);
                    Vector3 rotVector = radius * Vector3.UnitX;
                    rotVector = Vector3.Transform(rotVector, q);
                    Vector3 destination = position + rotVector;
                }

            }
        }

        private float CalculateShotParameters(ProxyID target, 
            ref Shot bestShot)
        {
            Vector3 ballPos = 
                mGame.Balls[target].Body.Position;
            Vector3 whiteBallPos = 
                mGame.Balls[ProxyID.WhiteBall].Body.Position;

            // The return value is the cosine between the cue ball's path and the object ball's
            // path to the pocket; 1 means a straight shot and 0 means no pocketable angle was
            // found.
            float maximumDotProduct = 0.0f;
            

            // Try every pottable targets
            foreach (Vector3 pottingTarget in this.Proxy.PottingTarget)
            {
                Vector3 ballToPotter = ballPos - pottingTarget;

                ballToPotter.Normalize();
                ballToPotter *= (2 * this.Proxy.SimParams.BallRadius);

                Vector3 hintBall = ballPos + ballToPotter;

                if (this.CheckShotAngle( // whether we can pot it
                    whiteBallPos, hintBall, pottingTarget) &&

                    /* 
                     * Try a line from whiteBallPos to hintBall
                     * to see whether other balls will get
                     * into the way.
                     */
                    this.CheckShotClearance(
                    target, whiteBallPos, hintBall) &&

                    /* 
                     * As will try another line from hintBall to 
                     * pottingTarget.
                     */
                    this.CheckShotClearance(
                    target, hintBall, pottingTarget))
                {
                    /* 
                     * Yes it's a valid target.
                     * Try to get the dot product.
                     */
                    Shot sh = CalculateShotHeading(
                        whiteBallPos, hintBall);
                    
                    Vector3 whiteBallToBall =
                        hintBall - whiteBallPos;
                    Vector3 ballToTarget =
                        pottingTarget - ballPos;

                    whiteBallToBall.Normalize();
                    ballToTarget.Normalize();

                    float dotproduct = Vector3.Dot(
                        whiteBallToBall, ballToTarget);

                    // Strength grows with the distance to the hint ball, plus the object ball's
                    // travel to the pocket scaled by how thin the cut is. For example, a cue
                    // distance of 10, a pocket distance of 20 and a dot of 0.5 give 10 + 0.5 * 20
                    // = 20, which is then clamped to the default/maximum range.
                    float measurement =
                        (hintBall - whiteBallPos).Length() +
                        (1 - Math.Abs(dotproduct)) *
                        (pottingTarget - hintBall).Length();
                    sh.Strength = MathHelper.Clamp(
                        measurement,
                        this.Proxy.SimParams.DefaultStrength, 
                        this.Proxy.SimParams.StrengthRange.Maximum);

                    /* 
                     * The smaller the dotproduct, the higher
                     * the fault rate.
                     */
                    if (maximumDotProduct < dotproduct)
                    {
                        maximumDotProduct = dotproduct;
                        bestShot = sh;
                    }
                }
            } // end for

            return maximumDotProduct;
        }

        private Shot CalculateShotHeading(
            Vector3 begin, Vector3 end)
        {
            Shot sh = (Shot)Shot.Copy();
            Vector3 headingVector = end - begin;
            headingVector.Normalize();
            // For unit vectors, |h - X|^2 = 2 - 2cos(theta), so 0 means h points along +X and 4
            // means it points opposite; both cases are handled directly to avoid Acos errors at
            // the domain edges.
            float square = (headingVector - Vector3.UnitX).
                LengthSquared();

            if (square < 0.00001)
            {
                sh.Heading = 0;
            }
            else if (Math.Abs(4 - square) < 0.00001)
            {
                sh.Heading = MathHelper.Pi;
            }
            else
            {
                // cos = a.b / |a.b|
                float dotproduct = Vector3.Dot(
                    Vector3.UnitX, headingVector);
                // Acos only yields [0, pi]; the sign from the cross product's Y component extends
                // the heading to (-pi, pi] around the up axis.
                float theta = (float)System.Math.Acos(dotproduct);

                // to decide if the heading is clockwise or counter clockwise
                Vector3 cross = Vector3.Cross(Vector3.UnitX, headingVector);
                if (cross.Y < 0)
                {
                    theta = -theta;
                }

                sh.Heading = theta;
            }

            return sh;
        }

        /// <summary>
        /// Checks shot clearance if there's something interrupted the target
        /// ball to the desired destination to pocket the ball.
        /// </summary>
        /// <param name="ball">The target ball</param>
        /// <param name="begin">The beginning position of a potting line</param>
        /// <param name="end">
        /// The ending position of a potting line
        /// </param>
        /// <returns>true if it's clear to shoot, false otherwise</returns>
        private bool CheckShotClearance(ProxyID ball, Vector3 begin, Vector3 end)
        {
            for (int i = 0; i < mGame.RuleTurnStatus.PottedBallBitset.Length; i++)
            {
                /* 
                 * Skip any potted ones;
                 * Skip white ball as well. 
                 */
                if (mGame.RuleTurnStatus.PottedBallBitset[i] == true ||
                    i == 0)
                    continue;

                // Also skip the proceeding ball itself
                if (i == (int)ball)
                    continue;
                
                /* 
                 * This is a somewhat 
                 * hacky bounding-geometry intersection test.
                 */
                Vector3 ballPos = mGame.Balls[(ProxyID)i].Body.Position;

                // use 2.2.. to disambiguate imprecision
                BoundingSphere sphere = new BoundingSphere(
                    ballPos, 2.2f * this.Proxy.SimParams.BallRadius);

                Vector3 lineVector = end - begin;
                // Only hits closer than the segment end count, so balls beyond the target point do
                // not block. If begin equals end, the length is zero and Normalize gives NaN,
                // which yields no hit.
                float maximum = lineVector.Length();
                lineVector.Normalize();

                Ray r = new Ray(begin, lineVector);
                float? intersects = r.Intersects(sphere);

                if (intersects != null && 
                    (float)intersects < maximum) return false;
            }

            return true;
        }

        private bool CheckShotAngle(Vector3 whiteball, Vector3 hintBall, Vector3 pottingTarget)
        {
            Vector3 begin = hintBall - whiteball;
            Vector3 end = pottingTarget - hintBall;

            begin.Normalize();
            end.Normalize();

            float square = (begin - end).LengthSquared();
            // For unit vectors, |a - b|^2 > 2 means the cosine is below 0. This is the same test
            // as the dot product check below, so a cut of 90 degrees or more is rejected.
            if (square > 2) return false;

            if (Vector3.Dot(begin, end) > 0)
                return true;
            else
                return false;
        }

        private void CalculatePushOut()
        {
            ProxyID firstBallId = ProxyID.WhiteBall;
            ProxyID lastBallId = ProxyID.WhiteBall;
            this.GetBallRange(out firstBallId, out lastBallId);
            
            /* Currently target the lowest ball if not on eight mode */
            ProxyID targetBallId = firstBallId; 
            bool success = false;
            Vector3 whiteBallPos = mGame.Balls[ProxyID.WhiteBall].Body.Position;
            Vector3 ballPos = mGame.Balls[targetBallId].Body.Position;

            // Determine whether we can hit something.
            for (ProxyID i = firstBallId; i <= lastBallId; i++)
            {
                if (mGame.RuleTurnStatus.PottedBallBitset[(int)i] == true)
                    continue;

                // Until a clear ball is found, the target advances to the latest unpotted
                // candidate, so a failed search ends aimed at the last unpotted ball in range.
                if (!success) targetBallId = i;
                // Clearance is tested with the target ball itself as the ball to ignore, so the
                // line to its centre is blocked only by the other balls.
                for (ProxyID bid = ProxyID.Ball1; bid <= ProxyID.Ball15;
                    bid++)
                {
                    if (bid >= firstBallId &&
                        bid <= lastBallId)
                        continue;
                    ballPos = mGame.Balls[i].Body.Position;
                    if (this.CheckShotClearance(
                            i, whiteBallPos, ballPos))
                    { 
                        /*
                         * Yes, we can hit that sucker. OVERKILL.
                         */
                        success = true;
                        break;
                    }
                    // The test's arguments do not depend on bid, so one run answers for them all.
                    break;
                }

                if (success) break;
            }

            // If every ball in the range is potted, ballPos stays at the first ball's position.
            this.Shot = CalculateShotHeading(whiteBallPos, ballPos);
            float l = (ballPos - whiteBallPos).Length();
            // Strength is the straight distance to the target ball, clamped to the full strength
            // range.
            shotField.Strength = MathHelper.Clamp(l,
                this.Proxy.SimParams.StrengthRange.Minimum, 
                this.Proxy.SimParams.StrengthRange.Maximum);

            Program.WriteLine("AI will do a pushout.");
        }
    }
}
