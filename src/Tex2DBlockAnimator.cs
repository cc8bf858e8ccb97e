/*
 * Renders a texture as a grid of 3D cube models, one cube per pixel, each tinted with its pixel
 * colour and bobbing along Z. The constructor reads the pixel array and sets up a camera, render
 * states and a cloned effect per model part. It also lays out three parallel lists of block
 * transforms at grid positions (x, y, 1). Each Update advances the shared clock m_time, has
 * SetBlockTransforms write Z offsets for the current mode into m_transforms and for the next mode
 * into m_next_transforms, then lerps the two into m_curr_transforms by m_blend_factor. Draw reads
 * only m_curr_transforms and the pixel array, so Update must run for the blocks to move.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EvmeRo
{
    /// <summary>
    /// given a tex2D it will animate the blocks according
    /// to simple functions like diagonal sine.
    /// </summary>
    public class Tex2DBlockAnimator
    {
        /// <summary>
        /// Selects the Z formula used in SetBlockTransforms; MODE_COUNT has no case there, so
        /// passing it leaves that list's transforms unchanged.
        /// </summary>
        enum EAnimMode
        {
            VERTICAL_SINE = 0,
            HORIZONTAL_SINE = 1,
            DIAGONAL_SINE = 2,
            CHECKER_4 = 3,
            CHECKER_2 = 4,
            CHECKER_1 = 5,
            POINT_WAVE = 6,
            MODE_COUNT
        }

        System.Random m_random;

        Texture2D m_map = null;
        ContentManager m_content;
        GraphicsDeviceManager m_gfx;
        Model m_cube;

        /// <summary>
        /// Z offsets for m_anim_mode, indexed i = y * width + x, where y = 0 is the bottom row of
        /// the texture.
        /// </summary>
        List<Matrix> m_transforms;
        /// <summary>
        /// Same layout as m_transforms, holding the Z offsets for m_next_anim_mode, the mode being
        /// blended toward.
        /// </summary>
        List<Matrix> m_next_transforms;
        /// <summary>
        /// Blended result that Draw uses; only its Z is rewritten each Update, so X and Y keep the
        /// grid coordinates set in the constructor.
        /// </summary>
        List<Matrix> m_curr_transforms;

        /// <summary>
        /// At 0 only the current mode shows and near 1 only the next; it rises only during the last
        /// second of each ten.
        /// </summary>
        float m_blend_factor;

        EAnimMode m_anim_mode = EAnimMode.DIAGONAL_SINE;
        EAnimMode m_next_anim_mode = EAnimMode.DIAGONAL_SINE;

        /// <summary>
        /// When set, blocks whose pixel equals m_gray move in opposite phase in the current mode;
        /// m_next_pop does the same for the next mode.
        /// </summary>
        bool m_color_pop = false;
        bool m_next_pop  = false;
        Texture2D m_diffuse;

        RasterizerState m_fill_solid;
        DepthStencilState m_stencil_solid;

        Camera m_camera;

        /// <summary>
        /// Pixels in row-major order with row 0 at the top of the texture, as GetData returns them.
        /// </summary>
        Color[] m_data;
        Color m_gray;

        /// <summary>
        /// Only sets the flag that makes Draw return early; Update keeps working and no loaded
        /// content is released here.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;
        }

        /// <summary>
        /// renders stuff using 3d blocks that pops in and out to
        /// mimic the input texture.
        /// </summary>
        public Tex2DBlockAnimator(ref ContentManager content, 
            ref GraphicsDeviceManager gd, string map, Vector2 center)
        {
            m_random = new System.Random();

            m_blend_factor = 0.0f;

            m_content = content;
            m_gfx     = gd;
            // The width and height of this texture fix the grid size, the length of every list and
            // every loop bound below.
            m_map = m_content.Load<Texture2D>(map);

            // load the data into array
            m_data = new Color[m_map.Width * m_map.Height];
            // The array holds width * height entries, so GetData fills it with the whole texture.
            m_map.GetData<Color>(m_data);

            // anything this gray is a pop-out configurable block
            m_gray = new Color(64, 64, 64, 255);

            // 3d shit

            // need these so we can see!
            m_fill_solid = new RasterizerState();
            // CullMode None draws faces of either winding, and a depth test of Less keeps the
            // nearest cube fragment where cubes overlap.
            m_fill_solid.CullMode = CullMode.None;
            m_fill_solid.FillMode = FillMode.Solid;
            m_stencil_solid = new DepthStencilState();
            m_stencil_solid.DepthBufferFunction = CompareFunction.Less;


            // need a camera to see the crap
            Vector3 eye   = new Vector3(m_map.Width / 2f, 
                                  -m_map.Height / 2f, m_map.Width * 1.09375f);
            Vector3 at = new Vector3(m_map.Width / 2f, 
                                  -m_map.Height / 2f, 1.001f);

            // Eye and target share x and y, so the camera looks straight along Z; the eye distance
            // scales with width, e.g. width 64 puts the eye at z 70 with the target at z 1.001.
            m_camera = new Camera(eye, at);

            // Uses a 60 degree field of view and a fixed aspect of 1, whatever the viewport shape,
            // with near and far planes at 0.1 and 100.
            m_camera.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(60.0f), 1f, .1f, 100.0f);

            m_diffuse = content.Load<Texture2D>("titleface");

            m_cube = m_content.Load<Model>("dot");

            foreach (ModelMesh mesh in m_cube.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // ContentManager caches loaded assets, so cloning gives each part its own
                    // effect and the parameters set here don't change the cached copy.
                    part.Effect = content.Load<Effect>("ubertitleblock").Clone();
                    part.Effect.Parameters["Scale"].SetValue(
                        new Vector4(0.5f, 0.5f, 0.5f, 1f));
                    part.Effect.Parameters["Diffuse"].SetValue(m_diffuse);
                    part.Effect.Parameters["AmbientColor"].SetValue(
                        new Microsoft.Xna.Framework.Vector4(0f, 0f, 0f, 1f));
                    // ZWrite and Time are set only when the effect declares them; the parameter
                    // lookup yields null for an unknown name, which this check relies on.
                    if (part.Effect.Parameters["ZWrite"] != null)
                    {
                        part.Effect.Parameters["ZWrite"].SetValue(1.0f);
                    }

                    if (part.Effect.Parameters["Time"] != null)
                    {
                        part.Effect.Parameters["Time"].SetValue(0.0f);
                    }
                }
            }

            // All three lists are pre-sized to one entry per pixel and filled in the same order.
            m_transforms = new List<Matrix>(m_map.Width * m_map.Height);
            m_next_transforms = new List<Matrix>(m_map.Width * m_map.Height);
            m_curr_transforms = new List<Matrix>(m_map.Width * m_map.Height);
            m_blend_factor = 0.0f;

            // compute transform for each cube
            for (int y = 0; y < m_map.Height; ++y)
            {
                for (int x = 0; x < m_map.Width; ++x)
                {
                    // Places the block at column x and row y counted from the bottom, with Z 1 as
                    // the rest height; all three lists start identical, so the first blend has
                    // nothing to jump from.
                    Matrix m = Matrix.CreateTranslation(
                        new Microsoft.Xna.Framework.Vector3(
                        x, y, 1.0f));
                    m_transforms.Add(m);
                    m_next_transforms.Add(m);
                    m_curr_transforms.Add(m);
                }
            }

            m_disposed = false;
            m_time = 0f;
        }

        /// <summary>
        /// Rewrites only the Z of every block's translation, in m_next_transforms when next is true
        /// and in m_transforms otherwise, while x and y track the column and row as i walks the
        /// grid row by row. Each case turns a phase f into its fractional part mod_f in [0,1) and
        /// sets Z = 1 + amplitude * sin(2π * mod_f), so one period of f is one full rise and fall.
        /// </summary>
        void SetBlockTransforms(EAnimMode mode, bool next)
        {
            int x = 0;
            int y = 0;

            switch(mode)
            {
                // Blocks at equal distance from the grid centre share a phase, forming rings; the
                // phase advances one period every 2 seconds and every 8 blocks of distance.
                case EAnimMode.POINT_WAVE:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        // The centre sits at width/2 - 0.5, e.g. width 8 gives 3.5, so columns 3
                        // and 4 are equally near it and x = 0 gives dx = -3.5.
                        float dx = x - (m_map.Width / 2f + 0.5f - 1);
                        float dy = y - (m_map.Height / 2f + 0.5f - 1);
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        float dist = (float)Math.Sqrt(dx * dx + dy * dy);

                        float f = m_time * (1f / 2f) + dist / 8f;

                        float mod_f = f - (float)Math.Floor(f);

                        // The row is flipped because block row y = 0 is the bottom texture row:
                        // the pixel index is (height - 1 - y) * width + x.
                        if (m_data[((m_map.Height - 1) - y) * m_map.Width + x] == m_gray)
                        {
                            if ((m_color_pop && next == false) ||
                               (m_next_pop && next == true))
                            {
                                // Using 1 - mod_f negates the sine, so flagged gray blocks rise
                                // while their neighbours sink, and only when the pop flag for this
                                // list is set.
                                mod_f = 1 - mod_f;
                            }
                        }

                        // An amplitude of 0.75 keeps Z within 0.25 to 1.75.
                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2) * (3.0f / 4.0f);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }

                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;

                case EAnimMode.DIAGONAL_SINE:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        // Example: at m_time 0, x = 1 and y = 2 give f = (0 + 0.2 + 0.2) / 2 =
                        // 0.2, so Z = 1 + sin(0.4π) ≈ 1.95.
                        float f = (m_time + x * (1.0f / 5f) + y * (1.0f / 10f)) * (1f / 2f);

                        float mod_f = f - (float)Math.Floor(f);

                        if (m_data[((m_map.Height - 1) - y) * m_map.Width + x] == m_gray)
                        {
                            if ((m_color_pop && next == false) ||
                               (m_next_pop && next == true))
                            {
                                mod_f = 1 - mod_f;
                            }
                        }

                        // An amplitude of 1 keeps Z within 0 to 2.
                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }

                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;

                case EAnimMode.VERTICAL_SINE:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        // The phase depends only on x, so each column moves as one; it shifts 0.1
                        // per column, so the wave repeats every 10 columns and every 2 seconds.
                        float f = (m_time + x * (1.0f / 5f)) * (1f / 2f);

                        float mod_f = f - (float)Math.Floor(f);

                        if (m_data[((m_map.Height - 1) - y) * m_map.Width + x] == m_gray)
                        {
                            if ((m_color_pop && next == false) ||
                               (m_next_pop && next == true))
                            {
                                mod_f = 1 - mod_f;
                            }
                        }

                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }

                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;

                case EAnimMode.HORIZONTAL_SINE:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        // The phase depends only on y, so each row moves as one, repeating every
                        // 10 rows.
                        float f = (m_time + y * (1.0f / 5f)) * (1f / 2f);

                        float mod_f = f - (float)Math.Floor(f);

                        if (m_data[((m_map.Height - 1) - y) * m_map.Width + x] == m_gray)
                        {
                            if ((m_color_pop && next == false) ||
                               (m_next_pop && next == true))
                            {
                                mod_f = 1 - mod_f;
                            }
                        }

                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }
                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;

                // Every block shares the time phase, and flips by row and by index parity give
                // single-block alternation; checker modes ignore gray pixels and the pop flags.
                case EAnimMode.CHECKER_1:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        float f = m_time * (1f / 2f);

                        float mod_f = f - (float)Math.Floor(f);
                        // i / width is the row number, so odd rows are flipped.
                        if (i / m_map.Width % 2 == 1)
                        {
                            mod_f = 1 - mod_f;
                        }

                        // Uses the linear index i, which has the same parity as x only when the
                        // width is even.
                        if (i % 2 == 1)
                        {
                            mod_f = 1 - mod_f;
                        }
                        // An amplitude of 0.4 keeps Z within 0.6 to 1.4.
                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2) * (2.0f / 5.0f);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }

                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;

                case EAnimMode.CHECKER_2:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        float f = m_time * (1f / 2f);

                        float mod_f = f - (float)Math.Floor(f);

                        // i / width % 4 / 2 is 1 for rows 2 and 3 of every 4, giving tiles 2
                        // blocks tall.
                        if (i / m_map.Width % 4 / 2 == 1)
                        {
                            mod_f = 1 - mod_f;
                        }

                        // i % 4 / 2 maps 0 and 1 to 0 and 2 and 3 to 1, giving tiles 2 blocks
                        // wide.
                        if (i % 4 / 2 == 1)
                        {
                            mod_f = 1 - mod_f;
                        }
                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2) * (2.0f / 5.0f);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }

                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;

                case EAnimMode.CHECKER_4:
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        Vector3 trans;

                        if (next)
                        {
                            trans = m_next_transforms[i].Translation;
                        }
                        else
                        {
                            trans = m_transforms[i].Translation;
                        }

                        float f = m_time * (1f / 2f);

                        float mod_f = f - (float)Math.Floor(f);

                        // Rows 4 to 7 of every 8 are flipped, and the column test below does the
                        // same, giving 4 by 4 tiles.
                        if ( i / m_map.Width % 8 / 4 == 1)
                        {
                            mod_f = 1 - mod_f;
                        }

                        if (i % 8 / 4 == 1)
                        {
                            mod_f = 1 - mod_f;
                        }
                        trans.Z = 1.0f + (float)Math.Sin(mod_f * Math.PI * 2) * (2.0f / 5.0f);

                        if (next)
                        {
                            Matrix m = m_next_transforms[i];
                            m.Translation = trans;
                            m_next_transforms[i] = m;
                        }
                        else
                        {
                            Matrix m = m_transforms[i];
                            m.Translation = trans;
                            m_transforms[i] = m;
                        }

                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y += 1;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Seconds since construction; it drives every mode's phase and the ten-second switch
        /// schedule.
        /// </summary>
        float m_time;

        bool m_disposed;

        public void Update(GameTime time)
        {
            m_time += (float)time.ElapsedGameTime.TotalSeconds;

            // every 10 seconds switch animations
            if ((int)m_time % 10 == 0 && m_blend_factor > 0f)
            {
                // Runs on the first frame whose whole seconds end in 0 after a blend has started;
                // requiring blend > 0 stops it firing at startup or again in the same second,
                // since the blend is reset below. The blend was near 1, so the new current mode
                // computes what was already shown and Z doesn't jump.
                m_anim_mode = m_next_anim_mode;
                // The next mode falls back to DIAGONAL_SINE and the pop flag to false; no other
                // value is assigned to them in this class.
                m_next_anim_mode = EAnimMode.DIAGONAL_SINE;

                m_color_pop = m_next_pop;
                m_next_pop = false;

                // hack to get it to stop jumping
                m_blend_factor = 0.0f;
            }
                
            // During the last second of each ten the blend is the fractional part of m_time, e.g.
            // m_time 19.25 gives 0.25.
            if ((int)m_time % 10 == 9)
            {
                // interpolate between them
                m_blend_factor = m_time - (float)Math.Floor(m_time);
            }

            // Both lists must be filled for this frame before the blend below reads them.
            SetBlockTransforms(m_anim_mode, false);
            SetBlockTransforms(m_next_anim_mode, true);

            // interpolate between blocks to blend anim steps
            {
                int x = 0;
                int y = 0;
                for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                {
                    // Example: p = 0.5, n = 1.5 and blend 0.25 give Z = 0.75.
                    float p = m_transforms[i].Translation.Z;
                    float n = m_next_transforms[i].Translation.Z;
                    Matrix m = m_curr_transforms[i];
                    Vector3 trans = m.Translation;
                    trans.Z = MathHelper.Lerp(p, n, m_blend_factor);
                    m.Translation = trans;
                    m_curr_transforms[i] = m;

                    x += 1;
                    if (x == m_map.Width)
                    {
                        x = 0;
                        y += 1;
                    }
                }
            }
        }

        // awwyeah
        public void Draw()
        {
            // After Dispose nothing is drawn.
            if (m_disposed)
            {
                return;
            }

            // Opaque blending plus the depth and rasterizer states from the constructor are set on
            // every call, since other drawing may have changed the device state.
            m_gfx.GraphicsDevice.BlendState = BlendState.Opaque;
            m_gfx.GraphicsDevice.DepthStencilState = m_stencil_solid;
            m_gfx.GraphicsDevice.RasterizerState = m_fill_solid;

            int x = 0;
            // y starts at the top texture row and counts down because block index 0 is the bottom
            // grid row, so pixel y * width + x is the same pixel SetBlockTransforms tests for
            // block i.
            int y = m_map.Height - 1;

            // draw cubies
            foreach (ModelMesh m in m_cube.Meshes)
            {
                foreach (Effect e in m.Effects)
                {
                    // Each block is drawn separately with the same mesh, using its own transform
                    // and colour written to the shared effect before the pass.
                    for (int i = 0; i < m_map.Width * m_map.Height; ++i)
                    {
                        // World times ViewProjection, in XNA's row-vector order.
                        e.Parameters["Transform"].SetValue(m_curr_transforms[i] * m_camera.ViewProjection);

                        Matrix cube_view = m_camera.View *
                                           m_curr_transforms[i];

                        // The light position is the translation of View multiplied by this block's
                        // world matrix.
                        e.Parameters["LightPosition"].SetValue(cube_view.Translation);

                        // Tints the cube with its source pixel colour.
                        e.Parameters["DiffuseColor"].SetValue(m_data[y * m_map.Width + x].ToVector4());


                        foreach (EffectPass pass in e.CurrentTechnique.Passes)
                        {
                            // Apply commits the parameter values just set before the mesh is
                            // drawn.
                            pass.Apply();
                            m.Draw();
                        }
                        x += 1;
                        if (x == m_map.Width)
                        {
                            x = 0;
                            y -= 1;
                        }
                    }
                }
            }
        }
    }
}
