using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using TomShane.Neoforce.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Billiards.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameDriver>
    {
    }

    /// <summary>
    /// Runs the one BilliardGame of this process on its own thread, as Program.Main does, and lets
    /// the tests act on it between frames and press the virtual pads.
    /// </summary>
    public sealed class GameDriver
    {
        private readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        private Exception crash;
        private long frames;

        public BilliardGame Game { get; private set; }

        public GameDriver()
        {
            ManualResetEventSlim started = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                try
                {
                    Game = BilliardGame.Instance;
                    Game.Components.Add(new Pump(this));
                    // Pad 1 is there from the start, as a player's pad is.
                    VirtualGamePads.Apply("1 A up");
                    started.Set();
                    Game.Run();
                    crash = new InvalidOperationException("The game's loop ended");
                }
                catch (Exception e)
                {
                    crash = e;
                    started.Set();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            started.Wait();
            WaitUntil(game => game.State == BilliardState.TitleState, 60);
        }

        /// <summary>
        /// Runs f on the game thread between two frames and returns its result.
        /// </summary>
        public T Call<T>(Func<BilliardGame, T> f)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            actions.Enqueue(() =>
            {
                try { result = f(Game); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            while (!done.Wait(100))
                if (crash != null)
                    throw new InvalidOperationException("The game stopped", crash);
            if (error != null)
                throw new TargetInvocationException(error);
            return result;
        }

        public void Do(Action<BilliardGame> action)
        {
            Call<object>(game => { action(game); return null; });
        }

        public void WaitUntil(Func<BilliardGame, bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Call(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The game did not reach the expected state in " + seconds + " s");
                Thread.Sleep(20);
            }
        }

        public void WaitFrames(int count)
        {
            long end = Interlocked.Read(ref frames) + count;
            WaitUntil(game => Interlocked.Read(ref frames) >= end, 30);
        }

        /// <summary>
        /// A press and release of a button on a virtual pad, each seen by the game for some frames.
        /// </summary>
        public void Press(int pad, string button)
        {
            VirtualGamePads.Apply(pad + " " + button + " down");
            WaitFrames(3);
            VirtualGamePads.Apply(pad + " " + button + " up");
            WaitFrames(3);
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern void SDL_RaiseWindow(IntPtr window);

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_SetWindowInputFocus(IntPtr window);

        /// <summary>
        /// Brings the game to the lobby's Select Game menu: from the title with pad A, from
        /// anywhere else as the lobby's B does. A window another test opened on the display may
        /// have taken the focus, and the game pauses a match without it: it gets the focus back.
        /// </summary>
        public void ToLobby()
        {
            Do(game =>
            {
                if (!game.IsActive)
                {
                    SDL_RaiseWindow(game.Window.Handle);
                    SDL_SetWindowInputFocus(game.Window.Handle);
                }
            });
            WaitUntil(game => game.IsActive, 10);
            if (Call(game => game.State) == BilliardState.TitleState)
            {
                WaitUntil(game => SignedInGamer.SignedInGamers.Count > 0 &&
                    (Get<ImageBox>(game, "uiTitleImage").Tag as Animatable).Tag is true, 30);
                Press(1, "A");
            }
            else if (Call(game => game.State != BilliardState.LobbyState || ActiveMenu(game) != Menu.SelectGame))
            {
                Do(game => game.AbortGame());
            }
            // A menu shown again while it still fades out stays hidden: wait for the others to go.
            WaitUntil(game => game.State == BilliardState.LobbyState && ActiveMenu(game) == Menu.SelectGame &&
                Menus(game).All(pair => pair.Value.Visible == (pair.Key == Menu.SelectGame)), 30);
        }

        public static Dictionary<Menu, Window> Menus(BilliardGame game)
        {
            return Get<Dictionary<Menu, Window>>(game, "uiMenuTable");
        }

        public static Menu ActiveMenu(BilliardGame game)
        {
            return Get<Menu>(game, "activeMenu");
        }

        /// <summary>
        /// Starts the game's program the README's way: pads from its standard input.
        /// </summary>
        public static Process StartProgram(string workingDirectory)
        {
            string folder = AppContext.BaseDirectory;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(folder, "Billiards.dll"));
            start.WorkingDirectory = workingDirectory;
            start.RedirectStandardInput = true;
            start.Environment["DOTNET_STARTUP_HOOKS"] = Path.Combine(folder, "VirtualGamePad.dll");
            return Process.Start(start);
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)Field(owner, name).GetValue(owner);
        }

        public static void Set(object owner, string name, object value)
        {
            Field(owner, name).SetValue(owner, value);
        }

        public static object Invoke(object owner, string name, params object[] arguments)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.Name == name && method.GetParameters().Length == arguments.Length)
                        return method.Invoke(owner, arguments);
            }
            throw new MissingMethodException(owner.GetType().Name, name);
        }

        private static FieldInfo Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private sealed class Pump : GameComponent
        {
            private readonly GameDriver driver;

            public Pump(GameDriver driver) : base(driver.Game)
            {
                this.driver = driver;
            }

            public override void Update(GameTime gameTime)
            {
                Action action;
                while (driver.actions.TryDequeue(out action))
                    action();
                Interlocked.Increment(ref driver.frames);
            }
        }
    }
}
