using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameStateManagement.Tests
{
    /// <summary>
    /// Runs the one game of this test process on a thread of its own (the GL context belongs to
    /// the thread that made it), started as Program.Main starts it, and steps it frame by frame.
    /// </summary>
    static class GameHarness
    {
        static readonly BlockingCollection<Action> s_Work = new BlockingCollection<Action>();
        static GameStateManagementGame s_Game;
        static Thread s_Thread;
        static readonly object s_Lock = new object();
        public static readonly string StorageRoot = Path.Combine(Path.GetTempPath(), "dance-tests-" + Environment.ProcessId);

        static void Start()
        {
            lock (s_Lock)
            {
                if (s_Game != null) return;
                Environment.SetEnvironmentVariable("DANCE_STORAGE_ROOT", StorageRoot);
                // A free loopback port of its own, so the game's record swapping meets no other copy.
                System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                free.Start();
                Environment.SetEnvironmentVariable("DANCE_NET_PORT", ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString());
                free.Stop();
                ManualResetEventSlim started = new ManualResetEventSlim();
                Thread t = new Thread(() =>
                {
                    s_Game = new GameStateManagementGame(new string[0]);
                    GLOBALS.Game = s_Game;
                    started.Set();
                    foreach (Action a in s_Work.GetConsumingEnumerable()) a();
                });
                t.IsBackground = true;
                s_Thread = t;
                t.Start();
                started.Wait();
            }
        }

        /// <summary>Runs a on the game's thread and waits for it; its exception is rethrown here.
        /// Called on the game's thread (from inside Do), it runs a at once.</summary>
        public static void Do(Action a)
        {
            Start();
            if (Thread.CurrentThread == s_Thread)
            {
                a();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_Work.Add(() =>
                {
                    try { a(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        public static T Get<T>(Func<T> f)
        {
            T result = default(T);
            Do(() => result = f());
            return result;
        }

        public static void Frames(int n)
        {
            Do(() => { for (int i = 0; i < n; i++) Frame(); });
        }

        /// <summary>One Update of one fixed step (1/60 s) and one Draw, however long the test
        /// paused between frames.</summary>
        static void Frame()
        {
            s_Game.ResetElapsedTime();
            s_Game.RunOneFrame();
        }

        /// <summary>Steps the game until cond holds; fails after maxFrames.</summary>
        public static void FramesUntil(Func<bool> cond, int maxFrames = 600)
        {
            Do(() =>
            {
                for (int i = 0; i < maxFrames; i++)
                {
                    if (cond()) return;
                    Frame();
                }
                Assert.True(cond(), "condition not met after " + maxFrames + " frames");
            });
        }

        public static ScreenManager Screens
        {
            get { return s_Game.Components.OfType<ScreenManager>().First(); }
        }

        public static T Top<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        /// <summary>The game started and went on through LoadingScreen to its DanceScreen.</summary>
        public static DanceScreen Dance()
        {
            FramesUntil(() => s_Game != null && Top<DanceScreen>() != null && Top<DanceScreen>().ScreenState == ScreenState.Active, 3000);
            return Get(() => Top<DanceScreen>());
        }

        /// <summary>The top screen that has focus and isn't already leaving: the one input goes to.</summary>
        public static GameScreen TopScreen()
        {
            return Screens.GetScreens().Last(s => !s.IsExiting && (s.ScreenState == ScreenState.Active || s.ScreenState == ScreenState.TransitionOn));
        }

        /// <summary>The value of o's field szName, declared by o's class or by a base class.</summary>
        public static object Field(object o, string szName)
        {
            const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            Type t = o.GetType();
            while (t.GetField(szName, ANY) == null)
            {
                t = t.BaseType;
            }
            return t.GetField(szName, ANY).GetValue(o);
        }

        /// <summary>The entries of the top screen, a menu.</summary>
        public static List<MenuEntry> Entries()
        {
            return Get(() => (List<MenuEntry>)Field(TopScreen(), "menuEntries"));
        }

        /// <summary>The index of the top menu's selected entry.</summary>
        public static int Selected()
        {
            return Get(() => (int)Field(TopScreen(), "selectedEntry"));
        }

        /// <summary>Steps the game until the top screen is a menu with an entry that fits, and
        /// returns that entry's index.</summary>
        public static int Find(Predicate<MenuEntry> fits)
        {
            int iEntry = -1;
            FramesUntil(() => TopScreen() is MenuScreen && (iEntry = Entries().FindIndex(fits)) >= 0);
            return iEntry;
        }

        /// <summary>Moves the top menu's selection to iEntry with the d-pad.</summary>
        public static void MoveTo(int iEntry)
        {
            for (int i = 0; i < 20 && Selected() != iEntry; i++)
            {
                Press(Selected() < iEntry ? Buttons.DPadDown : Buttons.DPadUp);
            }
            Assert.Equal(iEntry, Selected());
        }

        /// <summary>One press of the buttons on pad One, handed to the top screen that has focus
        /// (not one already leaving) as ScreenManager hands its input.</summary>
        public static void Press(params Buttons[] buttons)
        {
            Do(() =>
            {
                InputState input = new InputState();
                input.CurrentGamePadStates[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
                TopScreen().HandleInput(input);
            });
        }
    }
}
