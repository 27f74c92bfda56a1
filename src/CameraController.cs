/*
 * Moves the turn player's camera between two views and blends the result toward a top-down view.
 * OnNotify picks the source and target cameras on zoom messages, builds curved paths between them,
 * and sets the animation state and duration on start messages. Update then advances a timer each
 * frame, moves the camera along those paths, and dispatches END_OF_ANIMATION when the timer runs
 * out. A separate animatable value, switched by TransitToTopView and TransitFromTopView, gives a
 * weight that mixes the camera with the top-view camera.
 */
using System;

using Microsoft.Xna.Framework;

using Billiards.Base.Math;

namespace Billiards
{
    public class CameraController
    {
        private BilliardGame game;

        private Camera sourceCamera;
        private Camera targetCamera;
        private Camera topViewCamera;

        private TimeSpan time;
        private TimeSpan duration;

        /// <summary>
        /// The W component of its value is the weight toward topViewCamera. In XNA's color vectors,
        /// Transparent gives a W of 0 and White gives 1.
        /// </summary>
        private Animatable changeViewAnimatable;

        public Camera SourceCamera
        {
            get { return this.sourceCamera; }
        }

        public Camera TargetCamera
        {
            get { return this.targetCamera; }
        }

        public Camera TopViewCamera
        {
            set { this.topViewCamera = value; }
        }

        public AnimationState ChangeViewState
        {
            get { return this.changeViewAnimatable.State; }
        }     

        #region Private variables

        /// <summary>
        /// These paths carry the camera position and the look target. MakePath rebuilds their
        /// control points on each zoom message.
        /// </summary>
        private QuadraticCurve positionPath = new QuadraticCurve();
        private QuadraticCurve targetPath = new QuadraticCurve();
        
        #endregion

        public CameraController()
        {
            game = BilliardGame.Instance;

            positionPath.MakeBezier();
            targetPath.MakeBezier();

            time = TimeSpan.Zero;
            duration = TimeSpan.Zero;

            changeViewAnimatable = new Animatable(this, Color.Transparent, Color.White, Color.Transparent, AnimatableMode.Stay, 0);
        }

        public void Update(GameTime gameTime)
        {
            this.changeViewAnimatable.Update(gameTime);

            // Update the camera.
            Player player = this.game.GetTurnPlayer();
            Camera camera = player.Camera;
            // In counts the timer up to duration, and Out counts it down to zero. Any other state
            // only applies the top-view blend and leaves the timer alone.
            switch (camera.State)
            {
                case AnimationState.In:
                    this.time = this.time + gameTime.ElapsedGameTime;
                    if (this.time > this.duration)
                    {
                        this.time = TimeSpan.Zero;
                        camera.State = AnimationState.Idle;

                        // Update GamerCamera.
                        player.Camera = camera;

                        this.game.DispatchEvent(new MessageEventArgs(Message.END_OF_ANIMATION, 0, 0));
                        return;
                    }
                    break;

                case AnimationState.Out:
                    this.time = this.time - gameTime.ElapsedGameTime;
                    if (this.time < TimeSpan.Zero)
                    {
                        this.time = TimeSpan.Zero;
                        camera.State = AnimationState.Idle;

                        // Update GamerCamera.
                        player.Camera = camera;

                        game.DispatchEvent(new MessageEventArgs(Message.END_OF_ANIMATION, 0, 0));
                        return;
                    }
                    break;

                case AnimationState.Stay:
                default:
                    CameraController.Lerp(ref camera, camera, topViewCamera, this.changeViewAnimatable.GetVector4Value().W);

                    // Update GamerCamera.
                    player.Camera = camera;

                    return;
            }

            // For example, a duration of 1000 ms and a time of 400 ms give an amount of 0.2. The
            // other fields then blend at 0.4 while the paths are sampled at 0.2. With a zero
            // duration the amount stays 0, which avoids a division by zero.
            float amount = 0f;
            if (duration > TimeSpan.Zero)
            {
                amount = 0.5f * (float)time.TotalMilliseconds / (float)duration.TotalMilliseconds;
            }
            // The other fields blend over the whole 0 to 1 while the curve runs 0 to 0.5; the
            // position and target from this blend are replaced by the curve values on the next
            // two lines.
            CameraController.Lerp(ref camera, sourceCamera, targetCamera, 2 * amount);
            camera.Position = positionPath.GetInterpolatedValue(amount);
            camera.Target = targetPath.GetInterpolatedValue(amount);
            CameraController.Lerp(ref camera, camera, topViewCamera, changeViewAnimatable.GetVector4Value().W);

            // Update GamerCamera.
            player.Camera = camera;
        }

        public void TransitToTopView(Camera camera)
        {
            Program.WriteLine();

            this.topViewCamera = camera;

            // White's W of 1 becomes the animatable's default value here, and Transparent's 0 does
            // in TransitFromTopView.
            this.changeViewAnimatable.DefaultValue = Color.White.ToVector4();
            this.changeViewAnimatable.State = AnimationState.In;
        }

        public void TransitFromTopView(Camera camera)
        {
            Program.WriteLine();

            this.topViewCamera = camera;

            this.changeViewAnimatable.DefaultValue = Color.Transparent.ToVector4();
            this.changeViewAnimatable.State = AnimationState.Out;
        }

        public void OnNotify(Message message, int param1, int param2)
        {
            switch (message)
            {
                case Message.START_ANIMATION:
                    // Update GamerState.
                    Camera camera = this.game.GetTurnPlayer().Camera;
                    // param1 carries the AnimationState value and param2 carries the duration in
                    // milliseconds. For example, param2 = 750 gives 0.75 s.
                    camera.State = (AnimationState)param1;
                    this.game.GetTurnPlayer().Camera = camera;

                    this.duration = new TimeSpan(0, 0, 0, 0, param2);
                    break;

                case Message.STOP_ANIMATION:
                    // Update GamerState.
                    camera = this.game.GetTurnPlayer().Camera;
                    // This stops at once, leaves the timer as it is, and reports END_OF_ANIMATION
                    // just as a finished run would.
                    camera.State = AnimationState.Idle;
                    this.game.GetTurnPlayer().Camera = camera;

                    this.game.DispatchEvent(new MessageEventArgs(Message.END_OF_ANIMATION, 0, 0));
                    break;

                case Message.ZOOM_IN:
                    // Zooming in starts at the previous player's playback view and ends at the
                    // current player's aim view, and ZOOM_OUT goes the other way for the current
                    // player. MakePath must come after both assignments because it reads both
                    // cameras.
                    this.sourceCamera = this.game.GetLastTurnPlayer().PlaybackCamera;
                    this.targetCamera = this.game.GetTurnPlayer().AimCamera;

                    this.MakePath();
                    break;

                case Message.ZOOM_OUT:
                    Player player = this.game.GetTurnPlayer();
                    this.sourceCamera = player.AimCamera;
                    this.targetCamera = player.PlaybackCamera;

                    this.MakePath();
                    break;
            }
        }

        private void MakePath()
        {
            // Both end points sit at the source, and the middle point is the target reflected past
            // itself, 2·target − source. Under quadratic Bézier weights, t = 0.5 gives 0.25·P0 +
            // 0.5·P1 + 0.25·P2 = target. For example, a source of 0 and a target of 10 give P1 =
            // 20, and 0.5·20 = 10. W stays at 1, since 1 + 1 − 1 = 1.
            Vector4[] controlPoints = new Vector4[3];

            controlPoints[0] = new Vector4(this.sourceCamera.Position, 1);
            controlPoints[2] = controlPoints[0];
            controlPoints[1] = new Vector4(this.targetCamera.Position, 1);
            controlPoints[1] = controlPoints[1] + controlPoints[1] - controlPoints[0];
            this.positionPath.ControlPoints = controlPoints;

            controlPoints[0] = new Vector4(this.sourceCamera.Target, 1);
            controlPoints[2] = controlPoints[0];
            controlPoints[1] = new Vector4(this.targetCamera.Target, 1);
            controlPoints[1] = controlPoints[1] + controlPoints[1] - controlPoints[0];
            this.targetPath.ControlPoints = controlPoints;
        }

        /// <summary>
        /// Blends each field linearly, where 0 gives camera1 and 1 gives camera2. Each line reads a
        /// field of camera1 before writing the same field of camera, so passing the output camera
        /// as camera1 works. State and GamerID are not touched, so the animation state survives the
        /// blend.
        /// </summary>
        public static void Lerp(ref Camera camera, Camera camera1, Camera camera2, float amount)
        {
            camera.Fov = MathHelper.Lerp(camera1.Fov, camera2.Fov, amount);
            camera.AspectRatio = MathHelper.Lerp(camera1.AspectRatio, camera2.AspectRatio, amount);

            camera.Near = MathHelper.Lerp(camera1.Near, camera2.Near, amount);
            camera.Far = MathHelper.Lerp(camera1.Far, camera2.Far, amount);

            camera.Position = Vector3.Lerp(camera1.Position, camera2.Position, amount);
            camera.Target = Vector3.Lerp(camera1.Target, camera2.Target, amount);
            camera.UpVector = Vector3.Lerp(camera1.UpVector, camera2.UpVector, amount);
        }
    }
}
