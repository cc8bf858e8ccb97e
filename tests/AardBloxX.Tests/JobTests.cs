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
            GraphicsDevice gd = m_fixture.Game.GraphicsDevice;
            Color[] px = new Color[1280 * 720];
            gd.GetBackBufferData(px);
            using (var t = new Texture2D(gd, 1280, 720)) { t.SetData(px); using (var f = File.Create("/tmp/bb.png")) t.SaveAsPng(f, 1280, 720); }
        }
    }
}
