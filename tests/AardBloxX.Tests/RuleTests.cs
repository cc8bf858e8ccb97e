// The rules the jobs rest on: slabs, stages, blocked moves and the hard drop.
using System.Collections;
using System.Collections.Generic;
using EvmeRo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AardBloxX.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these tests can safely share
    /// the one game held by the fixture.
    /// </summary>
    [Collection("game")]
    public class RuleTests
    {
        private readonly GameFixture m_fixture;

        public RuleTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// Reads the private m_layer vertex arrays. The layer index is Depth-1-y, so y = Depth-1
        /// (the bottom slab) is layer 0. Inside a layer, each cell takes 30 vertices in x-then-z
        /// order, and the colour is taken from the cell's first vertex.
        /// </summary>
        private static Color CellColor(Well well, int x, int y, int z)
        {
            List<VertexPositionColorTexture[]> layers = Harness.Get<List<VertexPositionColorTexture[]>>(well, "m_layer");
            return layers[(int)well.Depth - 1 - y][(z * (int)well.Width + x) * 30].Color;
        }

        // the cells a piece stands in
        private static List<Point3> Cells(Piece piece)
        {
            // Each cube's place in the well is the piece position plus the cube's offset from the
            // pivot cube. For example, curr (4,2,1), cube (2,0,0) and pivot (1,0,0) give (5,2,1).
            object curr = Harness.Get<object>(piece, "m_curr");
            object pivot = Harness.Get<object>(piece, "m_cube_pivot");
            List<Point3> cells = new List<Point3>();
            foreach (object cube in (IEnumerable)Harness.Get<object>(piece, "m_cubes"))
            {
                cells.Add(new Point3(
                    Harness.Get<int>(curr, "m_x") + Harness.Get<int>(cube, "m_x") - Harness.Get<int>(pivot, "m_x"),
                    Harness.Get<int>(curr, "m_y") + Harness.Get<int>(cube, "m_y") - Harness.Get<int>(pivot, "m_y"),
                    Harness.Get<int>(curr, "m_z") + Harness.Get<int>(cube, "m_z") - Harness.Get<int>(pivot, "m_z")));
            }
            return cells;
        }

        /// <summary>
        /// As a struct, Point3 gets field-by-field equality, which is what List.Contains and
        /// Assert.Equal on these lists rely on.
        /// </summary>
        private struct Point3
        {
            public int X, Y, Z;
            public Point3(int x, int y, int z) { X = x; Y = y; Z = z; }
        }

        [Fact]
        public void FullSlabClearsAndTheBlocksAboveMoveDownWithTheirColour()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            Well well = Harness.Get<Well>(game, "m_well");
            int bottom = (int)well.Depth - 1;
            for (int x = 0; x < well.Width; x++)
                for (int z = 0; z < well.Height; z++)
                    well.SetBlock(x, bottom, z, false, Color.Red);
            well.SetBlock(1, bottom - 1, 2, false, Color.Blue);
            well.SetBlock(3, bottom - 1, 0, false, Color.Blue);
            well.SetBlock(3, bottom - 2, 0, true, Color.Blue);
            // The two colours must differ; otherwise the later colour check could not show that
            // the blue block really moved down into the cleared slab.
            Color above = CellColor(well, 1, bottom - 1, 2);
            Assert.NotEqual(CellColor(well, 1, bottom, 2), above);
            well.CheckCompact();
            h.RunUntil(() => !well.Dropping(), 5, "the slab to clear");

            // -1 means no full slab is left to clear.
            Assert.Equal(-1, well.CompactAvailable());
            Assert.True(well.BlockExists(1, bottom, 2));
            Assert.False(well.BlockExists(1, bottom - 1, 2));
            // This cell had nothing above it, so clearing the slab leaves it empty.
            Assert.False(well.BlockExists(0, bottom, 0));
            Assert.Equal(above, CellColor(well, 1, bottom, 2));
            // an immobile block stays where it is; the block below it still falls
            Assert.True(well.BlockExists(3, bottom - 2, 0));
            Assert.False(well.BlockExists(3, bottom - 1, 0));
            Assert.True(well.BlockExists(3, bottom, 0));
            Assert.Equal("1", h.Text("slabtext"));
        }

        [Fact]
        public void EveryFifthSlabRaisesTheStageAndSpeedsTheDrop()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            LevelData level = Harness.Get<LevelData>(game, "m_level_data");
            float rate = level.GetDropRate();
            // The first four slabs stay within stage 1 and leave the drop rate unchanged.
            for (int slab = 0; slab < 4; slab++)
                game.FaceDropped();
            Assert.Equal(1, level.GetStageNum());
            Assert.Equal(rate, level.GetDropRate());
            game.FaceDropped();
            Assert.Equal(2, level.GetStageNum());
            // The fifth slab makes the rate 0.8 of its old value, e.g. 1.0 becomes 0.8, compared
            // to four decimal places.
            Assert.Equal(rate * 0.8f, level.GetDropRate(), 4);
        }

        [Fact]
        public void MovesAndRotationsIntoWallsOrBlocksAreRefused()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            Well well = Harness.Get<Well>(game, "m_well");
            ContentManager content = m_fixture.Game.Content;
            OptionsData options = Harness.Get<OptionsData>(game, "m_options");
            LevelData level = Harness.Get<LevelData>(game, "m_level_data");
            Piece piece = new Piece(ref content, ref h.Input, ref well, ref options, ref level, Piece.EPieceType.I_MEDIUM, 2.0f, Piece.ESpecialType.NORMAL, false, false);
            // Stays null until the rotation callback reports a turn, then holds whether that turn
            // was blocked.
            bool? refused = null;
            piece.SetRotationCallback((blocked, direction) => refused = blocked);
            InputEvent left = new InputEvent(0, InputEvent.Motion.PRESS, InputEvent.Type.DPAD_LEFT);

            // In an empty well the first turn is not blocked.
            piece.HandleInput(new InputEvent(0, InputEvent.Motion.PRESS, InputEvent.Type.BUTTON_A));
            Assert.False(refused);
            piece.HandleInput(new InputEvent(0, InputEvent.Motion.PRESS, InputEvent.Type.BUTTON_A));
            piece.HandleInput(new InputEvent(0, InputEvent.Motion.PRESS, InputEvent.Type.BUTTON_A));
            piece.HandleInput(new InputEvent(0, InputEvent.Motion.PRESS, InputEvent.Type.BUTTON_A));
            for (int i = 0; i < (int)well.Width; i++)
                piece.HandleInput(left);
            // The cells after the leftward moves must touch column 0, which the next assert
            // checks.
            List<Point3> at_wall = Cells(piece);
            Assert.Contains(at_wall, c => c.X == 0);
            // One more move left must be refused, so the cells must stay the same.
            piece.HandleInput(left);
            Assert.Equal(at_wall, Cells(piece));

            // Every cell the piece does not stand in is filled, so any turn that moves even one
            // cube runs into a block.
            for (int x = 0; x < well.Width; x++)
                for (int y = 0; y < well.Depth; y++)
                    for (int z = 0; z < well.Height; z++)
                        if (!at_wall.Contains(new Point3(x, y, z)))
                            well.SetBlock(x, y, z, false, Color.Gray);
            int refusals = 0;
            foreach (InputEvent.Type turn in new[] { InputEvent.Type.BUTTON_A, InputEvent.Type.BUTTON_B, InputEvent.Type.BUTTON_X })
            {
                piece.HandleInput(new InputEvent(0, InputEvent.Motion.PRESS, turn));
                // refused is only set by the callback, so a press that reports nothing leaves the
                // earlier value in place.
                refusals += refused == true ? 1 : 0;
                Assert.Equal(at_wall, Cells(piece));
            }
            // turning about its own long axis moves no cube; the other two turns would
            Assert.Equal(2, refusals);
            piece.Dispose();
        }

        [Fact]
        public void AfterFallingThePreviewAndTheHardDropBothStopOnTheBlocksBelow()
        {
            Harness h = new Harness(m_fixture);
            MainGameplay game = h.QuickGame();
            Piece piece = h.NormalPiece(game);
            Well well = Harness.Get<Well>(game, "m_well");
            // After the piece has run for a while, it must have fallen at least three rows.
            h.Run(6.5f);
            int y = Harness.Get<int>(Harness.Get<object>(piece, "m_curr"), "m_y");
            Assert.True(y >= 3);
            List<Point3> cells = Cells(piece);
            // Y grows downward (the bottom slab is Depth-1), so the largest Y is the piece's
            // lowest row.
            int lowest = 0;
            foreach (Point3 cell in cells)
                lowest = System.Math.Max(lowest, cell.Y);
            foreach (Point3 cell in cells)
                well.SetBlock(cell.X, lowest + 2, cell.Z, false, Color.Gray);
            piece.CalculateWellImpact();
            int rows = 1;
            // TestOffset is true once the offset is blocked. Offset 1 is free and offset 2 hits
            // the new blocks, so rows ends at 2 and the piece can fall rows-1 = 1.
            while (!piece.TestOffset(0, rows, 0))
                rows++;
            Assert.Equal(2, rows);
            foreach (Point3 cell in cells)
                Assert.Equal(64, CellColor(well, cell.X, cell.Y + rows - 1, cell.Z).A);
            LevelData level = Harness.Get<LevelData>(game, "m_level_data");
            int score = level.GetStageScore();

            Vector3AnimParam position = Harness.Get<Vector3AnimParam>(piece, "m_position");
            float lowest_drawn = position.Get().Y;
            h.Press(Keys.Space);
            // A hard drop scores one point per cube per row fallen: with 4 cubes and 1 row, that
            // is 4 points.
            Assert.Equal(score + (rows - 1) * cells.Count, level.GetStageScore());
            h.RunUntil(() =>
            {
                // Records the lowest point drawn during the drop animation: the position plus the
                // drop offset.
                lowest_drawn = System.Math.Max(lowest_drawn, position.Get().Y + Harness.Get<Vector3AnimParam>(piece, "m_drop").Get().Y);
                return piece.Done();
            }, 2, "the piece to land");
            // The piece lands rows-1 rows below where it was when the drop began.
            Assert.Equal(y + rows - 1, Harness.Get<int>(Harness.Get<object>(piece, "m_curr"), "m_y"));
            // the drop animation stops where the piece lands, and does not pass it
            Assert.True(lowest_drawn <= position.Get().Y + 0.001f, lowest_drawn + " > " + position.Get().Y);
        }
    }
}
