/*
 * Drives a four-phase value animation between two colours: an In phase eases from the low to the
 * high colour, Stay holds the high colour, and Out eases back down to the low colour. Update
 * advances the phase timer once per frame and changes phase through the State setter. The State
 * setter raises the matching Ended and Started events and resets the timer. GetVector4Value reads
 * the current phase and timer, and returns the default colour when no other phase applies.
 */
using Microsoft.Xna.Framework;

namespace Billiards
{
    public class Animatable
    {
        public Vector4 DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public AnimationState State
        {
            // The old phase's Ended event fires before the field changes and the new phase's
            // Started event fires after it, so handlers see the correct state. Ended handlers
            // receive the owner as sender, while Started handlers receive this Animatable.
            // Assigning the current phase again fires both events.
            set
            {
                // Deactivated.
                if (state == AnimationState.In &&
                    InEnded != null)
                    InEnded(owner, new System.EventArgs());
                else if (state == AnimationState.Stay &&
                    StayEnded != null)
                    StayEnded(owner, new System.EventArgs());
                else if (state == AnimationState.Out &&
                    OutEnded != null)
                    OutEnded(owner, new System.EventArgs());

                state = value;

                // Activated.
                if (state == AnimationState.In &&
                    InStarted != null)
                    InStarted(this, new System.EventArgs());
                else if (state == AnimationState.Stay &&
                    StayStarted != null)
                    StayStarted(this, new System.EventArgs());
                else if (state == AnimationState.Out &&
                    OutStarted != null)
                    OutStarted(this, new System.EventArgs());

                // Out counts down from outDuration, so time/outDuration falls from 1 to 0 and the
                // value eases from high back to low. The other phases count up from 0.
                if (state == AnimationState.Out)
                    time = outDuration;
                else
                    time = 0;
            }

            get
            {
                return state;
            }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public event System.EventHandler InStarted;
        public event System.EventHandler InEnded;
        public event System.EventHandler StayStarted;
        public event System.EventHandler StayEnded;
        public event System.EventHandler OutStarted;
        public event System.EventHandler OutEnded;

        private readonly Vector4 loValue;
        private readonly Vector4 hiValue;
        private Vector4 defaultValue;

        private readonly float inDuration;
        private readonly float stayDuration;
        private readonly float outDuration;

        private readonly AnimatableMode mode;

        private float time;
        private AnimationState state;

        private object owner;
        private object tag;

        /// <summary>
        /// The colours are stored as RGBA vectors. The In and Out phases always last half a second.
        /// With the default mode the value holds at the high colour until the state is changed from
        /// outside.
        /// </summary>
        public Animatable(object owner, Color lo, Color hi, Color def,
            AnimatableMode mode = AnimatableMode.Stay, float stayDuration = 0)
        {
            this.owner = owner;
            this.loValue = lo.ToVector4();
            this.hiValue = hi.ToVector4();
            this.defaultValue = def.ToVector4();
            this.inDuration = 0.5f;
            this.stayDuration = stayDuration;
            this.outDuration = 0.5f;
            this.mode = mode;
        }

        /// <summary>
        /// Each phase switches once its timer passes the limit. For example, with 0.2 s frames the
        /// In timer reaches 0.2, then 0.4, then 0.6, and the third frame moves it to Stay. After
        /// Out, Loop mode restarts In and any other mode goes Idle.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (this.state == AnimationState.Idle)
                return;

            if (this.state == AnimationState.In)
            {
                time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if(time > this.inDuration) this.State = AnimationState.Stay;
            }
            else if (this.state == AnimationState.Stay)
            {
                if (this.mode != AnimatableMode.Stay)
                {
                    time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (time > this.stayDuration)
                        this.State = AnimationState.Out;
                }
            }
            else
            {
                time -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (time < 0)
                {
                    if (this.mode == AnimatableMode.Loop) 
                        this.State = AnimationState.In;
                    else 
                        this.State = AnimationState.Idle;
                }
            }
        }

        public Vector4 GetVector4Value()
        {
            // In the In phase this eases by time/inDuration; at 0.4 s that is 0.8 of the way from
            // low to high.
            if (this.state == AnimationState.In)
                return Vector4.SmoothStep(
                    this.loValue, this.hiValue, time / this.inDuration);
            else if (this.state == AnimationState.Stay)
                return this.hiValue;
            else if (this.state == AnimationState.Out)
                return Vector4.SmoothStep(
                    this.loValue, this.hiValue, time / this.outDuration);

            return this.defaultValue;
        }

        public Vector3 GetVector3Value()
        {
            // The W (alpha) component is dropped.
            Vector4 v = GetVector4Value();
            return new Vector3(v.X, v.Y, v.Z);
        }

    }
}
