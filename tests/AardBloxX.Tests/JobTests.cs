// One test a job of the game, played through its keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvmeRo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AardBloxX.Tests
{
    /// <summary>
    /// Every test in the "game" collection shares the one GameFixture, and so the one Game1. With
    /// parallelization turned off, the tests run one after another, and each builds a Harness whose
    /// constructor reruns LoadContent to get a fresh world.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        private readonly GameFixture m_fixture;

        public JobTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        private string SavePath
        {
            get { return Path.Combine(m_fixture.SaveRoot, "AardBloxX Game Data", "AardBloxX Game Data"); }
        }

        /// <summary>
        /// Follows private fields by reflection: the world's TitleScreen, then its m_title_menu,
        /// then that menu's m_focus_id. If m_title is null, Get fails with a
        /// NullReferenceException.
        /// </summary>
        private static string Focus(Harness h)
        {
            return Harness.Get<string>(Harness.Get<UIMenu>(h.WorldField<TitleScreen>("m_title"), "m_title_menu"), "m_focus_id");
        }

        /// <summary>
        /// Gives the private m_state as its ToString text, such as "GAMEPLAY" or "PAUSED", for the
        /// tests to compare.
        /// </summary>
        private static string State(MainGameplay game)
        {
            return Harness.Get<object>(game, "m_state").ToString();
        }

        [Fact]
        public void StartShowsPressStartOverTheTitlePictures()
        {
            Harness h = new Harness(m_fixture);
            // Up to 15 seconds of game time are allowed for the intro to reach Press Start, and
            // the drawn second after it renders the title pictures at least once.
            h.RunUntil(() => h.Text("press_start") != null, 15, "Press Start");
            h.Run(1, true);
            Assert.NotNull(h.Screen.GetSpriteElement("titleblox"));
            Assert.NotNull(h.Screen.GetSpriteElement("alphablox"));
            Assert.NotNull(h.Screen.GetSpriteElement("battyblox"));
        }

        [Fact]
        public void TitleMenuMovesTheHighlightAndSkipsAdvancedInTrial()
        {
            Harness h = new Harness(m_fixture);
            h.ToTitle();
            Assert.Equal(1, h.Input.GetNumActiveControllers());
            Assert.Equal("title1", Focus(h));
            // Down from title1 lands on title3, and another Down wraps back to title1, so the menu
            // cycles over these two entries while Guide.IsTrialMode holds, as it does for a
            // Harness built without paid.
            h.Press(Keys.Down);
            Assert.Equal("title3", Focus(h));
            Assert.Equal(h.Screen.GetSpriteElement("title3").GetPosition(), h.Screen.GetSpriteElement("title_highlight").GetPosition());
            h.Press(Keys.Down);
            Assert.Equal("title1", Focus(h));
            h.Press(Keys.Up);
            Assert.Equal("title3", Focus(h));
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            Harness h = new Harness(m_fixture);
            h.ToTitle();
            // Up from title1 also focuses title3. Selecting it with A makes World.Update return
            // true, which the harness keeps in Exited.
            h.Press(Keys.Up);
            Assert.False(h.Exited);
            h.Press(Keys.A);
            Assert.True(h.Exited);
        }

        [Fact]
        public void IdleTitleStartsTheDemoAndStartEndsIt()
        {
            Harness h = new Harness(m_fixture);
            h.ToTitle();
            // Sixty undrawn seconds with no keys held are expected to start the demo, which is a
            // MainGameplay with demo mode set.
            h.Run(60);
            MainGameplay demo = h.WorldField<MainGameplay>("m_gameplay");
            Assert.True(demo != null && demo.GetDemoMode());
            h.Run(5, true);
            // P ends the demo, and the wait below must see the world clear m_gameplay and bring
            // back the title.
            h.Press(Keys.P);
            h.RunUntil(() => h.WorldField<MainGameplay>("m_gameplay") == null, 5, "the demo to end");
            Assert.NotNull(h.WorldField<TitleScreen>("m_title"));
        }

        [Fact]
        public void NewGameMakesTheSaveShowsHelpAndStartsTheQuickGame()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            // New Game writes the save before play starts, so the file is already on disk once the
            // quick game is running.
            Assert.True(File.Exists(SavePath));
            Assert.Equal("GAMEPLAY", State(game));
            LevelData level = Harness.Get<LevelData>(game, "m_level_data");
            Assert.Equal(new[] { 4, 4, 16 }, new[] { level.GetWellWidth(), level.GetWellHeight(), level.GetWellDepth() });
            Assert.Equal("Easy", h.Text("settext"));
            foreach (List<Piece.EPieceType> set in Harness.Get<List<List<Piece.EPieceType>>>(level, "m_level_sets"))
                Assert.DoesNotContain(Piece.EPieceType.PIECE_COUNT, set);
        }

        [Fact]
        public void PlayMovesRotatesAndDropsPiecesIntoTheWell()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            Piece piece = h.NormalPiece(game);
            int x = Harness.Get<int>(Harness.Get<object>(piece, "m_curr"), "m_x");
            // TestOffset(1, 0, 0) returning true is taken to mean the shift is blocked, so x is
            // expected to stay. Otherwise Right moves the piece by one cell, so an x of 1 becomes
            // 2.
            int expected = piece.TestOffset(1, 0, 0) ? x : x + 1;
            h.Press(Keys.Right);
            Assert.Equal(expected, Harness.Get<int>(Harness.Get<object>(piece, "m_curr"), "m_x"));
            bool rotated = false;
            // The callback is replaced with one that only records the call and ignores the blocked
            // flag, so a rotation attempt counts even when the turn is blocked.
            Harness.Get<Piece>(game, "m_piece").SetRotationCallback((blocked, direction) => rotated = true);
            h.Press(Keys.A);
            Assert.True(rotated);
            // Space drops the piece. After a drawn second a new piece must have spawned, and the
            // landed blocks are counted over every cell of the well.
            h.Press(Keys.Space);
            h.Run(1, true);
            Assert.NotSame(piece, Harness.Get<Piece>(game, "m_piece"));
            Well well = Harness.Get<Well>(game, "m_well");
            int blocks = 0;
            for (int y = 0; y < well.Depth; y++)
                for (int z = 0; z < well.Height; z++)
                    for (int i = 0; i < well.Width; i++)
                        blocks += well.BlockExists(i, y, z) ? 1 : 0;
            Assert.True(blocks > 0);
            Assert.True(int.Parse(h.Text("sscoretext")) > 0);
        }

        [Fact]
        public void PauseResumesOrQuitsToTheTitle()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            h.Press(Keys.P);
            h.Run(1, true);
            Assert.Equal("PAUSED", State(game));
            Assert.Equal("Press X & B to chicken out.", h.Text("pause_text"));
            h.Press(Keys.P);
            h.Run(1);
            Assert.Equal("GAMEPLAY", State(game));
            // From the resumed game, OemQuotes comes before the W and S chord. Hold keeps both
            // keys down for one drawn frame before Release, and the wait must then end on the
            // title with m_gameplay cleared.
            h.Press(Keys.OemQuotes);
            h.Run(1);
            h.Hold(Keys.W, Keys.S);
            h.Release();
            h.RunUntil(() => h.WorldField<TitleScreen>("m_title") != null, 5, "the title");
            Assert.Null(h.WorldField<MainGameplay>("m_gameplay"));
        }

        [Fact]
        public void GameOverWaitsForTheFailSoundShowsYouLoseAndSaves()
        {
            // The record is written before the Harness loads it, so this run starts from it rather
            // than from a save left by an earlier test.
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            File.WriteAllBytes(SavePath, new byte[] { 0, 0, 0, 0, 0, 0, 4, 4, 16, 0, 0, 0, 20, 1, 0, 0, 0, 0 });
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            // The harness's own key list is used so Space can be added and cleared around one
            // undrawn step. Press would step twice and draw on both.
            List<Keys> keys = Harness.Get<List<Keys>>(h, "m_keys");
            for (int drops = 0; !game.Disposing(); drops++)
            {
                Assert.True(drops < 400, "the well never filled");
                // Space pressed and released, undrawn, stopping as soon as the game is over:
                // the Fail sound is short, and it plays in real time
                keys.Add(Keys.Space);
                h.Step(Harness.Frame, false);
                keys.Clear();
                // Each drop waits up to 0.4 s of game time, but stops as soon as the game starts
                // disposing, so the short Fail sound is still playing when it is checked.
                for (float t = 0; t < 0.4f && !game.Disposing(); t += Harness.Frame)
                    h.Step(Harness.Frame, false);
            }
            AudioManager audio = Harness.Get<AudioManager>(game, "m_audio");
            Assert.True(audio.IsPlaying("Fail"));
            // From here the loop lets real time pass, sleeping 10 ms for each 0.01 s step, because
            // the sound's state changes in real time. Until the code reaches WORLD_LOSE, every
            // check needs the sound still playing or the code still WAIT.
            Assert.Equal(MainGameplay.EDisposeCode.WAIT, game.GetDisposeCode());
            while (game.GetDisposeCode() != MainGameplay.EDisposeCode.WORLD_LOSE)
            {
                Assert.True(audio.IsPlaying("Fail") || game.GetDisposeCode() == MainGameplay.EDisposeCode.WAIT);
                Thread.Sleep(10);
                h.Step(0.01f, false);
            }
            // The code reaches WORLD_LOSE only after the Fail sound has stopped.
            Assert.False(audio.IsPlaying("Fail"));
            h.RunUntil(() => h.Text("msg") == "You Lose!", 5, "You Lose!");
            int score = game.GetHiScore();
            Assert.True(score > 0);
            h.Press(Keys.A);
            h.RunUntil(() => h.WorldField<TitleScreen>("m_title") != null, 5, "the title");
            h.Run(1);
            byte[] save = File.ReadAllBytes(SavePath);
            Assert.Equal(18, save.Length);
            // The high score sits big-endian in the record's last four bytes, so the bytes 0, 0,
            // 1, 4 would read as 260, and the record must stay 18 bytes long.
            Assert.Equal(score, (save[14] << 24) | (save[15] << 16) | (save[16] << 8) | save[17]);
        }

        [Fact]
        public void SavedRecordLoadsInTheNextRun()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            byte[] record = { 0, 1, 0x86, 0xA0, 5, 2, 5, 6, 12, 3, 5, 2, 15, 0, 0, 0, 0x30, 0x39 };
            File.WriteAllBytes(SavePath, record);
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            // The high score and the advanced options below come back from the file written before
            // this run, not from anything played.
            Assert.Equal(12345, game.GetHiScore());
            OptionsData advanced = h.WorldField<OptionsData>("m_advanced_options_data");
            Assert.Equal(100000, h.WorldField<int>("m_advanced_score"));
            Assert.Equal(new[] { 5, 2, 5, 6, 12, 3, 5, 2 }, new[] { advanced.GetBlockTextureIndex(), advanced.GetBlockTintIndex(),
                advanced.GetInfWidth(), advanced.GetInfHeight(), advanced.GetInfDepth(), advanced.GetInfSet(), advanced.GetInfTheme(), advanced.GetInfHud() });
            // The drop rate is a float, so it is compared to three decimal places.
            Assert.Equal(1.5f, advanced.GetInfDropRate(), 3);
            Assert.False(advanced.GetInfWeighted());
        }

        [Fact]
        public void BuyOpensTheMarketplaceAndTheTitleComesBackStillATrial()
        {
            Harness h = new Harness(m_fixture);
            h.ToTitle();
            Assert.NotNull(h.Screen.GetSpriteElement("purchase"));
            TitleScreen before = h.WorldField<TitleScreen>("m_title");
            h.Press(Keys.W);
            h.Run(1);
            TitleScreen after = h.WorldField<TitleScreen>("m_title");
            Assert.NotSame(before, after);
            Assert.False(after.Suspended());
            Assert.True(Guide.IsTrialMode);
            Assert.NotNull(h.Screen.GetSpriteElement("title2trial"));
        }
    
        private static void Navigate(Harness h, Func<bool> done, Keys key)
        {
            // If the condition already holds, nothing is pressed, and up to 12 presses are allowed
            // before the test fails.
            for (int i = 0; !done(); i++)
            {
                Assert.True(i < 12, "the option never took the value");
                h.Press(key);
            }
        }

        [Fact]
        public void AdvancedOptionsStartGamesInEveryThemeAndHud()
        {
            // a saved record whose theme is 2 (BLUR, which the options screen skips)
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            File.WriteAllBytes(SavePath, new byte[] { 0, 0, 0, 0, 0, 0, 4, 4, 16, 0, 2, 0, 20, 1, 0, 0, 0, 0 });
            // The Harness is built paid. The finally sets the stub back to trial so the tests that
            // share the fixture afterward run unpaid.
            Harness h = new Harness(m_fixture, true);
            try
            {
                h.ToTitle();
                // The first pick keeps theme 2, which comes from the saved record, so Navigate
                // presses nothing on that row.
                foreach (int[] pick in new[] { new[] { 2, 0 }, new[] { 1, 1 }, new[] { 3, 2 }, new[] { 5, 0 }, new[] { 0, 2 } })
                {
                    h.Press(Keys.Down);
                    h.Press(Keys.A);
                    // Once the game is paid, Down and then A from the title open the options
                    // screen. Keys are sent only after the screen stops blocking input.
                    h.RunUntil(() => h.WorldField<OptionsScreen>("m_options") != null && !h.WorldField<OptionsScreen>("m_options").IsInputBlocked(), 5, "the options");
                    OptionsData options = h.WorldField<OptionsData>("m_advanced_options_data");
                    int texture = options.GetBlockTextureIndex();
                    // Right and then Left on the first row change the block texture and restore
                    // it, which shows that the screen edits the OptionsData read here.
                    h.Press(Keys.Right);
                    Assert.NotEqual(texture, options.GetBlockTextureIndex());
                    h.Press(Keys.Left);
                    Assert.Equal(texture, options.GetBlockTextureIndex());
                    // Six Downs reach the theme row and one more reaches the HUD row. Three more
                    // reach the row where A starts the game.
                    for (int row = 0; row < 6; row++)
                        h.Press(Keys.Down);
                    Navigate(h, () => options.GetInfTheme() == pick[0], Keys.Right);
                    h.Press(Keys.Down);
                    Navigate(h, () => options.GetInfHud() == pick[1], Keys.Right);
                    for (int row = 7; row < 10; row++)
                        h.Press(Keys.Down);
                    h.Press(Keys.A);
                    h.Run(1, true);
                    MainGameplay game = h.WorldField<MainGameplay>("m_gameplay");
                    LevelData level = Harness.Get<LevelData>(game, "m_level_data");
                    // Theme value n is expected as EWellEffect n, and the HUD value as the level's
                    // HUD index, so the pick 3, 2 gives effect 3 and HUD 2.
                    Assert.Equal((LevelData.EWellEffect)pick[0], level.GetEffectType());
                    Assert.Equal(pick[1], level.GetHUDIndex());
                    Assert.Equal("GAMEPLAY", State(game));
                    if (level.GetEffectType() == LevelData.EWellEffect.TUNNEL)
                    {
                        Color[] tunnel = new Color[512 * 512];
                        Harness.Get<Microsoft.Xna.Framework.Graphics.RenderTarget2D>(game, "m_sprite_tunnel1_target").GetData(tunnel);
                        // Index 256 * 512 + 256 is the centre pixel, at row 256 and column 256 of
                        // the 512 by 512 target, and it must hold this colour after the drawn
                        // second.
                        Assert.Equal(new Color(64, 64, 255, 255), tunnel[256 * 512 + 256]);
                    }
                    // Each round quits to the title with P and then the W and S chord, then waits
                    // for the title to return before the next pick.
                    h.Press(Keys.P);
                    h.Hold(Keys.W, Keys.S);
                    h.Release();
                    h.RunUntil(() => h.WorldField<TitleScreen>("m_title") != null, 5, "the title");
                    h.Run(1);
                }
            }
            finally
            {
                Guide.SetPaidForTest(false);
            }
        }
    }
}
