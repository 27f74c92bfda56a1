/*
 * Tests the camera and menu animations through their public results: one quadratic Bézier curve
 * sampled at its ends and middle, and Animatable values stepped through In, Stay, Out and Idle by
 * handing Update a fixed elapsed time per frame.
 */
using System;
using Microsoft.Xna.Framework;
using Billiards;
using Billiards.Base.Math;
using Xunit;

namespace Billiards.Tests
{
    /// <summary>
    /// The curves and fades that move the camera and the menus.
    /// </summary>
    public class AnimationTests
    {
        /// <summary>
        /// Only the elapsed time is set, because the tests step each animation by that amount; the
        /// total time stays zero.
        /// </summary>
        static GameTime Frame(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        [Fact]
        public void BezierPathRunsFromFirstToLastPointThroughTheWeightedMiddle()
        {
            QuadraticCurve curve = new QuadraticCurve();
            curve.MakeBezier();
            curve.ControlPoints = new Vector4[]
            {
                new Vector4(0, 0, 0, 1), new Vector4(10, 20, 0, 1), new Vector4(20, 0, 0, 1)
            };

            Assert.Equal(Vector3.Zero, curve.GetInterpolatedValue(0));
            Assert.Equal(new Vector3(20, 0, 0), curve.GetInterpolatedValue(1));
            // With all weights 1, the middle is 0.25·(0,0) + 0.5·(10,20) + 0.25·(20,0) = (10,10),
            // so the curve stays below its middle control point.
            Assert.Equal(new Vector3(10, 10, 0), curve.GetInterpolatedValue(0.5f));
            // The tangent at the middle points from the first to the last control point.
            Assert.Equal(new Vector3(20, 0, 0), curve.GetInterpolatedDerivative(0.5f));
        }

        [Fact]
        public void FadeRisesHoldsFallsAndEndsIdle()
        {
            object owner = new object();
            object ended = null;
            Animatable fade = new Animatable(owner, Color.Transparent, Color.White, Color.Black,
                AnimatableMode.Forward, 1.0f);
            fade.OutEnded += (sender, e) => ended = sender;

            // Before any state is set, the value is the third color, Black, not the first or
            // second.
            Assert.Equal(Color.Black.ToVector4(), fade.GetVector4Value());
            fade.State = AnimationState.In;
            fade.Update(Frame(250));
            // After 250 ms the alpha is checked only against a wide range, so the test does not
            // depend on the exact shape of the fade.
            Assert.InRange(fade.GetVector4Value().W, 0.1f, 0.9f);
            // 550 ms in all is enough to finish In and hold White.
            fade.Update(Frame(300));
            Assert.Equal(AnimationState.Stay, fade.State);
            Assert.Equal(Color.White.ToVector4(), fade.GetVector4Value());
            // Two 600 ms frames move it from Stay to Out, and one more ends Out in Idle, raising
            // OutEnded with the owner given at construction as sender.
            fade.Update(Frame(600));
            fade.Update(Frame(600));
            Assert.Equal(AnimationState.Out, fade.State);
            fade.Update(Frame(600));
            Assert.Equal(AnimationState.Idle, fade.State);
            Assert.Same(owner, ended);
        }

        [Fact]
        public void StayModeHoldsUntilSetFromOutsideAndLoopModeRestarts()
        {
            // The cue's animation: four arguments mean Stay mode, held until the game ends it.
            Animatable cue = new Animatable(this, Color.Black, Color.White, Color.Black);
            cue.State = AnimationState.In;
            cue.Update(Frame(600));
            // 2400 ms in all, far past In, yet the state stays Stay.
            cue.Update(Frame(900));
            cue.Update(Frame(900));
            Assert.Equal(AnimationState.Stay, cue.State);

            Animatable pulse = new Animatable(this, Color.Black, Color.White, Color.Black,
                AnimatableMode.Loop);
            pulse.State = AnimationState.Out;
            // In Loop mode, finishing Out starts In again instead of ending in Idle.
            pulse.Update(Frame(600));
            Assert.Equal(AnimationState.In, pulse.State);
        }
    }
}
