/*
 * Drives Game1 a whole frame at a time to check the menu, pause and game-over keys, and starts the
 * built program under X to check its window size and that Esc quits it. Every Game is made,
 * stepped and disposed inside Ui.Run on one long-lived thread. Each test gets a fresh best-score
 * folder before its Game is made. Key input comes from a shared list that Press fills for some
 * frames and then empties, so each call is one press and one release. Private fields of Game1 and
 * View are read through Reach.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// one Game at a time, and one config folder at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tetris.Tests
{
    /// <summary>
    /// Reflection helpers for the private fields the tests read and write, plus the switch to a new
    /// best-score folder.
    /// </summary>
    static class Reach
    {
        public static T Get<T>(object o, string name)
        {
            return (T)Field(o, name).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            Field(o, name).SetValue(o, value);
        }

        /// <summary>
        /// Looks for public and non-public instance fields on the object's runtime type. A misspelt
        /// name gives null here, and Get or Set then throw NullReferenceException.
        /// </summary>
        static FieldInfo Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        //points the best score store at a new empty folder
        public static void NewStore()
        {
            // On Linux, .NET takes SpecialFolder.ApplicationData from XDG_CONFIG_HOME, and
            // Registry.CurrentUser reads that folder on every call. A fresh temp folder therefore
            // gives the next View a store with no best score.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        }
    }

    //MonoGame takes the first thread that makes a Game for its UI thread, so every Game runs on this one
    static class Ui
    {
        /// <summary>
        /// Work for the single thread below; actions run one at a time, in the order they were
        /// added.
        /// </summary>
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            // Made a background thread so its endless loop does not keep the test process alive
            // once the tests end.
            new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Blocks the caller until the action has run on the Ui thread.
        /// </summary>
        public static void Run(Action action)
        {
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    // The exception is caught on the Ui thread and rethrown below on the caller
                    // with its stack trace kept, so an assert that fails inside the action still
                    // fails the test.
                    try { action(); }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }
    }

    //Game1 run as the program does, a frame at a time under Xvfb
    public class ScreenTests : IDisposable
    {
        /// <summary>
        /// The keys the coming frames see as held down; Press fills and empties it.
        /// </summary>
        readonly List<Keys> keys = new List<Keys>();
        Game1 game;

        /// <summary>
        /// A new store and a new Game for each test, made on the Ui thread and stepped one frame so
        /// the Game is set up before the first Press.
        /// </summary>
        public ScreenTests()
        {
            Reach.NewStore();
            Ui.Run(() =>
            {
                game = new Game1();
                // Hands the keys list to Keyboard's non-public SetKeys, so the key state the
                // frames read is whatever this list holds.
                typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { keys });
                game.RunOneFrame();
            });
        }

        public void Dispose()
        {
            // Disposed on the same thread that made it.
            Ui.Run(game.Dispose);
        }

        /// <summary>
        /// Holds the key for the given number of frames, then runs one frame with nothing held. The
        /// game sees a release, so the next Press counts as a new press.
        /// </summary>
        void Press(Keys key, int frames = 2)
        {
            keys.Add(key);
            for (int i = 0; i < frames; i++)
                game.RunOneFrame();
            keys.Clear();
            game.RunOneFrame();
        }

        int SelectedLevel()
        {
            return Reach.Get<int>(game, "selectedLevel");
        }

        View View()
        {
            return Reach.Get<View>(game, "gameView");
        }

        //settled blocks everywhere below the top row but column 0, then the piece lands
        void EndGame()
        {
            // Rows 1 to 19 are filled in columns 1 to 13 of the 14 columns, so no row is complete
            // and nothing clears. Row 0 stays free for the falling piece.
            int[,] board = Reach.Get<int[,]>(View(), "gameBoard");
            for (int y = 1; y < 20; y++)
                for (int x = 1; x < 14; x++)
                    board[x, y] = 1;
            // Holding Down lands the piece at once on the blocks, and the next piece then appears
            // on settled blocks, which the tests expect to end the game.
            Press(Keys.Down, 6);
        }

        [Fact]
        public void Menu_arrows_change_the_level_once_per_press_within_1_to_9()
        {
            Ui.Run(() =>
            {
                // Five frames of one held Down move the level only from 1 to 2.
                Press(Keys.Down, 5);
                Assert.Equal(2, SelectedLevel());
                // Nine presses from 2 would reach 11, but the level stops at 9.
                for (int i = 0; i < 9; i++)
                    Press(Keys.Right);
                Assert.Equal(9, SelectedLevel());
                Press(Keys.Up);
                Assert.Equal(8, SelectedLevel());
                // Nine presses from 8 stop at 1.
                for (int i = 0; i < 9; i++)
                    Press(Keys.Left);
                Assert.Equal(1, SelectedLevel());
            });
        }

        [Fact]
        public void Enter_starts_play_at_the_chosen_level()
        {
            Ui.Run(() =>
            {
                Press(Keys.Right);
                Press(Keys.Right);
                Press(Keys.Enter);
                // Mode 1 is play; two Rights from level 1 give level 3.
                Assert.Equal(1, game.gameMode);
                Assert.Equal(3, View().level);
            });
        }

        [Fact]
        public void Esc_pauses_Enter_resumes_and_Esc_from_pause_goes_to_the_menu()
        {
            Ui.Run(() =>
            {
                Press(Keys.Enter);
                Press(Keys.Escape);
                // Mode 2 is the pause.
                Assert.Equal(2, game.gameMode);
                Press(Keys.Enter);
                Assert.Equal(1, game.gameMode);
                // The first Escape pauses, and the second goes from the pause to the menu, mode 0.
                Press(Keys.Escape);
                Press(Keys.Escape);
                Assert.Equal(0, game.gameMode);
            });
        }

        [Fact]
        public void After_game_over_Enter_starts_again_at_the_menus_level_and_Esc_goes_to_the_menu()
        {
            Ui.Run(() =>
            {
                Press(Keys.Right);
                Press(Keys.Enter);
                // The playing level is moved away from the menu's 2, so the restart below has to
                // take the menu's level rather than the one just played.
                View().level = 5;
                EndGame();
                // Mode 3 is game over.
                Assert.Equal(3, game.gameMode);
                Press(Keys.Enter);
                Assert.Equal(1, game.gameMode);
                Assert.False(View().gameOver);
                Assert.Equal(2, View().level);
                EndGame();
                Press(Keys.Escape);
                Assert.Equal(0, game.gameMode);
            });
        }

        static string Xdotool(string args)
        {
            // timeout ends a stuck xdotool after 20 seconds. The output is read to its end before
            // waiting, and the exit code is not looked at.
            Process xdotool = Process.Start(new ProcessStartInfo("timeout", "20 xdotool " + args) { RedirectStandardOutput = true });
            string output = xdotool.StandardOutput.ReadToEnd();
            xdotool.WaitForExit();
            return output;
        }

        //the program itself, started as the README starts it
        [Fact]
        public void The_program_opens_a_324x420_window_and_Esc_in_the_menu_ends_it()
        {
            using (Process program = Process.Start(new ProcessStartInfo("dotnet", "Tetris.dll") { WorkingDirectory = AppContext.BaseDirectory }))
            {
                try
                {
                    // search --sync waits until a window of the program's process shows. It may
                    // list several ids, so the first line is taken.
                    string window = Xdotool("search --sync --pid " + program.Id).Trim().Split('\n')[0];
                    // --shell prints the geometry as NAME=value lines, WIDTH and HEIGHT among
                    // them.
                    string geometry = Xdotool("getwindowgeometry --shell " + window);
                    Assert.Contains("WIDTH=324", geometry);
                    Assert.Contains("HEIGHT=420", geometry);
                    // The key is held for 0.3 seconds so the game's frames see it down before it
                    // is let go.
                    Xdotool("windowfocus --sync " + window + " keydown Escape sleep 0.3 keyup Escape");
                    // Twenty seconds for the program to close by itself.
                    Assert.True(program.WaitForExit(20000));
                }
                finally
                {
                    // A program still running after a failed assert is killed, so no window
                    // outlives the test.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }
    }
}
