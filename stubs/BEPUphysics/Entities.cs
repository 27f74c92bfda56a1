// Small replacement of the BEPUphysics engine, written for this game: only what the game calls.
// This file: the bodies (dynamic spheres; kinematic spheres, capsules and a box) and their materials.

using System;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Materials;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>
    /// A body. Without mass it is kinematic: forces and contacts never move it. With mass (only
    /// spheres get one in this game) it is dynamic.
    /// </summary>
    public abstract class Entity
    {
        internal float InverseMass;
        internal float InverseInertia;
        /// <summary>Radius of a sphere or capsule; zero for the box.</summary>
        internal float ShapeRadius;
        /// <summary>How long the body has been slower than the rest cut-off, in seconds.</summary>
        internal float RestTime;

        protected Entity()
        {
            CollisionInformation = new EntityCollidable(this);
        }

        public Vector3 Position { get; set; }

        public Quaternion Orientation { get; set; } = Quaternion.Identity;

        public Vector3 LinearVelocity { get; set; }

        public Vector3 AngularVelocity { get; set; }

        /// <summary>Fraction of the angular velocity lost per second.</summary>
        public float AngularDamping { get; set; }

        public Material Material { get; } = new Material();

        /// <summary>The game's own data; the engine does not read it.</summary>
        public object Tag { get; set; }

        public EntityCollidable CollisionInformation { get; private set; }

        public bool IsDynamic
        {
            get { return InverseMass > 0.0f; }
        }

        /// <summary>Rotation then translation.</summary>
        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
        }

        /// <summary>
        /// Gives the body a mass, with the inertia of a solid sphere of the body's radius,
        /// 2/5·m·r² (only spheres become dynamic in this game).
        /// </summary>
        public void BecomeDynamic(float mass)
        {
            InverseMass = 1.0f / mass;
            InverseInertia = 1.0f / (0.4f * mass * ShapeRadius * ShapeRadius);
        }

        /// <summary>
        /// Applies an impulse at a point in world space: it changes the linear velocity by
        /// impulse / mass and the angular velocity by the inverse inertia times
        /// (location − Position) × impulse. Kinematic bodies do not change.
        /// </summary>
        public void ApplyImpulse(Vector3 location, Vector3 impulse)
        {
            LinearVelocity += impulse * InverseMass;
            AngularVelocity += Vector3.Cross(location - Position, impulse) * InverseInertia;
        }

        /// <summary>Velocity of the body's material at an offset from its centre.</summary>
        internal Vector3 VelocityAt(Vector3 offset)
        {
            return LinearVelocity + Vector3.Cross(AngularVelocity, offset);
        }

        /// <summary>
        /// Signed distance from a point to the body's surface (negative inside) and the outward
        /// normal of the surface nearest to the point.
        /// </summary>
        internal abstract float Distance(Vector3 point, out Vector3 normal);
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    /// <summary>
    /// A sphere: dynamic when given a mass, kinematic otherwise.
    /// </summary>
    public class Sphere : Entity
    {
        /// <summary>A kinematic sphere.</summary>
        public Sphere(Vector3 position, float radius)
        {
            Position = position;
            ShapeRadius = radius;
        }

        /// <summary>A dynamic sphere.</summary>
        public Sphere(Vector3 position, float radius, float mass)
            : this(position, radius)
        {
            BecomeDynamic(mass);
        }

        public float Radius
        {
            get { return ShapeRadius; }
            set { ShapeRadius = value; }
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 offset = point - Position;
            float length = offset.Length();
            normal = offset / length;
            return length - ShapeRadius;
        }
    }

    /// <summary>
    /// A kinematic capsule: a segment along the local Y axis, <see cref="Length"/> between the
    /// centres of its end caps, swept by a sphere of <see cref="Radius"/>.
    /// </summary>
    public class Capsule : Entity
    {
        public Capsule(Vector3 position, float length, float radius)
        {
            Position = position;
            Length = length;
            ShapeRadius = radius;
        }

        public float Length { get; set; }

        public float Radius
        {
            get { return ShapeRadius; }
            set { ShapeRadius = value; }
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 axis = Vector3.Transform(Vector3.UnitY, Orientation);
            float along = MathHelper.Clamp(Vector3.Dot(point - Position, axis), -0.5f * Length, 0.5f * Length);
            Vector3 offset = point - (Position + along * axis);
            float length = offset.Length();
            normal = offset / length;
            return length - ShapeRadius;
        }
    }

    /// <summary>
    /// A kinematic box of the given width (X), height (Y) and length (Z), centred on its position.
    /// </summary>
    public class Box : Entity
    {
        private readonly Vector3 halfExtents;

        public Box(Vector3 position, float width, float height, float length)
        {
            Position = position;
            halfExtents = 0.5f * new Vector3(width, height, length);
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 local = Vector3.Transform(point - Position, Quaternion.Conjugate(Orientation));
            Vector3 nearest = Vector3.Clamp(local, -halfExtents, halfExtents);
            if (nearest != local)
            {
                Vector3 offset = local - nearest;
                float length = offset.Length();
                normal = Vector3.Transform(offset / length, Orientation);
                return length;
            }

            // Inside: the nearest face.
            float depthX = halfExtents.X - Math.Abs(local.X);
            float depthY = halfExtents.Y - Math.Abs(local.Y);
            float depthZ = halfExtents.Z - Math.Abs(local.Z);
            float depth;
            Vector3 face;
            if (depthX <= depthY && depthX <= depthZ)
            {
                depth = depthX;
                face = new Vector3(Math.Sign(local.X), 0.0f, 0.0f);
            }
            else if (depthY <= depthZ)
            {
                depth = depthY;
                face = new Vector3(0.0f, Math.Sign(local.Y), 0.0f);
            }
            else
            {
                depth = depthZ;
                face = new Vector3(0.0f, 0.0f, Math.Sign(local.Z));
            }
            normal = Vector3.Transform(face, Orientation);
            return -depth;
        }
    }
}

namespace BEPUphysics.Materials
{
    /// <summary>
    /// How the values of two bodies' materials combine into the value of their contact.
    /// </summary>
    public enum PropertyBlendMethod
    {
        /// <summary>The mean of the two values.</summary>
        Average,
        /// <summary>The higher of the two values.</summary>
        BiasHigh,
    }

    /// <summary>
    /// The blend methods used for every contact.
    /// </summary>
    public static class MaterialManager
    {
        public static PropertyBlendMethod BouncinessBlendMethod { get; set; }

        public static PropertyBlendMethod FrictionBlendMethod { get; set; }

        internal static float Blend(PropertyBlendMethod method, float first, float second)
        {
            return method == PropertyBlendMethod.BiasHigh ? Math.Max(first, second) : 0.5f * (first + second);
        }
    }

    /// <summary>
    /// Surface properties of a body.
    /// </summary>
    public class Material
    {
        /// <summary>Restitution: the fraction of the approach speed kept after a bounce.</summary>
        public float Bounciness { get; set; }

        /// <summary>Friction coefficient while the surfaces slide.</summary>
        public float KineticFriction { get; set; }

        /// <summary>Friction coefficient while the surfaces hardly slide.</summary>
        public float StaticFriction { get; set; }
    }
}
