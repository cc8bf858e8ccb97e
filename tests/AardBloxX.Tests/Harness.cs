// Drives the game's own classes as Game1 joins them, on a real graphics device (run under Xvfb):
// one Game1 per test run; each test starts a fresh world through Game1.LoadContent, steps GameTime
// and presses keys through MonoGame's keyboard state, which InputManager reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using EvmeRo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AardBloxX.Tests
{
    /// <summary>
    /// There is one of these per test run, shared through the "game" collection. XDG_DATA_HOME is
    /// set before Game1 exists, so every save container lands under SaveRoot, which Dispose
    /// deletes.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly Game1 Game;
        public readonly string SaveRoot;

        public GameFixture()
        {
            SaveRoot = Path.Combine(Path.GetTempPath(), "aardbloxx-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveRoot);
            Game = new Game1();
            // One frame is run so the graphics device exists before any Harness reloads content.
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
            if (Directory.Exists(SaveRoot))
                Directory.Delete(SaveRoot, true);
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public class Harness
    {
        public const float Frame = 1.0f / 30.0f;

        public readonly GameFixture Fixture;
        public InputManager Input;
        public ScreenElementMgr Screen;
        public PhysicsWorld World;
        public bool Exited;
        private TimeSpan m_total;
        private readonly List<Keys> m_keys;

        public Harness(GameFixture fixture, bool paid = false)
        {
            Fixture = fixture;
            Guide.SetPaidForTest(paid);
            // MonoGame's Keyboard reads the pressed keys from this private static list, and the
            // tests add keys to it directly. The list outlives each test, so it is emptied first.
            m_keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            m_keys.Clear();
            // LoadContent builds a fresh world. The fields below are read after it so they point
            // at the new objects.
            typeof(Game1).GetMethod("LoadContent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fixture.Game, null);
            Input = Get<InputManager>(fixture.Game, "m_input");
            Screen = Get<ScreenElementMgr>(fixture.Game, "m_element_mgr");
            World = Get<PhysicsWorld>(fixture.Game, "m_world");
        }

        public static T Get<T>(object owner, string field)
        {
            // This walks the base types because GetField does not return private fields declared
            // on a base class.
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, field);
        }

        public T WorldField<T>(string field)
        {
            return Get<T>(World, field);
        }

        // one frame as Game1.Update and Game1.Draw run it
        public void Step(float seconds = Frame, bool draw = true)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            // m_total starts at zero for each Harness, so game time restarts with every test.
            m_total += elapsed;
            GameTime time = new GameTime(m_total, elapsed);
            Input.Update(time);
            Screen.Update(time, true);
            // The |= keeps Exited true once any frame reports it.
            Exited |= World.Update(time, true);
            if (draw)
                World.Draw();
        }

        /// <summary>
        /// This runs undrawn 1/30 s frames until the seconds are covered, then one drawn frame.
        /// Run(1) is about 31 frames.
        /// </summary>
        public void Run(float seconds, bool draw = false)
        {
            for (float t = 0; t < seconds; t += Frame)
                Step(Frame, draw);
            Step();
        }

        // runs until the condition holds, or fails after the limit; each frame also lets real time pass,
        // since the save's file reads and writes complete on their own threads
        public void RunUntil(Func<bool> done, float limit, string what)
        {
            // The limit counts game seconds by frames, not wall time.
            for (float t = 0; !done(); t += Frame)
            {
                Assert.True(t < limit, "timed out waiting for " + what);
                Thread.Sleep(5);
                Step(Frame, false);
            }
            Step();
        }

        /// <summary>
        /// The keys stay down until Release. The one Step lets InputManager see the press.
        /// </summary>
        public void Hold(params Keys[] keys)
        {
            m_keys.AddRange(keys);
            Step();
        }

        public void Release()
        {
            m_keys.Clear();
            Step();
        }

        /// <summary>
        /// This takes two frames: keys down for one, then up for the next.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            Hold(keys);
            Release();
        }

        public string Text(string id)
        {
            TextElement text = Screen.GetTextElement(id);
            return text == null ? null : text.GetText();
        }

        // start to "Press Start", then P to the title
        public void ToTitle()
        {
            RunUntil(() => Text("press_start") != null, 15, "Press Start");
            Press(Keys.P);
            RunUntil(() => WorldField<TitleScreen>("m_title") != null, 5, "the title");
            Run(1);
        }

        // New Game on the title, through the help screen, into the quick game
        public MainGameplay QuickGame()
        {
            ToTitle();
            Press(Keys.A);
            RunUntil(() => Text("pause_text") == "Press the A button to continue.", 10, "the help screen");
            Press(Keys.A);
            Run(0.5f, true);
            return WorldField<MainGameplay>("m_gameplay");
        }

        // drops special pieces (weights and immobile blocks) until an ordinary one falls
        public Piece NormalPiece(MainGameplay game)
        {
            // There is no limit here, so this loops until an ordinary piece comes.
            while (Get<Piece>(game, "m_piece").GetSpecialType() != Piece.ESpecialType.NORMAL)
            {
                Press(Keys.Space);
                Run(1);
            }
            return Get<Piece>(game, "m_piece");
        }
    }
}
