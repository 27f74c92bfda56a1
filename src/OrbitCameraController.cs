using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Billiards
{
    /// <summary>
    /// Circles a fixed target about the world up axis at angularVel radians per second, while
    /// Enabled is set.
    /// </summary>
    internal class OrbitCameraController : IUpdateable
    {
        private Camera camera;
        private readonly Vector3 target;
        private readonly Vector3 look;
        private readonly float angularVel;
        private float angle;
        private bool enabled;
        private bool center;

        public OrbitCameraController(Vector3 eye, Vector3 target, float angularVel)
        {
            // Target is the point to which the camera continually points.
            // Look is the vector going from the target to its camera.
            this.target = target;
            this.angularVel = angularVel;
            // The position is built as -look rotated plus target, so at angle 0 the camera sits
            // exactly at eye.
            this.look = target - eye;

            // Create camera
            this.camera = new Camera();
            this.camera.Target = target;

            // Set angle
            this.angle = 0f;

            // Update position
            Quaternion quat = Quaternion.CreateFromAxisAngle(Vector3.Up, this.angle);
            this.camera.Position = Vector3.Transform(-this.look, quat) + target;

            // Update target
            this.camera.Target = target;

            // Set up vector
            this.camera.UpVector = Vector3.Up;

            // Update others
            this.camera.Fov = 45f;
            DisplayMode displayMode = BilliardGame.Instance.Graphics.GraphicsDevice.DisplayMode;
            // Width over height of the display mode, for example 1280 / 720 ≈ 1.78.
            this.camera.AspectRatio = (float)displayMode.Width / displayMode.Height;
            this.camera.Near = 1f;
            this.camera.Far = 1000f;
            this.camera.GamerID = 0;
            this.camera.State = AnimationState.Idle;

            // This camera controller will be disabled prior to the game started
            this.enabled = false;
        }

        public Camera Camera
        {
            get { return this.camera; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public bool Center
        {
            get { return this.center; }
            set { this.center = value; }
        }

        public event EventHandler<EventArgs> EnabledChanged;

        public void Update(GameTime gameTime)
        {
            // Do nothing if this controller is disabled
            if (!this.enabled)
                return;

            // Update angle
            this.angle += (float)gameTime.ElapsedGameTime.TotalSeconds * this.angularVel;
            // Only the upper bound is wrapped. A negative angularVel lets angle fall without
            // limit.
            if (this.angle > MathHelper.TwoPi)
            {
                this.angle -= MathHelper.TwoPi;
            }

            // Update position
            var quat = Quaternion.CreateFromAxisAngle(Vector3.Up, this.angle);
            var look = Vector3.Transform(-this.look, quat);

            // Update target
            var shift = Vector3.Normalize(look);
            // When not centred, the target shifts 50 units sideways, perpendicular to the
            // horizontal view direction. The position moves with it, so the orbit distance is
            // unchanged.
            var correction = this.center ? Vector3.Zero : (50f * Vector3.Cross(Vector3.Up, shift));
            this.camera.Target = this.target + correction;

            // Update position
            this.camera.Position = look + this.camera.Target;

            // Update up vector
            this.camera.UpVector = Vector3.Up;
        }

        /// <summary>
        /// A fixed order of 0. UpdateOrderChanged and EnabledChanged are never raised here.
        /// </summary>
        public int UpdateOrder
        {
            get { return 0; }
        }

        public event EventHandler<EventArgs> UpdateOrderChanged;
    }
}
