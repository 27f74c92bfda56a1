// Small replacement of the BEPUphysics engine, written for this game: only what the game calls.
// This file: a body's collision information, its collision rules and its collision event.

using System.Collections.Generic;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace BEPUphysics.Collidables
{
    /// <summary>
    /// Something that takes part in collisions; here always an <see cref="EntityCollidable"/>.
    /// </summary>
    public abstract class Collidable
    {
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    /// <summary>
    /// Raised on a body when it starts touching another one: <paramref name="sender"/> is the
    /// body's own collidable, <paramref name="other"/> the other body's.
    /// </summary>
    public delegate void InitialCollisionDetectedEventHandler(EntityCollidable sender, Collidable other,
        CollidablePairHandler pair);

    /// <summary>
    /// The collision side of an entity: its rules and its events.
    /// </summary>
    public class EntityCollidable : Collidable
    {
        internal EntityCollidable(Entity entity)
        {
            Entity = entity;
        }

        /// <summary>The body this collidable belongs to.</summary>
        public Entity Entity { get; private set; }

        /// <summary>Rules deciding how this body's pairs are handled; each body has its own.</summary>
        public CollisionRules CollisionRules { get; set; } = new CollisionRules();

        /// <summary>The body's collision events.</summary>
        public EntityCollidableEvents Events { get; } = new EntityCollidableEvents();
    }

    /// <summary>
    /// The collision events of one body.
    /// </summary>
    public class EntityCollidableEvents
    {
        /// <summary>
        /// Raised after the space's step in which the body started touching another body; again
        /// only after the two have separated and touch anew.
        /// </summary>
        public event InitialCollisionDetectedEventHandler InitialCollisionDetected;

        internal void RaiseInitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            InitialCollisionDetected?.Invoke(sender, other, pair);
        }
    }
}

namespace BEPUphysics.CollisionRuleManagement
{
    /// <summary>
    /// How a pair of bodies is handled.
    /// </summary>
    public enum CollisionRule
    {
        /// <summary>Detected, raises events and is solved.</summary>
        Normal,
        /// <summary>Detected and raises events, but the bodies pass through each other.</summary>
        NoSolver,
    }

    /// <summary>
    /// A body's collision rules: the rule this body wants with bodies holding particular rules.
    /// </summary>
    public class CollisionRules
    {
        /// <summary>Maps another body's rules object to the rule of the pair.</summary>
        public ObservableDictionary<CollisionRules, CollisionRule> Specific { get; set; } =
            new ObservableDictionary<CollisionRules, CollisionRule>();

        /// <summary>
        /// A pair is <see cref="CollisionRule.NoSolver"/> if either body's specific rules map the
        /// other's rules to it.
        /// </summary>
        internal static CollisionRule GetRule(CollisionRules first, CollisionRules second)
        {
            CollisionRule rule;
            if (first.Specific.TryGetValue(second, out rule) && rule == CollisionRule.NoSolver)
            {
                return rule;
            }
            if (second.Specific.TryGetValue(first, out rule) && rule == CollisionRule.NoSolver)
            {
                return rule;
            }
            return CollisionRule.Normal;
        }
    }
}

namespace BEPUphysics.DataStructures
{
    /// <summary>
    /// A dictionary the game fills with <see cref="Add"/>; the engine only looks values up.
    /// </summary>
    public class ObservableDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            items.Add(key, value);
        }

        internal bool TryGetValue(TKey key, out TValue value)
        {
            return items.TryGetValue(key, out value);
        }
    }

    /// <summary>
    /// A read-only view of a list.
    /// </summary>
    public struct ReadOnlyList<T>
    {
        private readonly List<T> items;

        internal ReadOnlyList(List<T> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    /// <summary>
    /// A pair of bodies that touch; the space keeps one per touching pair and passes it to the
    /// collision event, which the game never reads.
    /// </summary>
    public class CollidablePairHandler
    {
        internal CollidablePairHandler()
        {
        }
    }
}
