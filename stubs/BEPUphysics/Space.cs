// Small replacement of the BEPUphysics engine, written for this game: only what the game calls.
// This file: the space that steps the bodies, finds their contacts, resolves them with impulses and
// raises the collision events.

using System;
using System.Collections.Generic;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.Materials;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// The length of one step.
    /// </summary>
    public class TimeStepSettings
    {
        /// <summary>Seconds advanced by one <see cref="Space.Update()"/>.</summary>
        public float TimeStepDuration { get; set; } = 1.0f / 60.0f;
    }

    /// <summary>
    /// The force applied to every dynamic body.
    /// </summary>
    public class ForceUpdater
    {
        /// <summary>Acceleration of gravity.</summary>
        public Vector3 Gravity { get; set; }
    }

    /// <summary>
    /// Holds the bodies and advances them in fixed steps. Only dynamic spheres move; every pair
    /// with at least one dynamic body is tested each sub-step (the game has at most a few dozen
    /// bodies).
    /// </summary>
    public class Space
    {
        /// <summary>Linear damping of every dynamic body, as a fraction lost per second: rolling
        /// without it would never end.</summary>
        private const float LinearDamping = 0.5f;
        /// <summary>A sub-step moves no body further than this many of its radii.</summary>
        private const float MaximumTravel = 0.5f;
        private const int SolverIterations = 10;
        /// <summary>Penetration, in radii of the dynamic body, left uncorrected.</summary>
        private const float PenetrationSlop = 0.005f;
        /// <summary>Fraction of the remaining penetration removed per sub-step.</summary>
        private const float CorrectionFactor = 0.8f;
        /// <summary>Gap, in radii of the dynamic body, after which a touching pair has separated.</summary>
        private const float SeparationMargin = 0.05f;
        /// <summary>Below this speed, in radii per second, a body counts as resting.</summary>
        private const float RestSpeed = 0.5f;
        /// <summary>Seconds a body must stay below <see cref="RestSpeed"/> before it is stopped.</summary>
        private const float RestDuration = 0.1f;

        private readonly List<Entity> entities = new List<Entity>();
        private readonly Dictionary<(Entity, Entity), CollidablePairHandler> touchingPairs =
            new Dictionary<(Entity, Entity), CollidablePairHandler>();
        private List<(Entity, Entity, CollidablePairHandler)> newTouches = new List<(Entity, Entity, CollidablePairHandler)>();
        private readonly List<Contact> contacts = new List<Contact>();
        private float timeLeft;

        public TimeStepSettings TimeStepSettings { get; } = new TimeStepSettings();

        public ForceUpdater ForceUpdater { get; } = new ForceUpdater();

        /// <summary>The bodies now in the space.</summary>
        public ReadOnlyList<Entity> Entities
        {
            get { return new ReadOnlyList<Entity>(entities); }
        }

        public void Add(Entity entity)
        {
            entities.Add(entity);
        }

        /// <summary>
        /// Takes the body out, ending its touching pairs. The body keeps its state and may be
        /// added again.
        /// </summary>
        public void Remove(Entity entity)
        {
            entities.Remove(entity);
            List<(Entity, Entity)> ended = new List<(Entity, Entity)>();
            foreach ((Entity, Entity) pair in touchingPairs.Keys)
            {
                if (pair.Item1 == entity || pair.Item2 == entity)
                {
                    ended.Add(pair);
                }
            }
            foreach ((Entity, Entity) pair in ended)
            {
                touchingPairs.Remove(pair);
            }
        }

        /// <summary>
        /// Advances as many whole steps as <paramref name="dt"/> seconds hold, keeping the rest for
        /// the next call; zero advances nothing (positions set on bodies apply without a step).
        /// </summary>
        public void Update(float dt)
        {
            timeLeft += dt;
            while (timeLeft >= TimeStepSettings.TimeStepDuration)
            {
                timeLeft -= TimeStepSettings.TimeStepDuration;
                Update();
            }
        }

        /// <summary>
        /// Advances one step of <see cref="TimeStepSettings.TimeStepDuration"/>, in sub-steps short
        /// enough that no body passes through another, then raises the events of the pairs that
        /// started touching.
        /// </summary>
        public void Update()
        {
            float dt = TimeStepSettings.TimeStepDuration;
            int subSteps = 1;
            foreach (Entity entity in entities)
            {
                if (entity.IsDynamic)
                {
                    float travel = entity.LinearVelocity.Length() * dt / (MaximumTravel * entity.ShapeRadius);
                    subSteps = Math.Max(subSteps, (int)Math.Ceiling(travel));
                }
            }
            for (int n = 0; n < subSteps; n++)
            {
                SubStep(dt / subSteps);
            }

            // Bodies that stay slow for a while are stopped; spin about the vertical, which the
            // bed does not brake, is left out of the test.
            foreach (Entity entity in entities)
            {
                if (!entity.IsDynamic) continue;
                float limit = RestSpeed * entity.ShapeRadius;
                Vector3 rolling = entity.AngularVelocity;
                rolling.Y = 0.0f;
                if (entity.LinearVelocity.Length() < limit && rolling.Length() * entity.ShapeRadius < limit)
                {
                    entity.RestTime += dt;
                    if (entity.RestTime >= RestDuration)
                    {
                        entity.LinearVelocity = Vector3.Zero;
                        entity.AngularVelocity = Vector3.Zero;
                    }
                }
                else
                {
                    entity.RestTime = 0.0f;
                }
            }

            // The handlers may add or remove bodies, so they run on a list of their own.
            if (newTouches.Count == 0) return;
            List<(Entity, Entity, CollidablePairHandler)> touches = newTouches;
            newTouches = new List<(Entity, Entity, CollidablePairHandler)>();
            foreach ((Entity first, Entity second, CollidablePairHandler pair) in touches)
            {
                first.CollisionInformation.Events.RaiseInitialCollisionDetected(
                    first.CollisionInformation, second.CollisionInformation, pair);
                second.CollisionInformation.Events.RaiseInitialCollisionDetected(
                    second.CollisionInformation, first.CollisionInformation, pair);
            }
        }

        private void SubStep(float dt)
        {
            // Contacts take their approach speeds before gravity is added, so a resting body does
            // not bounce and a bouncing one gains no speed from the sub-step's gravity.
            contacts.Clear();
            for (int i = 0; i < entities.Count; i++)
            {
                for (int j = i + 1; j < entities.Count; j++)
                {
                    FindContact(entities[i], entities[j]);
                }
            }

            foreach (Entity entity in entities)
            {
                if (entity.IsDynamic)
                {
                    entity.LinearVelocity += ForceUpdater.Gravity * dt;
                }
            }

            for (int iteration = 0; iteration < SolverIterations; iteration++)
            {
                foreach (Contact contact in contacts)
                {
                    contact.Solve();
                }
            }

            foreach (Entity entity in entities)
            {
                if (!entity.IsDynamic) continue;
                entity.LinearVelocity *= (float)Math.Pow(1.0f - LinearDamping, dt);
                entity.AngularVelocity *= (float)Math.Pow(1.0f - entity.AngularDamping, dt);
                entity.Position += entity.LinearVelocity * dt;
                float speed = entity.AngularVelocity.Length();
                if (speed > 0.0f)
                {
                    Quaternion turn = Quaternion.CreateFromAxisAngle(entity.AngularVelocity / speed, speed * dt);
                    entity.Orientation = Quaternion.Normalize(Quaternion.Concatenate(entity.Orientation, turn));
                }
            }

            foreach (Contact contact in contacts)
            {
                contact.CorrectPosition();
            }
        }

        /// <summary>
        /// Tests a pair, records when it starts or stops touching and, if it overlaps and is
        /// solved, adds its contact.
        /// </summary>
        private void FindContact(Entity first, Entity second)
        {
            // The dynamic body, a sphere, is tested against the surface of the other one.
            Entity body = first.IsDynamic ? first : second;
            Entity other = body == first ? second : first;
            if (!body.IsDynamic) return;

            Vector3 normal;
            float penetration = body.ShapeRadius - other.Distance(body.Position, out normal);

            CollidablePairHandler pair;
            bool touching = touchingPairs.TryGetValue((first, second), out pair);
            if (!touching && penetration > 0.0f)
            {
                pair = new CollidablePairHandler();
                touchingPairs.Add((first, second), pair);
                newTouches.Add((first, second, pair));
            }
            else if (touching && penetration < -SeparationMargin * body.ShapeRadius)
            {
                touchingPairs.Remove((first, second));
            }

            if (penetration <= 0.0f ||
                CollisionRules.GetRule(first.CollisionInformation.CollisionRules,
                    second.CollisionInformation.CollisionRules) == CollisionRule.NoSolver)
            {
                return;
            }

            contacts.Add(new Contact(body, other, normal, 2.0f * ForceUpdater.Gravity.Length() * TimeStepSettings.TimeStepDuration));
        }

        /// <summary>
        /// A contact between a dynamic sphere and another body, resolved by sequential impulses:
        /// a normal impulse with restitution and a Coulomb friction impulse at the contact point.
        /// </summary>
        private class Contact
        {
            private readonly Entity body;
            private readonly Entity other;
            /// <summary>From the other body towards the sphere.</summary>
            private readonly Vector3 normal;
            private readonly Vector3 bodyOffset;
            private readonly Vector3 otherOffset;
            private readonly float bounceSpeed;
            private readonly float friction;
            private readonly float normalMass;
            private readonly float tangentMass;
            private float normalImpulse;
            private Vector3 frictionImpulse;

            /// <param name="bounceThreshold">Approach speed below which the pair does not bounce.</param>
            public Contact(Entity body, Entity other, Vector3 normal, float bounceThreshold)
            {
                this.body = body;
                this.other = other;
                this.normal = normal;
                Vector3 point = body.Position - body.ShapeRadius * normal;
                bodyOffset = point - body.Position;
                otherOffset = point - other.Position;

                Vector3 relative = body.VelocityAt(bodyOffset) - other.VelocityAt(otherOffset);
                float approach = -Vector3.Dot(relative, normal);
                if (approach > bounceThreshold)
                {
                    bounceSpeed = approach * MaterialManager.Blend(MaterialManager.BouncinessBlendMethod,
                        body.Material.Bounciness, other.Material.Bounciness);
                }

                Vector3 slip = relative + approach * normal;
                bool sliding = slip.Length() >= RestSpeed * body.ShapeRadius;
                friction = MaterialManager.Blend(MaterialManager.FrictionBlendMethod,
                    sliding ? body.Material.KineticFriction : body.Material.StaticFriction,
                    sliding ? other.Material.KineticFriction : other.Material.StaticFriction);

                // The offsets lie along the normal (spheres), so turning adds nothing along the
                // normal and the full offset length across it.
                float inverseMasses = body.InverseMass + other.InverseMass;
                normalMass = 1.0f / inverseMasses;
                tangentMass = 1.0f / (inverseMasses + body.InverseInertia * bodyOffset.LengthSquared()
                    + other.InverseInertia * otherOffset.LengthSquared());
            }

            public void Solve()
            {
                Vector3 relative = body.VelocityAt(bodyOffset) - other.VelocityAt(otherOffset);
                float change = (bounceSpeed - Vector3.Dot(relative, normal)) * normalMass;
                float total = Math.Max(normalImpulse + change, 0.0f);
                Apply((total - normalImpulse) * normal);
                normalImpulse = total;

                relative = body.VelocityAt(bodyOffset) - other.VelocityAt(otherOffset);
                Vector3 slip = relative - Vector3.Dot(relative, normal) * normal;
                Vector3 totalFriction = frictionImpulse - slip * tangentMass;
                float limit = friction * normalImpulse;
                if (totalFriction.LengthSquared() > limit * limit)
                {
                    totalFriction *= limit / totalFriction.Length();
                }
                Apply(totalFriction - frictionImpulse);
                frictionImpulse = totalFriction;
            }

            /// <summary>Pushes the bodies apart along the normal, without changing velocities.</summary>
            public void CorrectPosition()
            {
                Vector3 currentNormal;
                float penetration = body.ShapeRadius - other.Distance(body.Position, out currentNormal);
                float excess = penetration - PenetrationSlop * body.ShapeRadius;
                if (excess <= 0.0f) return;
                Vector3 push = CorrectionFactor * excess / (body.InverseMass + other.InverseMass) * currentNormal;
                body.Position += push * body.InverseMass;
                other.Position -= push * other.InverseMass;
            }

            private void Apply(Vector3 impulse)
            {
                body.LinearVelocity += impulse * body.InverseMass;
                body.AngularVelocity += Vector3.Cross(bodyOffset, impulse) * body.InverseInertia;
                other.LinearVelocity -= impulse * other.InverseMass;
                other.AngularVelocity -= Vector3.Cross(otherOffset, impulse) * other.InverseInertia;
            }
        }
    }
}
