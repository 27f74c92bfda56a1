/*
 * Checks the parts the screens rest on, each inside the one running game through the shared
 * GameDriver: EnumStrings tables against their enums, the component manager's update and draw of
 * equal-order children, and the lobby's orbit controller, reached through private fields.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Billiards.Tests
{
    /// <summary>
    /// What the screens rest on: the name tables, the component list and the lobby's orbiting
    /// camera.
    /// </summary>
    [Collection("Game")]
    public class EngineTests
    {
        private readonly GameDriver driver;

        public EngineTests(GameDriver driver)
        {
            this.driver = driver;
        }

        [Fact]
        public void EveryNameTableNamesEachValueOfItsEnum()
        {
            Type[] enums = { typeof(GameCommand), typeof(Message), typeof(PlayerCommand), typeof(AnimationState),
                typeof(ProxyID), typeof(BallGroup), typeof(MatchStateType), typeof(SoundType), typeof(PlayerType),
                typeof(GameRuleType) };
            foreach (Type type in enums)
            {
                // Each table is the EnumStrings field named after its enum; a missing field makes
                // GetField return null and the test fail.
                string[] names = (string[])typeof(EnumStrings).GetField(type.Name).GetValue(null);
                // Members ending in Count are left out, so the table is compared only with the
                // real values, in declaration order.
                string[] values = Enum.GetNames(type).Where(name => !name.EndsWith("Count", StringComparison.OrdinalIgnoreCase)).ToArray();
                Assert.Equal(values.Select(Plain), names.Select(Plain));
            }
        }

        private static string Plain(string name)
        {
            // Spaces, underscores and case are ignored, so "Select Game" and "SELECT_GAME" both
            // become "SELECTGAME".
            return name.Replace(" ", "").Replace("_", "").ToUpperInvariant();
        }

        private sealed class Probe : DrawableGameComponent
        {
            /// <summary>
            /// Counts kept by the overrides, so the test sees how often the manager called each
            /// child.
            /// </summary>
            public int Updates, Draws;

            public Probe(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                Updates++;
            }

            public override void Draw(GameTime gameTime)
            {
                Draws++;
            }
        }

        [Fact]
        public void ChildrenOfEqualOrderAreAllUpdatedAndDrawn()
        {
            driver.Do(game =>
            {
                GameComponentManager manager = new GameComponentManager(game);
                Probe[] children = { new Probe(game), new Probe(game), new Probe(game) };
                // All three keep the default order, so none may hide another from the manager's
                // update or draw.
                foreach (Probe child in children)
                    manager.Add(child);
                manager.Update(new GameTime());
                manager.Draw(new GameTime());
                Assert.Equal(new[] { (1, 1), (1, 1), (1, 1) }, children.Select(child => (child.Updates, child.Draws)));
            });
        }

        [Fact]
        public void TheOrbitingCameraTurnsAtItsSpeedInWholeFrames()
        {
            driver.Do(game =>
            {
                // The controller and its fields are private and read through reflection, so
                // renaming any of them breaks this test.
                object orbit = GameDriver.Get<object>(game, "orbitCameraController");
                float speed = GameDriver.Get<float>(orbit, "angularVel");
                // The enabled flag is saved and restored at the end, so later tests see the lobby
                // camera as it was.
                bool enabled = GameDriver.Get<bool>(orbit, "enabled");
                GameDriver.Set(orbit, "enabled", true);
                GameDriver.Set(orbit, "angle", 0f);
                GameDriver.Invoke(orbit, "Update", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60)));
                // One frame of 1/60 s from angle 0 must give speed/60; for a speed of 1.2 that is
                // 0.02, compared to five decimals.
                Assert.Equal(speed / 60, GameDriver.Get<float>(orbit, "angle"), 5);
                GameDriver.Set(orbit, "enabled", enabled);
            });
        }
    }
}
