using System.IO;
using EvmeRo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AardBloxX.Tests
{
    [Collection("game")]
    public class JobTests
    {
        private readonly GameFixture m_fixture;

        public JobTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void StartShowsPressStartOverTheTitlePictures()
        {
            Harness h = new Harness(m_fixture);
            h.RunUntil(() => h.Text("press_start") != null, 15, "Press Start");
            h.Run(2, true);
            Assert.NotNull(h.Screen.GetSpriteElement("titleblox"));
        }

        static void Dump(Texture2D t, string name)
        {
            using (var f = File.Create("/tmp/" + name + ".png")) t.SaveAsPng(f, t.Width, t.Height);
        }

        [Fact]
        public void NewGameLoadsTheSaveShowsHelpAndStartsTheQuickGame()
        {
            Harness h = new Harness(m_fixture);
            h.ToTitle();
            h.Press(Keys.A);
            h.RunUntil(() => h.Text("pause_text") == "Press the A button to continue.", 10, "the help screen");
            h.Press(Keys.A);
            h.Run(1, true);
            MainGameplay game = h.World_<MainGameplay>("m_gameplay");
            Assert.NotNull(game);
            Dump(Harness.Get<RenderTarget2D>(game, "m_sprite_well_target"), "well");
            Dump(Harness.Get<RenderTarget2D>(game, "m_sprite_mini_well_target"), "mini");
            Dump(Harness.Get<RenderTarget2D>(game, "m_sprite_next_target"), "next");
        }
    }
}
