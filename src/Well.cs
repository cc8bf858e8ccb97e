/*
 * Keeps the occupancy grid of a 3D block well and turns it into coloured vertex data for drawing.
 * The constructor loads the effects and textures and builds three sets of geometry. The first is
 * one vertex array per grid row for every cell, all starting at alpha 0. The second is a tinted
 * wire wall made of one quad per cell face. The third, only when the level layout asks for it, is
 * five large uniform wall quads. SetBlock, SetPreview, ClearPreview and ClearBlock edit the flat
 * per-cell arrays and recolour those vertices in place. CheckCompact arms a drop timer, and Update
 * then removes full rows through Compact and calls the drop callback. Draw and DrawMini push
 * matrices and textures into the effects and draw walls first, then blocks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EvmeRo
{
    /// <summary>
    /// The well is the grid within which block towers are dropped, rotated, manipulated, and (de)constructed.
    /// It players an integral part in the look of the game through its texturing, and lighting.
    /// </summary>
    public class Well 
    {
        // world units per well cell; piece models are two units a cube
        public const float VSCALE = 1.0f;

        /// <summary>
        /// Create a well.
        /// The well is made of several wall pieces, each with its own set of normals.
        /// This enables lighting to be more expressive.  
        /// The well can also be drawn in a limited way to enable it to serve as a backdrop.
        /// </summary>
        /// <param name="gfx"></param>
        /// <param name="content"></param>
        /// <param name="options"></param>
        /// <param name="level_data"></param>
        /// <param name="width">X dimension of the grid</param>
        /// <param name="height">Z dimension of the grid</param>
        /// <param name="depth">Y dimension of the grid</param>
        /// <param name="demo">Omit certain drawings if true</param>
        public Well(ref GraphicsDeviceManager gfx,
                    ref ContentManager content,
                    ref OptionsData options,
                    ref LevelData level_data,
                    int width,
                    int height,
                    int depth,
                    bool demo) {

            // Initialize data that's not usually already set.

            m_demo_mode = demo;

            m_level_data = level_data;
            m_options = options;

            // No drop callback and no piece are set until SetDropCallback and RegisterPiece are
            // called; Update checks the callback for null before calling it.
            m_dropped = null;
            m_piece = null;

            m_slicing = false;
            // depth + 1 is the "no block yet" value for m_slice_min. It is larger than any real y
            // index (0 to depth - 1), so the first SetBlock always lowers it, and FindNewMin
            // resets to the same value before rescanning.
            m_slice_min = depth + 1;
            m_slice_axis = 0;
            m_slice = 0;

            // Seconds the drop timer runs once CheckCompact finds a full row; Dropping() reports
            // true until Update has counted it down to zero.
            m_drop_length = 0.5f;

            m_should_compact = false;

            // Blocks are drawn with culling off, so both faces of every quad show. Walls cull
            // clockwise faces, so only one side of each wall quad is visible, depending on the
            // order its corners are listed in.
            m_fill_solid = new RasterizerState();
            m_fill_solid.CullMode = CullMode.None;
            m_fill_solid.FillMode = FillMode.Solid;

            m_fill_wall = new RasterizerState();
            m_fill_wall.CullMode = CullMode.CullClockwiseFace;
            m_fill_wall.FillMode = FillMode.Solid;


            // Walls draw with depth testing and depth writes off, so they never hide the blocks
            // drawn after them. Blocks use an ordinary less-than depth test with writes, so nearer
            // blocks hide farther ones.
            m_stencil_wall = new DepthStencilState();
            m_stencil_wall.DepthBufferFunction = CompareFunction.Always;
            m_stencil_wall.DepthBufferEnable = false;

            m_stencil_wall.DepthBufferWriteEnable = false;

            m_stencil_solid = new DepthStencilState();
            m_stencil_solid.DepthBufferFunction = CompareFunction.Less;
            m_stencil_solid.DepthBufferWriteEnable = true;
            m_stencil_solid.DepthBufferEnable = true;

            // Every later colour lookup indexes m_layer_colors modulo its count. The PIECE,
            // RAINBOW and DEPTH options give 16 entries that cycle by row index. The single-colour
            // options give one entry, so every row gets the same colour.
            switch(m_options.GetBlockTint().m_option) {
               case OptionsData.EBlockTint.PIECE:
               case OptionsData.EBlockTint.RAINBOW:
                  {
                     // Setup colors
                     m_layer_colors = new List<Color>(16);
                     // Sixteen colours, mostly a bright and a half-brightness version of each hue,
                     // ending with white and grey. Example: row 17 uses entry 17 % 16 = 1, the
                     // darker red.
                     m_layer_colors.Add(new Color(255,0,0,255));
                     m_layer_colors.Add(new Color(128,0,0,255));
                     m_layer_colors.Add(new Color(255,128,64,255));
                     m_layer_colors.Add(new Color(255,192,128,255));
                     m_layer_colors.Add(new Color(255,255,0,255));
                     m_layer_colors.Add(new Color(128,128,0,255));
                     m_layer_colors.Add(new Color(0,255,0,255));
                     m_layer_colors.Add(new Color(0,128,0,255));
                     m_layer_colors.Add(new Color(0,255,255,255));
                     m_layer_colors.Add(new Color(0,128,128,255));
                     m_layer_colors.Add(new Color(0,0,255,255));
                     m_layer_colors.Add(new Color(0,0,128,255));
                     m_layer_colors.Add(new Color(255,0,255,255));
                     m_layer_colors.Add(new Color(128,0,128,255));
                     m_layer_colors.Add(new Color(255,255,255,255));
                     m_layer_colors.Add(new Color(128,128,128,255));
                     break;
                  }
               case OptionsData.EBlockTint.DEPTH:
                  {
                     m_layer_colors = new List<Color>(16);
                     // Sixteen greys rising in steps of 16 from 16 to 240, then 255. Row colour
                     // brightens with row index and repeats every 16 rows.
                     m_layer_colors.Add(new Color(16,16,16,255));
                     m_layer_colors.Add(new Color(32,32,32,255));
                     m_layer_colors.Add(new Color(48,48,48,255));
                     m_layer_colors.Add(new Color(64,64,64,255));
                     m_layer_colors.Add(new Color(80,80,80,255));
                     m_layer_colors.Add(new Color(96,96,96,255));
                     m_layer_colors.Add(new Color(112,112,112,255));
                     m_layer_colors.Add(new Color(128,128,128,255));
                     m_layer_colors.Add(new Color(144,144,144,255));
                     m_layer_colors.Add(new Color(160,160,160,255));
                     m_layer_colors.Add(new Color(176,176,176,255));
                     m_layer_colors.Add(new Color(192,192,192,255));
                     m_layer_colors.Add(new Color(208,208,208,255));
                     m_layer_colors.Add(new Color(224,224,224,255));
                     m_layer_colors.Add(new Color(240,240,240,255));
                     m_layer_colors.Add(new Color(255,255,255,255));
                     break;
                  }
               case OptionsData.EBlockTint.WHITE:
               case OptionsData.EBlockTint.BLACK:
               case OptionsData.EBlockTint.RED:
               case OptionsData.EBlockTint.ORANGE:
               case OptionsData.EBlockTint.YELLOW:
               case OptionsData.EBlockTint.GREEN:
               case OptionsData.EBlockTint.BLUE:
               case OptionsData.EBlockTint.PURPLE:
                  {
                     m_layer_colors = new List<Color>(16);
                     // A single entry holding the chosen tint, so `index % 1` is always 0 and
                     // every row and wall cell shares this colour.
                     m_layer_colors.Add(m_options.GetBlockTint().m_tint);
                     break;
                  }
            }

            // The well starts in NORMAL mode. Switching to XRAY later goes through
            // Set3DRenderMode, which recolours the mini-well.
            m_3d_render_mode = E3DRenderMode.NORMAL;

            int i=0;
            
            // assign data
            
            m_gfx = gfx;
            // The graphics device is cached here; every draw and render-state change below goes
            // through m_gd rather than the manager.
            m_gd = gfx.GraphicsDevice;
            m_content = content;

            // Texture we're using (diffuse)
            if(!m_options.GetInfinite()) {
               // Outside infinite mode, the level's preferred block texture is written into the
               // options before the diffuse and normal block textures are looked up below, so the
               // level's choice decides which files load.
               m_options.SetBlockTexture((int)m_level_data.GetHUDLayout().m_preferred_block_tex);
            }

            // The wire-wall effect is always the "wirewell" asset. The uniform-wall effect, the
            // block effect and the wall, edge and block textures are named by the level's HUD
            // layout.
            m_wall_effect = m_content.Load<Effect>("wirewell");
            m_uni_wall_effect = m_content.Load<Effect>(m_level_data.GetHUDLayout().m_well_layout.m_wall_shader);
            m_block_effect = m_content.Load<Effect>(m_level_data.GetHUDLayout().m_well_layout.m_block_shader);
            m_diffuse = content.Load<Texture2D>(m_options.GetBlockTexture().m_texture_name);
            m_normal = content.Load<Texture2D>(m_options.GetBlockTexture().m_normal_name);
            // Uniform-wall textures are only loaded when the layout asks for uniform walls; Draw
            // and DrawMini check the same flag before using them.
            if(m_level_data.GetHUDLayout().m_well_layout.m_uniform_wall) {
               m_uni_wall_diffuse = content.Load<Texture2D>(m_level_data.GetHUDLayout().m_well_layout.m_wall_tex);
               m_uni_wall_normal = content.Load<Texture2D>("white");
            }
            m_wall_diffuse = content.Load<Texture2D>(m_level_data.GetHUDLayout().m_well_layout.m_wire_tex);
            m_wall_normal = content.Load<Texture2D>("white");
            m_edgemap = content.Load<Texture2D>(m_level_data.GetHUDLayout().m_well_layout.m_edge_tex);
            // The wipe map is shared by both wall effects; the draws pass it as the WipeMap
            // parameter alongside the edge map.
            m_wipemap = content.Load<Texture2D>("blockface_wipe");
            
            m_width = width;
            m_depth = depth;
            m_height = height;

            // All per-cell arrays are flat, with index y * width * height + z * width + x, so one
            // y row (slab) is a contiguous run of width * height entries. Example: with width 4
            // and height 4, cell (x 1, y 2, z 3) is 2*16 + 3*4 + 1 = 45.
            m_blocks = new bool[width*depth*height];
            m_preview = new bool[width*depth*height];
            m_colors = new Color[width*depth*height];
            m_mini_colors = new Color[width*depth*height];
            m_fixed = new bool[width*depth*height];
            
            // m_blocks and the colour arrays rely on their default values (false, and transparent
            // black with alpha 0); only the preview and immobile flags are cleared explicitly.
            for(i=0; i < width*depth*height; i++) {
                m_preview[i] = false;
                m_fixed[i] = false;
            }

            // Each cell gets five faces of six vertices (30); face index 4 is skipped below.
            // Example: 4 x 4 x 10 gives 4800 vertices, 480 per row array, drawn as 160 triangles
            // per row.
            m_num_block_verts = 30 * (int)m_width * (int)m_height * (int)m_depth;
            // m_layer[k] holds the cells of grid row y = depth - 1 - k, so every editor converts
            // with layer = depth - 1 - y. m_mini_layer uses the same order.
            m_layer = new List<VertexPositionColorTexture [ ] >((int)m_depth);
            m_mini_layer = new List<VertexPositionColorTexture [ ] >((int)m_depth);
           
            // Unit box whose faces, through the Side, SideUV and SideNormal helpers, supply corner
            // positions, texture coordinates and normals for every cell and wall quad built here.
            BoundingBox aabb = new BoundingBox(new Vector3(0,0,0),new Vector3(1,1,1));
            int index = 0;
            float x;
            int layer;

            for(x = 0; x < m_depth; x++) {
               // k counts from 0. The translation below puts these cells at world Y = depth - 1 -
               // k, which equals the grid y that maps to m_layer[k]. Grid y and world Y therefore
               // match, and y grows toward the floor.
               layer = (int)(m_depth - 1)-(int)x;
               // Each row array holds width * height * 30 vertices. Its size comes from dividing
               // the total by depth, which is exact because the total was built as a product
               // including depth.
               VertexPositionColorTexture [ ] verts = new VertexPositionColorTexture[m_num_block_verts / (int)m_depth];
               VertexPositionColorTexture [ ] verts_mini = new VertexPositionColorTexture[m_num_block_verts / (int)m_depth];

               index = 0;
               {
                  float y;
                  for(y = 0; y < m_height; y++) {
                     float z;
                     // The loops run the outer counter over height rows and the inner one over
                     // width, with the names swapped here. The inner value becomes the X
                     // translation and the outer the Z. A cell's 30 vertices therefore start at
                     // (row * width + column) * 30, the same offset SetBlock and the other editors
                     // compute.
                     for(z = 0; z < m_width; z++) {
                        // Row colour uses the row-array index k, not the grid y, when picking from
                        // the palette; every vertex of the cell gets it.
                        Color layer_color = m_layer_colors[layer % m_layer_colors.Count];

                        // Alpha 0 makes every cell invisible until SetBlock or SetPreview gives it
                        // a visible alpha. The RGB keeps the row colour.
                        layer_color.A = 0;

                        for(i=0; i < 6;i++ ) {
                            // Each face is split into two triangles from corners 0, 1, 3 and 1, 2,
                            // 3. The index only advances for faces actually written, which keeps
                            // exactly five faces, 30 vertices, per cell.
                            if(i != 4) {
                                Matrix m = Matrix.CreateTranslation(z,m_depth - 1 - x,y);
                                // The mini copy is shifted by half the width and half the height,
                                // centring it on the origin in X and Z; Y is not shifted.
                                Matrix m_mini = Matrix.CreateTranslation(z - m_width * 0.5f,m_depth - 1 - x ,y - m_height * 0.5f);

                                verts[index * 6].Position = aabb.Side(i,0) + m.Translation;
                                verts[index * 6 + 1].Position = aabb.Side(i,1) + m.Translation;
                                verts[index * 6 + 2].Position = aabb.Side(i,3) + m.Translation;
                                verts[index * 6].TextureCoordinate = aabb.SideUV(i,0);
                                verts[index * 6 + 1].TextureCoordinate = aabb.SideUV(i,1);
                                verts[index * 6 + 2].TextureCoordinate = aabb.SideUV(i,3);
                                verts[index * 6].Color = layer_color;
                                verts[index * 6 + 1].Color = layer_color;
                                verts[index * 6 + 2].Color = layer_color;
                                verts[index * 6 + 3].Position = aabb.Side(i,1) + m.Translation;
                                verts[index * 6 + 4].Position = aabb.Side(i,2) + m.Translation;
                                verts[index * 6 + 5].Position = aabb.Side(i,3) + m.Translation;
                                verts[index * 6 + 3].TextureCoordinate = aabb.SideUV(i,1);
                                verts[index * 6 + 4].TextureCoordinate = aabb.SideUV(i,2);
                                verts[index * 6 + 5].TextureCoordinate = aabb.SideUV(i,3);
                                verts[index * 6 + 3].Color = layer_color;
                                verts[index * 6 + 4].Color = layer_color;
                                verts[index * 6 + 5].Color = layer_color;


                                // Same corners, texture coordinates and colours as the main row,
                                // differing only in the centring offset, so the two copies stay
                                // cell-for-cell aligned.
                                verts_mini[index * 6].Position = aabb.Side(i,0) + m_mini.Translation;
                                verts_mini[index * 6 + 1].Position = aabb.Side(i,1) + m_mini.Translation;
                                verts_mini[index * 6 + 2].Position = aabb.Side(i,3) + m_mini.Translation;
                                verts_mini[index * 6].TextureCoordinate = aabb.SideUV(i,0);
                                verts_mini[index * 6 + 1].TextureCoordinate = aabb.SideUV(i,1);
                                verts_mini[index * 6 + 2].TextureCoordinate = aabb.SideUV(i,3);
                                verts_mini[index * 6].Color = layer_color;
                                verts_mini[index * 6 + 1].Color = layer_color;
                                verts_mini[index * 6 + 2].Color = layer_color;
                                verts_mini[index * 6 + 3].Position = aabb.Side(i,1) + m_mini.Translation;
                                verts_mini[index * 6 + 4].Position = aabb.Side(i,2) + m_mini.Translation;
                                verts_mini[index * 6 + 5].Position = aabb.Side(i,3) + m_mini.Translation;
                                verts_mini[index * 6 + 3].TextureCoordinate = aabb.SideUV(i,1);
                                verts_mini[index * 6 + 4].TextureCoordinate = aabb.SideUV(i,2);
                                verts_mini[index * 6 + 5].TextureCoordinate = aabb.SideUV(i,3);
                                verts_mini[index * 6 + 3].Color = layer_color; 
                                verts_mini[index * 6 + 4].Color = layer_color; 
                                verts_mini[index * 6 + 5].Color = layer_color; 

                                ++index;
                            }  // skip front wall plane (i == 4)
                        }
                     }
                  }
               }
               // Rows are appended in k order, so list position equals k and the depth - 1 - y
               // conversion holds.
               m_layer.Add(verts);
               m_mini_layer.Add(verts_mini);
            }

            // Now the wireframe outline well.
            m_num_walls = width*depth*12+height*depth*12+width*height*6;
            m_walls = new UberVertex[m_num_walls];
            i=0;
            {
               float z;  
               for(z = 0; z < m_depth; z++) {
                   float y;
                   for(y = 0; y < m_height; y++) {
                       // Wall outside x = 0: one quad per (row, z) cell placed at x = -1, using
                       // face 3 of the unit box. Its colour comes from the row index modulo the
                       // palette, so the wall stripes match the row colours.
                       Vector3 m = new Vector3(-1,z ,y);
                       m_walls[i].Position = aabb.Side(3,0) + m;
                       m_walls[i+1].Position = aabb.Side(3,1) + m;
                       m_walls[i+2].Position = aabb.Side(3,3) + m;
                       m_walls[i].TexCoord = aabb.SideUV(3,0);
                       m_walls[i+1].TexCoord = aabb.SideUV(3,1);
                       m_walls[i+2].TexCoord = aabb.SideUV(3,3);
                       m_walls[i].Normal = aabb.SideNormal(3,0);
                       m_walls[i+1].Normal = aabb.SideNormal(3,1);
                       m_walls[i+2].Normal = aabb.SideNormal(3,3);
                       m_walls[i].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                       m_walls[i+1].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                       m_walls[i+2].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                       m_walls[i+3].Position = aabb.Side(3,1) + m;
                       m_walls[i+4].Position = aabb.Side(3,2) + m;
                       m_walls[i+5].Position = aabb.Side(3,3) + m;
                       m_walls[i+3].TexCoord = aabb.SideUV(3,1);
                       m_walls[i+4].TexCoord = aabb.SideUV(3,2);
                       m_walls[i+5].TexCoord = aabb.SideUV(3,3);
                       m_walls[i+3].Normal = aabb.SideNormal(3,1);
                       m_walls[i+4].Normal = aabb.SideNormal(3,2);
                       m_walls[i+5].Normal = aabb.SideNormal(3,3);
                       m_walls[i+3].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                       m_walls[i+4].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                       m_walls[i+5].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                       i += 6;
                   }
               }
            }

            {
                
                float z;  
                for(z = 0; z < m_depth; z++) {
                    
                   float y;
                   for(y = 0; y < m_height; y++) {
                       
                        // Wall outside x = width - 1: one quad per (row, z) cell at x = width,
                        // using face 2, coloured by row like the opposite wall.
                        Vector3 m = new Vector3(m_width,z,y);
                        m_walls[i].Position = aabb.Side(2,0) + m;
                        m_walls[i+1].Position = aabb.Side(2,1) + m;
                        m_walls[i+2].Position = aabb.Side(2,3) + m;
                        m_walls[i].TexCoord = aabb.SideUV(2,0);
                        m_walls[i+1].TexCoord = aabb.SideUV(2,1);
                        m_walls[i+2].TexCoord = aabb.SideUV(2,3);
                        m_walls[i].Normal = aabb.SideNormal(2,0);
                        m_walls[i+1].Normal = aabb.SideNormal(2,1);
                        m_walls[i+2].Normal = aabb.SideNormal(2,3);
                        m_walls[i].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+1].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+2].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+3].Position = aabb.Side(2,1) + m;
                        m_walls[i+4].Position = aabb.Side(2,2) + m;
                        m_walls[i+5].Position = aabb.Side(2,3) + m;
                        m_walls[i+3].TexCoord = aabb.SideUV(2,1);
                        m_walls[i+4].TexCoord = aabb.SideUV(2,2);
                        m_walls[i+5].TexCoord = aabb.SideUV(2,3);
                        m_walls[i+3].Normal = aabb.SideNormal(2,1);
                        m_walls[i+4].Normal = aabb.SideNormal(2,2);
                        m_walls[i+5].Normal = aabb.SideNormal(2,3);
                        m_walls[i+3].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+4].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+5].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        i += 6;
                    }
                }
            }
            {
                float z;  
                for(z = 0; z < m_depth; z++) {
                   float y;
                   for(y = 0; y < m_width; y++) {
                        // Wall beyond the last z (z = height), one quad per (row, x) cell using
                        // face 0. The next block builds the matching wall at z = -1 using face 1.
                        Vector3 m = new Vector3(y,z,m_height);
                        m_walls[i].Position = aabb.Side(0,0) + m;
                        m_walls[i+1].Position = aabb.Side(0,1) + m;
                        m_walls[i+2].Position = aabb.Side(0,3) + m;
                        m_walls[i].TexCoord = aabb.SideUV(0,0);
                        m_walls[i+1].TexCoord = aabb.SideUV(0,1);
                        m_walls[i+2].TexCoord = aabb.SideUV(0,3);
                        m_walls[i].Normal = aabb.SideNormal(0,0);
                        m_walls[i+1].Normal = aabb.SideNormal(0,1);
                        m_walls[i+2].Normal = aabb.SideNormal(0,3);
                        m_walls[i].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+1].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+2].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+3].Position = aabb.Side(0,1) + m;
                        m_walls[i+4].Position = aabb.Side(0,2) + m;
                        m_walls[i+5].Position = aabb.Side(0,3) + m;
                        m_walls[i+3].TexCoord = aabb.SideUV(0,1);
                        m_walls[i+4].TexCoord = aabb.SideUV(0,2);
                        m_walls[i+5].TexCoord = aabb.SideUV(0,3);
                        m_walls[i+3].Normal = aabb.SideNormal(0,1);
                        m_walls[i+4].Normal = aabb.SideNormal(0,2);
                        m_walls[i+5].Normal = aabb.SideNormal(0,3);
                        m_walls[i+3].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+4].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+5].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        i += 6;
                    }
                }
            }
            {
                float z;  
                for(z = 0; z < m_depth; z++) {
                   float y;
                   for(y = 0; y < m_width; y++) {
                        // Wall before the first z, at z = -1; the inner counter named y is
                        // actually the x column here.
                        Vector3 m = new Vector3(y,z,-1);
                        m_walls[i].Position = aabb.Side(1,0) + m;
                        m_walls[i+1].Position = aabb.Side(1,1) + m;
                        m_walls[i+2].Position = aabb.Side(1,3) + m;
                        m_walls[i].TexCoord = aabb.SideUV(1,0);
                        m_walls[i+1].TexCoord = aabb.SideUV(1,1);
                        m_walls[i+2].TexCoord = aabb.SideUV(1,3);
                        m_walls[i].Normal = aabb.SideNormal(1,0);
                        m_walls[i+1].Normal = aabb.SideNormal(1,1);
                        m_walls[i+2].Normal = aabb.SideNormal(1,3);
                        m_walls[i].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+1].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+2].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+3].Position = aabb.Side(1,1) + m;
                        m_walls[i+4].Position = aabb.Side(1,2) + m;
                        m_walls[i+5].Position = aabb.Side(1,3) + m;
                        m_walls[i+3].TexCoord = aabb.SideUV(1,1);
                        m_walls[i+4].TexCoord = aabb.SideUV(1,2);
                        m_walls[i+5].TexCoord = aabb.SideUV(1,3);
                        m_walls[i+3].Normal = aabb.SideNormal(1,1);
                        m_walls[i+4].Normal = aabb.SideNormal(1,2);
                        m_walls[i+5].Normal = aabb.SideNormal(1,3);
                        m_walls[i+3].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+4].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        m_walls[i+5].Color = m_layer_colors[(int)z % m_layer_colors.Count].ToVector4();
                        i+=6;
                    }
                }
            }
            {
                float z;  
                for(z = 0; z < m_height; z++) {
                   float y;

                   for(y = 0; y < m_width; y++) {

                        // Floor at y = depth, the row Test treats as blocked. It is plain white
                        // rather than row-coloured, and every corner takes the same texture
                        // coordinate, so the whole floor samples one texel.
                        Vector3 m = new Vector3(y,m_depth,z);

                        m_walls[i].Position = aabb.Side(5,0) + m;
                        m_walls[i+1].Position = aabb.Side(5,1) + m;
                        m_walls[i+2].Position = aabb.Side(5,3) + m;
                        m_walls[i].TexCoord = aabb.SideUV(5,1);
                        m_walls[i+1].TexCoord = aabb.SideUV(5,1);
                        m_walls[i+2].TexCoord = aabb.SideUV(5,1);
                        m_walls[i].Normal = aabb.SideNormal(5,0);
                        m_walls[i+1].Normal = aabb.SideNormal(5,1);
                        m_walls[i+2].Normal = aabb.SideNormal(5,3);
                        m_walls[i].Color = new Color(255,255,255,255).ToVector4();
                        m_walls[i+1].Color = new Color(255,255,255,255).ToVector4();
                        m_walls[i+2].Color = new Color(255,255,255,255).ToVector4();
                        m_walls[i+3].Position = aabb.Side(5,1) + m;
                        m_walls[i+4].Position = aabb.Side(5,2) + m;
                        m_walls[i+5].Position = aabb.Side(5,3) + m;
                        m_walls[i+3].TexCoord = aabb.SideUV(5,1);
                        m_walls[i+4].TexCoord = aabb.SideUV(5,1);
                        m_walls[i+5].TexCoord = aabb.SideUV(5,1);
                        m_walls[i+3].Normal = aabb.SideNormal(5,1);
                        m_walls[i+4].Normal = aabb.SideNormal(5,2);
                        m_walls[i+5].Normal = aabb.SideNormal(5,3);
                        m_walls[i+3].Color = new Color(255,255,255,255).ToVector4();
                        m_walls[i+4].Color = new Color(255,255,255,255).ToVector4();
                        m_walls[i+5].Color = new Color(255,255,255,255).ToVector4();
                        i += 6;
                    }
                }
            }

            // From here m_num_walls counts quads rather than vertices; the draws pass twice this
            // value as the triangle count. Example 4 x 4 x 10: 1056 / 6 = 176 quads, 352
            // triangles.
            m_num_walls = i / 6;

            // Uniform and endless well walls
            if(m_level_data.GetHUDLayout().m_well_layout.m_uniform_wall) {
               
               // Uniform walls are single quads covering a whole side. The unit face is scaled
               // component-wise by the well size, and i/6 replaces this starting value after the
               // quads are built.
               m_num_uni_walls = 6 * 4;
               // Sized with the wire-wall quad count, which is far more than the 30 vertices the
               // five quads below use.
               m_uni_walls = new UberVertex[m_num_walls];
               i=0;

               // Left
               {
                  // Left uniform wall: face 3 scaled by (1, depth, height) and moved to x = -1,
                  // covering the same area as all the per-cell left wall quads together.
                  Vector3 m = new Vector3(-1,0,0);

                  m_uni_walls[i].Position = aabb.Side(3,0) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+1].Position = aabb.Side(3,1) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+2].Position = aabb.Side(3,3) * new Vector3(1,m_depth,m_height) + m;
                  // Texture coordinates are taken from rotated corners (1, 2, 0, then 2, 3, 0)
                  // rather than the position corners, turning the texture a quarter on the big
                  // quad.
                  m_uni_walls[i].TexCoord = aabb.SideUV(3,1);
                  m_uni_walls[i+1].TexCoord = aabb.SideUV(3,2);
                  m_uni_walls[i+2].TexCoord = aabb.SideUV(3,0);
                  m_uni_walls[i].Normal = aabb.SideNormal(3,0);
                  m_uni_walls[i+1].Normal = aabb.SideNormal(3,1);
                  m_uni_walls[i+2].Normal = aabb.SideNormal(3,3);
                  m_uni_walls[i].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+1].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+2].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+3].Position = aabb.Side(3,1) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+4].Position = aabb.Side(3,2) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+5].Position = aabb.Side(3,3) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+3].TexCoord = aabb.SideUV(3,2);
                  m_uni_walls[i+4].TexCoord = aabb.SideUV(3,3);
                  m_uni_walls[i+5].TexCoord = aabb.SideUV(3,0);
                  m_uni_walls[i+3].Normal = aabb.SideNormal(3,1);
                  m_uni_walls[i+4].Normal = aabb.SideNormal(3,2);
                  m_uni_walls[i+5].Normal = aabb.SideNormal(3,3);
                  m_uni_walls[i+3].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+4].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+5].Color = new Color(255,255,255,255).ToVector4();
                  i += 6;
               }
               {
                  // Right uniform wall at x = width, same scaling and texture rotation as the left
                  // one.
                  Vector3 m = new Vector3(m_width,0,0);

                  m_uni_walls[i].Position = aabb.Side(2,0) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+1].Position = aabb.Side(2,1) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+2].Position = aabb.Side(2,3) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i].TexCoord = aabb.SideUV(2,1);
                  m_uni_walls[i+1].TexCoord = aabb.SideUV(2,2);
                  m_uni_walls[i+2].TexCoord = aabb.SideUV(2,0);
                  m_uni_walls[i].Normal = aabb.SideNormal(2,0);
                  m_uni_walls[i+1].Normal = aabb.SideNormal(2,1);
                  m_uni_walls[i+2].Normal = aabb.SideNormal(2,3);
                  m_uni_walls[i].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+1].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+2].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+3].Position = aabb.Side(2,1) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+4].Position = aabb.Side(2,2) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+5].Position = aabb.Side(2,3) * new Vector3(1,m_depth,m_height) + m;
                  m_uni_walls[i+3].TexCoord = aabb.SideUV(2,2);
                  m_uni_walls[i+4].TexCoord = aabb.SideUV(2,3);
                  m_uni_walls[i+5].TexCoord = aabb.SideUV(2,0);
                  m_uni_walls[i+3].Normal = aabb.SideNormal(2,1);
                  m_uni_walls[i+4].Normal = aabb.SideNormal(2,2);
                  m_uni_walls[i+5].Normal = aabb.SideNormal(2,3);
                  m_uni_walls[i+3].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+4].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+5].Color = new Color(255,255,255,255).ToVector4();
                  i += 6;
               }
               {
                  // The two z walls scale by (width, depth, 1), one moved to z = height and one to
                  // z = -1.
                  Vector3 m = new Vector3(0,0,m_height);

                  m_uni_walls[i].Position = aabb.Side(0,0) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+1].Position = aabb.Side(0,1) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+2].Position = aabb.Side(0,3) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i].TexCoord = aabb.SideUV(0,1);
                  m_uni_walls[i+1].TexCoord = aabb.SideUV(0,2);
                  m_uni_walls[i+2].TexCoord = aabb.SideUV(0,0);
                  m_uni_walls[i].Normal = aabb.SideNormal(0,0);
                  m_uni_walls[i+1].Normal = aabb.SideNormal(0,1);
                  m_uni_walls[i+2].Normal = aabb.SideNormal(0,3);
                  m_uni_walls[i].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+1].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+2].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+3].Position = aabb.Side(0,1) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+4].Position = aabb.Side(0,2) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+5].Position = aabb.Side(0,3) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+3].TexCoord = aabb.SideUV(0,2);
                  m_uni_walls[i+4].TexCoord = aabb.SideUV(0,3);
                  m_uni_walls[i+5].TexCoord = aabb.SideUV(0,0);
                  m_uni_walls[i+3].Normal = aabb.SideNormal(0,1);
                  m_uni_walls[i+4].Normal = aabb.SideNormal(0,2);
                  m_uni_walls[i+5].Normal = aabb.SideNormal(0,3);
                  m_uni_walls[i+3].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+4].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+5].Color = new Color(255,255,255,255).ToVector4();
                  i += 6;
               }
               {
                  Vector3 m = new Vector3(0,0,-1);

                  m_uni_walls[i].Position = aabb.Side(1,0) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+1].Position = aabb.Side(1,1) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+2].Position = aabb.Side(1,3) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i].TexCoord = aabb.SideUV(1,1);
                  m_uni_walls[i+1].TexCoord = aabb.SideUV(1,2);
                  m_uni_walls[i+2].TexCoord = aabb.SideUV(1,0);
                  m_uni_walls[i].Normal = aabb.SideNormal(1,0);
                  m_uni_walls[i+1].Normal = aabb.SideNormal(1,1);
                  m_uni_walls[i+2].Normal = aabb.SideNormal(1,3);
                  m_uni_walls[i].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+1].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+2].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+3].Position = aabb.Side(1,1) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+4].Position = aabb.Side(1,2) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+5].Position = aabb.Side(1,3) * new Vector3(m_width,m_depth,1) + m;
                  m_uni_walls[i+3].TexCoord = aabb.SideUV(1,2);
                  m_uni_walls[i+4].TexCoord = aabb.SideUV(1,3);
                  m_uni_walls[i+5].TexCoord = aabb.SideUV(1,0);
                  m_uni_walls[i+3].Normal = aabb.SideNormal(1,1);
                  m_uni_walls[i+4].Normal = aabb.SideNormal(1,2);
                  m_uni_walls[i+5].Normal = aabb.SideNormal(1,3);
                  m_uni_walls[i+3].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+4].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+5].Color = new Color(255,255,255,255).ToVector4();
                  i += 6;
               }
               {
                  // Floor quad at y = depth scaled by (width, 1, height). Its first triangle takes
                  // corners 3, 1, 0 instead of 0, 1, 3, and its texture coordinates alternate
                  // between two corners.
                  Vector3 m = new Vector3(0,m_depth,0);

                  m_uni_walls[i].Position = aabb.Side(5,3) * new Vector3(m_width,1,m_height) + m;
                  m_uni_walls[i+1].Position = aabb.Side(5,1) * new Vector3(m_width,1,m_height) + m;
                  m_uni_walls[i+2].Position = aabb.Side(5,0) * new Vector3(m_width,1,m_height) + m;
                  m_uni_walls[i].TexCoord = aabb.SideUV(5,1);
                  m_uni_walls[i+1].TexCoord = aabb.SideUV(5,0);
                  m_uni_walls[i+2].TexCoord = aabb.SideUV(5,1);
                  m_uni_walls[i].Normal = aabb.SideNormal(5,0);
                  m_uni_walls[i+1].Normal = aabb.SideNormal(5,3);
                  m_uni_walls[i+2].Normal = aabb.SideNormal(5,1);
                  m_uni_walls[i].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+1].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+2].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+3].Position = aabb.Side(5,1) * new Vector3(m_width,1,m_height) + m;
                  m_uni_walls[i+4].Position = aabb.Side(5,2) * new Vector3(m_width,1,m_height) + m;
                  m_uni_walls[i+5].Position = aabb.Side(5,3) * new Vector3(m_width,1,m_height) + m;
                  m_uni_walls[i+3].TexCoord = aabb.SideUV(5,1);
                  m_uni_walls[i+4].TexCoord = aabb.SideUV(5,0);
                  m_uni_walls[i+5].TexCoord = aabb.SideUV(5,1);
                  m_uni_walls[i+3].Normal = aabb.SideNormal(5,1);
                  m_uni_walls[i+4].Normal = aabb.SideNormal(5,2);
                  m_uni_walls[i+5].Normal = aabb.SideNormal(5,3);
                  m_uni_walls[i+3].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+4].Color = new Color(255,255,255,255).ToVector4();
                  m_uni_walls[i+5].Color = new Color(255,255,255,255).ToVector4();
                  i += 6;
               }
            
            }

            // When the uniform block ran, i is 30 and this gives 5 quads. Draw and DrawMini only
            // draw the uniform walls under the same layout flag.
            m_num_uni_walls = i/6;

            // Init the state as not being destroyed, so Update() doesn't return early.
            m_disposed = false;

            // Initialize the control state, which can be changed by other objects.
            m_tint = new Color(0,0,0,0);

        }

        /// <summary>
        /// Gets or sets the render target associated with the well.
        /// </summary>
        public RenderTarget2D RenderTarget { 
           get {
              return m_rt;
           }
           set {
              m_rt = value;
           }
        }

        /// <summary>
        /// Controls enabling and disabling for the well visual appearence.
        /// </summary>
        /// <param name="tint">
        /// Gives a percentage and color by which to modify the well's visual appearance.
        /// </param>
        public void SetTint(Color tint) {
            m_tint = tint;
        }

        /// <summary>
        /// Controls enabling and disabling for the well visual appearence.
        /// </summary>
        /// <param name="tint">
        /// Gives a percentage and color by which to modify the well's visual appearance.
        /// </param>
        public void SetWireTint(Color tint) {
            m_wire_tint = tint;
        }

        /// <returns>
        /// Whether or not the well stack is in the process of being dropped.
        /// If true, no other behaviors should run, else targeting failures could occur.
        /// </returns>
        public bool Dropping() {
            // True while the drop timer set by CheckCompact is above zero; Update clamps it to
            // exactly zero when it runs out.
            return m_droptime > 0;
        }

        /// <returns>
        /// The slab position for which lowest slab containing a block.
        /// </returns>
        public int GetMinSlab() {
            // Returns the smallest y index holding a block. Since Test treats y >= depth as the
            // floor, this is the occupied row nearest the open top (y = 0). depth + 1 means no
            // block has been recorded.
            return m_slice_min;
        }

        /// <summary>
        /// Notify the well that it's no longer in use, and if it has any internal state to get rid of, to do so now.
        /// This function only performs bookeeping checks, and uses m_disposed flag to affect other functions.
        /// </summary>
        public void Dispose() {
            // After this, Update and Draw return at once. Nothing else is released, and DrawMini
            // does not check the flag.
            m_disposed = true;
        }

        /// <returns>The width of the grid.</returns>
        public float Width {
            get {
                // The setters only change the stored number. The flat arrays, row vertex arrays
                // and wall quads built in the constructor keep their original size, while every
                // index calculation reads the current value.
                return m_width;
            }
            set {
                m_width = value;
            }
        }

        /// <returns>The height of the grid.</returns>
        public float Height {
            get {
                return m_height;
            }
            set {
                m_height = value;
            }
        }

        /// <returns>The depth of the grid.</returns>
        public float Depth {
            get {
                return m_depth;
            }
            set {
                m_depth = value;
            }
        }

        // Store reference to the piece currently being manipulated in the well.
        public void RegisterPiece(Piece piece) {
            m_piece = piece;
        }

        // Determine if a piece can fit within the well; returns false if the piece is too large.
        public bool PieceValid(Piece piece) {
           
           // A piece fits only when its extent is below width - 1 in X and below height - 1 in Z;
           // Y is not checked. Example: width 6 rejects any extent.X of 5 or more.
           Vector3 extent = piece.GetExtent();
           
           if(extent.X >= (m_width - 1)) return false;
           if(extent.Z >= (m_height - 1)) return false;
           if(extent.Z >= (m_height - 1)) return false;
           if(extent.X >= (m_width - 1)) return false;

           // U_MEDIUM pieces are refused whatever their extent.
           if(piece.GetPieceType() == Piece.EPieceType.U_MEDIUM) {
              return false;
           }

           return true;
        }

        /// <returns>Returns the current 3D rendering mode(level of detail one).</returns>
        public E3DRenderMode Get3DRenderMode() {
           return m_3d_render_mode;
        }

        /// <summary>
        /// Defines the different types of 3D rendering modes for stack block highlight.
        /// </summary>
        public enum E3DRenderMode {
           NORMAL,  // each block has semi-transparent front face and opaque sides
           XRAY,    // each lower block has semi-transparent sides and opaque front face

           COUNT
        };

        /// <summary>
        /// Resetting the well block colours back to the original colour.
        /// </summary>
        public void SetDefaultMiniColoring() {

           // Returns the mini-well from x-ray alpha. Cells at 64 (occupied cells x-ray dimmed) go
           // back to 255, and every other cell becomes fully transparent, including the black
           // filler cells x-ray added. Only rows from m_slice_min to the floor are visited, since
           // rows above it hold no blocks.
           for(int x = 0; x < m_width; x++) {
              for(int z = 0; z < m_height; z++) {
                 for(int y = m_slice_min; y < (int)m_depth; y++) {

                    int alpha = m_mini_colors[ y * (int)m_width * (int)m_height + z * (int)m_width + x ].A;
                    
                    if(alpha == 64) {
                       m_mini_colors[ y * (int)m_width * (int)m_height + z * (int)m_width + x ].A = 255; 
                    }
                    else {
                       m_mini_colors[ y * (int)m_width * (int)m_height + z * (int)m_width + x ].A = 0; 
                    }

                    // The stored colour is copied to all 30 vertices of the cell in the mini row
                    // array (depth - 1 - y); the main m_layer is untouched.
                    for(int i=0; i < 30; ++i) {
                        m_mini_layer[(int)(m_depth - 1 - y)][ ( z * (int)m_width + x) * 30 + i ].Color = m_mini_colors[ y * (int)m_width * (int)m_height + z * (int)m_width + x ];
                    }
                 }
              }
           }
        }

        /// <summary>
        /// Setting the well to have x-ray coloring.
        /// </summary>
        private void SetXrayMiniColoring() {

           // X-ray pass: occupied cells (alpha 255) drop to 64. Empty cells become opaque black if
           // any block sits above them in the same column (smaller y), else transparent. Example:
           // a column with a block only at y 5 gives y 5 alpha 64 and turns y 6 to depth - 1
           // black.
           for(int x = 0; x < m_width; x++) {
              for(int z = 0; z < m_height; z++) {
                 for(int y = m_slice_min; y < (int)m_depth; y++) {

                    int alpha = m_mini_colors[ y * (int)m_width * (int)m_height + z * (int)m_width + x ].A;
                    
                    if(alpha == 255) {
                       m_mini_colors[ y  * (int)m_width * (int)m_height + z * (int)m_width + x ].A = 64;
                    }
                    else {
                       bool first_block = true;

                       // Scans every row above the current one, so a column costs up to depth
                       // squared checks.
                       for(int i = 0; i < y; ++i) {
                          if(m_blocks[ i  * (int)m_width * (int)m_height + z * (int)m_width + x ] == true) first_block = false;
                       }

                       if(first_block == false) {
                          m_mini_colors[ y  * (int)m_width * (int)m_height + z * (int)m_width + x ] = new Color(0,0,0,255);
                       }
                       else {
                          m_mini_colors[ y  * (int)m_width * (int)m_height + z * (int)m_width + x ] = new Color(0,0,0,0);   
                       }
                    }

                    for(int i=0; i < 30; ++i) {
                        m_mini_layer[(int)(m_depth - 1 - y)][ ( z * (int)m_width + x) * 30 + i ].Color = m_mini_colors[ y * (int)m_width * (int)m_height + z * (int)m_width + x ];
                    }
                 }
              }
           }
        }

        /// <summary>
        /// Sets a different 3D render mode.
        /// </summary>
        /// <param name="mode">
        /// The different types of render mode.
        /// </param>
        public void Set3DRenderMode(E3DRenderMode mode) {
           // Recolouring only happens on an actual change. The two colour passes map alpha values
           // and are not repeatable: running the default pass twice turns 255 into 0. Setting the
           // same mode again must therefore do nothing.
           E3DRenderMode old = m_3d_render_mode;
           m_3d_render_mode = mode;

           if(m_3d_render_mode == old) return;

           switch(m_3d_render_mode) {
              case E3DRenderMode.NORMAL:
                 {
                    SetDefaultMiniColoring();
                    break;
                 }

              case E3DRenderMode.XRAY:
                 {
                    SetXrayMiniColoring();
                    break;
                 }
            }
        }

        /// <summary>
        /// Delegate with no arguments, invoked whenever a full layer has been dropped.
        /// </summary>
        public delegate void FaceDropped();

        private GraphicsDeviceManager m_gfx;
        private GraphicsDevice m_gd;
        private ContentManager m_content;

        // Various grid dimension related members
        private float m_width;  // x 
        private float m_depth;  // y
        private float m_height; // z
        
        private FaceDropped m_dropped;

        /// <summary>
        /// Occupancy per cell. m_preview marks ghost cells set by SetPreview. m_colors and
        /// m_mini_colors keep each block's caller colour, and the mini copy also carries x-ray
        /// alpha. m_fixed marks immobile blocks, which Compact treats specially.
        /// </summary>
        private bool [] m_blocks;
        private bool [] m_preview;
        private Color [] m_colors;
        private Color [] m_mini_colors;
        private bool [] m_fixed;

        private Effect m_wall_effect;
        private Effect m_uni_wall_effect;
        private Effect m_block_effect;
                
        private OptionsData m_options;

        private int m_num_walls;
        private UberVertex [] m_walls;

        private int m_num_uni_walls;
        private UberVertex [] m_uni_walls;

        // Tinting 
        private Color m_tint;
        private Color m_wire_tint;

        // Blocks
        private int m_num_block_verts;
        private List< VertexPositionColorTexture [] > m_layer;
        private List< VertexPositionColorTexture [] > m_mini_layer;

        //Render Target (directional render).
        private RenderTarget2D m_rt;

        // Shader textures handled by this class.
        private Texture2D m_diffuse;
        private Texture2D m_normal;
        private Texture2D m_wall_diffuse;
        private Texture2D m_uni_wall_diffuse;
        private Texture2D m_wall_normal;
        private Texture2D m_uni_wall_normal;
        private Texture2D m_edgemap;
        private Texture2D m_wipemap;

        // Rasterization/depth-stencil states
        private RasterizerState m_fill_solid;
        private RasterizerState m_fill_wall;

        // Class-passed references
        private LevelData m_level_data;

        // Depth stencil states for certain drawing
        private DepthStencilState m_stencil_wall;
        private DepthStencilState m_stencil_solid;

        // Counts the "total" time that has elapsed
        private float m_time;

        // Demo mode occurs when the choose-a-level option is up
        private bool m_demo_mode;

        // Drop animation member
        private float m_droptime;
        private bool m_should_compact;

        // Length of a single drop frame.
        private float m_drop_length;

        // Slice animation member
        private int m_slice;
        private int m_slice_axis;
        private float m_slice_ticker;
        private bool m_slicing;
        private int m_slice_min;

        // Piece
        private Piece m_piece;

        // Destruction flag for above.
        private bool m_disposed;

        // Layering colors
        private List<Color> m_layer_colors;

        // 3D Mode
        private E3DRenderMode  m_3d_render_mode;

        /// <summary>
        /// Basic vertex structure for the vertex buffer of blocks.
        /// </summary>
        public struct ModelVertex {
            private Vector3 m_position;
            private Color m_color;
            private Vector2 m_texcoord;

            /// <summary>
            /// 24 bytes: a 3-float position plus the 4-byte colour counted as a fourth slot, then
            /// two texture-coordinate floats, matching Vector3 + Color + Vector2.
            /// </summary>
            public static int SizeInBytes { get { return (3+1)*4+1*2*4; } }

            public ModelVertex(Vector3 position, Color color, Vector2 texcoord) {
                m_position = position;
                m_color = color;
                m_texcoord = texcoord;
            }

            public Vector3 Position { get { return m_position; } set { m_position = value; } }
            public Color Color { get { return m_color; } set { m_color = value; } }
            public Vector2 TexCoord { get { return m_texcoord; } set { m_texcoord = value; } }
        }

        /// <summary>
        /// Checked only by Update, so a paused well still draws, but its time, drop timer and slice
        /// sweep stand still.
        /// </summary>
        private bool m_paused;

        /// <summary>
        /// Returns the well into a paused state in which further effects updates are stopped.
        /// </summary>
        public void Pause() {
            m_paused = true;
        }

        /// <summary>
        /// Removes the well from a paused state back into an updating/interactive mode.
        /// </summary>
        public void Resume() {
            m_paused = false;
        }

        /// <summary>
        /// Sets the callback invoked whenever a full layer has been dropped.
        /// </summary>
        public void SetDropCallback(FaceDropped dropped) {
            // Replaces any earlier callback. Update calls it once for each row Compact removes.
            m_dropped = dropped;
        }

        /// <returns>Whether a block occupies the given cell; cells outside the grid hold no block.</returns>
        public bool BlockExists(int x, int y, int z) {
            // Out-of-range cells report no block, unlike Test, which reports walls and floor as
            // blocked.
            if(x < 0 || z < 0) return false;
            if(x >= m_width) return false;
            if(z >= m_height) return false;
            if(y >= m_depth) return false;
            if(y < 0) return false;

            return m_blocks[ y * (int)m_width * (int)m_height + z * (int)m_width + x ];
        }

        /// <returns>
        /// Whether the given cell is blocked; the walls and the bottom of the well count as blocked, the open top does not.
        /// </returns>
        public bool Test(int x, int y, int z) {
            // Side walls (x or z out of range) and the floor (y >= depth) report true. y < 0,
            // above the well, reports false, so a piece can hang partly above the top. In range,
            // the stored occupancy is returned.
            if(x < 0 || z < 0) return true;
            if(x >= m_width) return true;
            if(z >= m_height) return true;
            if(y >= m_depth) return true;
            if(y < 0) return false;

            return m_blocks[ y * (int)m_width * (int)m_height + z * (int)m_width + x ];
        }

        /// <summary>
        /// Clears the preview blocks.
        /// </summary>
        public void ClearPreview() {
            // Only preview cells not covered by a real block are made transparent, so a block
            // placed over a ghost keeps its colour. Every preview flag is reset. index / slab
            // gives y and index % slab the cell inside the row; for example, with width 4 and
            // height 4, index 37 is y 2, cell 5.
            Color clear = new Color(0,0,0,0);
            int slab = (int)m_width * (int)m_height;

            for(int index = 0; index < m_preview.Length; index++) {
               if(m_preview[index] && !m_blocks[index]) {
                  for(int i = 0; i < 30; i++) {
                     m_layer[(int)(m_depth - 1) - index / slab][ (index % slab) * 30 + i ].Color = clear;
                  }
               }
               m_preview[index] = false;
            }
        }

        /// <summary>
        /// Sets a preview block.
        /// </summary>
        public void SetPreview(int x, int y, int z, bool immobile, Color color) {
            // Out-of-range and occupied cells are ignored, so a preview never overwrites a real
            // block.
            if(x < 0 || y < 0 || z < 0) return;
            if(x >= m_width || z >= m_height || y >= m_depth) return;

            int index = y * (int)m_width * (int)m_height + z * (int)m_width + x;
            if(m_blocks[index]) return;
            m_preview[index] = true;

            // Immobile ghosts are dark grey and every ghost has alpha 64. Only m_layer changes, so
            // previews do not appear in the mini-well.
            if(immobile) {
               color.R = color.G = color.B = 32;
            }
            color.A = 64;

            int layer = (int)(m_depth - 1) - y;
            for(int i = 0; i < 30; i++) {
               m_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = color;
            }
        }

        /// <summary>
        /// Places a block into the well and colors its vertices.
        /// Immobile blocks darken the whole column beneath them.
        /// </summary>
        public void SetBlock(int x, int y, int z, bool immobile, Color color) {
            // The slice sweep restarts from the first axis on every call. This happens before the
            // range check, so out-of-range calls restart it too.
            m_slicing = true;
            m_slice = 0;
            m_slice_axis = 0;

            if(x < 0 || y < 0 || z < 0) return;
            if(x >= m_width || z >= m_height || y >= m_depth) return;

            // Keeps m_slice_min as the smallest occupied y without a full rescan; ClearBlock and
            // Update rescan with FindNewMin when blocks go away.
            if(y < m_slice_min) {
               m_slice_min = y;
            }

            int index = y * (int)m_width * (int)m_height + z * (int)m_width + x;
            m_blocks[index] = true;
            m_colors[index] = color;
            m_mini_colors[index] = color;
            m_fixed[index] = immobile;

            int layer = (int)(m_depth - 1) - y;
            // The default colour is the row's palette colour scaled by 0.8, so (255,128,64)
            // becomes about (204,102,51), with alpha then forced to 255. PIECE tint uses the
            // caller's colour instead. The palette is indexed by y here.
            Color layer_color = m_layer_colors[y % m_layer_colors.Count];
            Color block_color = layer_color * 0.8f;
            Color mini_color = block_color;

            if(m_options.GetBlockTint().m_option == OptionsData.EBlockTint.PIECE) {
               block_color = m_colors[index];
               mini_color = m_colors[index];
            }

            block_color.A = 255;
            mini_color.A = 255;

            // Immobile blocks are dark grey and also repaint every cell from y down to the floor
            // (y = depth - 1) in that colour. Only vertex colours change; occupancy flags below
            // stay as they were. Example: y 7 in depth 10 darkens rows 7, 8 and 9.
            if(immobile) {
               block_color.R = block_color.G = block_color.B = 32;
               mini_color.R = mini_color.G = mini_color.B = 32;

               for(int column = y; column < m_depth; column++) {
                  for(int i = 0; i < 30; i++) {
                     m_layer[(int)m_depth - 1 - column][ (z * (int)m_width + x) * 30 + i ].Color = block_color;
                     if(m_3d_render_mode == E3DRenderMode.NORMAL) {
                        m_mini_layer[(int)m_depth - 1 - column][ (z * (int)m_width + x) * 30 + i ].Color = mini_color;
                     }
                     else {
                        // In x-ray mode the mini copy is nearly transparent (alpha 32). mini_color
                        // is reused, so that alpha carries into the cell's own colouring below.
                        mini_color.A = 32;
                        m_mini_layer[(int)m_depth - 1 - column][ (z * (int)m_width + x) * 30 + i ].Color = mini_color;
                     }
                  }
               }
            }

            // The cell itself gets its final colour last; in the immobile case this writes the
            // same grey the column loop already wrote.
            for(int i = 0; i < 30; i++) {
               m_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = block_color;
               if(m_3d_render_mode == E3DRenderMode.NORMAL) {
                  m_mini_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = mini_color;
               }
               else {
                  mini_color.A = 32;
                  m_mini_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = mini_color;
               }
            }
        }

        /// <returns>The first completely filled layer, or -1 if there is none.</returns>
        public int CompactAvailable() {
            // Scans from y 0 (the top) toward the floor and stops at the first row with every cell
            // occupied. The inner break only leaves the z loop, but full stays false, so the row
            // still fails. Returns -1 when no row is full.
            bool full = true;
            int y = 0;

            for(y = 0; y < m_depth; y++) {
               full = true;
               for(int x = 0; x < m_width; x++) {
                  for(int z = 0; z < m_height; z++) {
                     if(!m_blocks[ y * (int)m_width * (int)m_height + z * (int)m_width + x ]) {
                        full = false;
                        break;
                     }
                  }
               }
               if(full) break;
            }

            if(!full) return -1;

            return y;
        }

        /// <summary>
        /// Recomputes the lowest slab that contains a block.
        /// </summary>
        public void FindNewMin() {
            // Resets to the empty value depth + 1, then keeps the smallest y holding a block
            // anywhere in the grid.
            m_slice_min = (int)m_depth + 1;

            for(int x = 0; x < m_width; x++) {
               for(int z = 0; z < m_height; z++) {
                  for(int y = 0; y < (int)m_depth; y++) {
                     if(m_blocks[ y * (int)m_width * (int)m_height + z * (int)m_width + x ] && y < m_slice_min) {
                        m_slice_min = y;
                     }
                  }
               }
            }
        }

        /// <summary>
        /// Removes the first full layer, if any, and moves the blocks above it down.
        /// </summary>
        /// <returns>Whether a layer was removed.</returns>
        public bool Compact() {
            int row = CompactAvailable();
            // In x-ray mode the mini colours are first returned to normal, so the shift moves
            // normal alpha values. X-ray is then reapplied at the end; the mode field itself never
            // changes.
            E3DRenderMode mode = m_3d_render_mode;

            if(mode == E3DRenderMode.XRAY) {
               SetDefaultMiniColoring();
            }

            if(row > -1) {
               // all_fixed is true only when every cell of the full row is immobile. In that case
               // immobile blocks fall like the rest; otherwise they stay where they are.
               bool all_fixed = true;

               for(int x = 0; x < m_width && all_fixed; x++) {
                  for(int z = 0; z < m_height && all_fixed; z++) {
                     if(!m_fixed[ row * (int)m_width * (int)m_height + z * (int)m_width + x ]) {
                        all_fixed = false;
                     }
                  }
               }

               Color clear = new Color(0,0,0,0);

               for(int x = 0; x < m_width; x++) {
                  for(int z = 0; z < m_height; z++) {
                     // Walks each column upward from the full row, copying each cell from the one
                     // above (y - 1). The full row is overwritten and everything above moves down
                     // one. Stopping at an immobile cell leaves it and every cell above it in that
                     // column unchanged.
                     for(int y = row; y > 0; y--) {
                        int index = y * (int)m_width * (int)m_height + z * (int)m_width + x;
                        int above = (y - 1) * (int)m_width * (int)m_height + z * (int)m_width + x;

                        if(m_fixed[index] && !all_fixed) break;

                        // an immobile block above does not fall: the cell below it keeps only its darkened colour
                        m_blocks[index] = m_blocks[above] && (all_fixed || !m_fixed[above]);
                        // Immobile flags only move down when the whole row was immobile; otherwise
                        // the cell written to is left not immobile.
                        m_fixed[index] = m_fixed[above] && all_fixed;
                        m_colors[index] = m_colors[above];
                        m_mini_colors[index] = m_mini_colors[above];

                        // layer + 1 is the vertex row of y - 1, because rows are stored in reverse
                        // order.
                        int layer = (int)(m_depth - 1) - y;
                        for(int i = 0; i < 30; i++) {
                           m_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = m_layer[layer + 1][ (z * (int)m_width + x) * 30 + i ].Color;
                           m_mini_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = m_mini_layer[layer + 1][ (z * (int)m_width + x) * 30 + i ].Color;
                        }
                     }
                  }
               }

               // The top layer becomes empty.
               for(int x = 0; x < m_width; x++) {
                  for(int z = 0; z < m_height; z++) {
                     // Row 0 has nothing above it to copy from, so its non-immobile cells are
                     // emptied and their vertices hidden with alpha 0, keeping their RGB.
                     if(!m_fixed[ z * (int)m_width + x ]) {
                        m_blocks[ z * (int)m_width + x ] = false;
                        m_colors[ z * (int)m_width + x ] = clear;
                        m_mini_colors[ z * (int)m_width + x ] = clear;

                        int layer = (int)(m_depth - 1);
                        for(int i = 0; i < 30; i++) {
                           m_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color.A = 0;
                           m_mini_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color.A = 0;
                        }
                     }
                  }
               }
            }

            if(mode == E3DRenderMode.XRAY) {
               SetXrayMiniColoring();
            }

            // The caller learns whether a row went; Update loops on this until no full row
            // remains.
            return row > -1;
        }

        /// <summary>
        /// Starts the drop animation if a full layer is available.
        /// </summary>
        public void CheckCompact() {
            // Only arms the drop timer; the row removal itself happens in Update while the timer
            // is running.
            m_should_compact = CompactAvailable() > -1;

            if(m_should_compact) {
               m_droptime = m_drop_length;
            }
        }

        /// <summary>
        /// Removes a block from the well.
        /// </summary>
        public void ClearBlock(int x, int y, int z) {
            if(x < 0 || y < 0 || z < 0) return;
            if(x >= m_width || z >= m_height || y >= m_depth) return;

            // Only the occupancy flag and the vertex colours of both copies change; m_colors,
            // m_mini_colors and m_fixed keep their old values for the cell.
            m_blocks[ y * (int)m_width * (int)m_height + z * (int)m_width + x ] = false;

            int layer = (int)(m_depth - 1) - y;
            Color clear = new Color(0,0,0,0);

            for(int i = 0; i < 30; i++) {
               m_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = clear;
               m_mini_layer[layer][ (z * (int)m_width + x) * 30 + i ].Color = clear;
            }

            // A full rescan, since the removed block may have been the topmost one.
            FindNewMin();
        }

        /// <summary>
        /// Updates the well's timing based state, used for animations.
        /// </summary>
        /// <param name="time"></param>
        public void Update(GameTime time) {

            // Paused or disposed wells leave every timer and animation state as it is.
            if(m_paused) return;
            if(m_disposed) return;

            // Total running time, passed to the shaders' Time parameter by both draw methods.
            m_time += (float)time.ElapsedGameTime.TotalSeconds;

            // While the timer is above zero, each frame runs Compact until no full row remains.
            // All full rows therefore go on the first frame, and later frames find nothing. The
            // callback fires once per removed row, so two full rows give two calls.
            if(m_droptime > 0.0f) {
               m_droptime -= (float)time.ElapsedGameTime.TotalSeconds;

               // Clamping stops Dropping() from seeing a negative value; once the timer is zero,
               // this block no longer runs.
               if(m_droptime < 0.0f) {
                  m_droptime = 0.0f;
               }

               while(Compact())  {
                  FindNewMin();

                  if(m_dropped != null) {
                     m_dropped();
                  }
               }
            }

            if(m_slicing) {
               m_slice_ticker += (float)time.ElapsedGameTime.TotalSeconds;
               // Steps every 0.1 s, carrying leftover time, so a long frame can take several
               // steps. Axis 0 counts through the width, axis 1 through the height, then axis 2
               // runs from m_slice_min to depth and slicing stops. Example, 4 x 4 x 10 with
               // m_slice_min 6: 4 + 4 + 4 steps, 1.2 s.
               while(m_slice_ticker >= 0.1f) {
                  m_slice_ticker -= 0.1f;
                  switch(m_slice_axis)  {
                     case 0: m_slice++;
                             if(m_slice >= m_width) {
                                m_slice = 0;
                                m_slice_axis++;
                             }
                             break;
                     case 1: m_slice++;
                             if(m_slice >= m_height) {
                                // The depth pass starts at the topmost occupied row rather than 0.
                                // With an empty well m_slice_min is depth + 1, so the pass ends on
                                // its first step.
                                m_slice = m_slice_min;
                                m_slice_axis++;
                             }
                             break;
                     case 2: m_slice++;
                             if(m_slice >= m_depth) {
                                m_slice = 0;
                                m_slice_axis = 0;
                                m_slicing = false;
                             }
                             break;
                  }
               }
            }
        }

       /// <summary>
       /// A well also has an interior structure called the "mini-well",
       /// which is in actuality just a second draw call with greater depth.
       /// A limited background is also drawn.
       /// </summary>
       /// <param name="wvp">World-View-Projection matrix</param>
       /// <param name="view">View matrix alone</param>
       /// <param name="wv">World-View matrix</param>
       /// <param name="target">unused</param>
       /// <param name="fade">fades the well depending on height</param>
       public void DrawMini(Matrix wvp, Matrix view, Matrix wv, bool target, bool fade) {

            // Render states match Draw, but the wall offset below is -height in Z rather than
            // +height, and no render-target case exists.
            m_gd.BlendState = BlendState.NonPremultiplied;
            m_gd.DepthStencilState = m_stencil_wall;
            m_gd.RasterizerState = m_fill_wall;

            Matrix trans = Matrix.CreateTranslation(-m_width,0,-m_height);
            Vector3 view_pos = view.Translation;

            // Uniform walls are drawn first, with every parameter guarded because the level picks
            // this shader. The wire walls drawn after them blend additively on top.
            if(m_level_data.GetHUDLayout().m_well_layout.m_uniform_wall) {
               
               // Set effect contents first.
               if(m_uni_wall_effect.Parameters["Diffuse"] != null)
                  m_uni_wall_effect.Parameters["Diffuse"].SetValue(m_uni_wall_diffuse);
               if(m_uni_wall_effect.Parameters["Normal"] != null)
                  m_uni_wall_effect.Parameters["Normal"].SetValue(m_uni_wall_normal);
               if(m_uni_wall_effect.Parameters["EdgeMap"] != null)
                  m_uni_wall_effect.Parameters["EdgeMap"].SetValue(m_edgemap);
               if(m_uni_wall_effect.Parameters["WipeMap"] != null)
                  m_uni_wall_effect.Parameters["WipeMap"].SetValue(m_wipemap);
               if(m_uni_wall_effect.Parameters["LightPosition"] != null)
                  m_uni_wall_effect.Parameters["LightPosition"].SetValue(-view_pos);
               if(m_uni_wall_effect.Parameters["ViewPosition"] != null)
                  m_uni_wall_effect.Parameters["ViewPosition"].SetValue(new Vector4(view_pos.X,view_pos.Y,view_pos.Z,1));
               if(m_uni_wall_effect.Parameters["Transform"] != null)
                  m_uni_wall_effect.Parameters["Transform"].SetValue(trans * wvp);
               if(m_uni_wall_effect.Parameters["Scale"] != null)
                  m_uni_wall_effect.Parameters["Scale"].SetValue(new Vector4(2,2,2,1));
               if(m_uni_wall_effect.Parameters["AmbientColor"] != null) {
                   m_uni_wall_effect.Parameters["AmbientColor"].SetValue(new Vector4(0,0,0,1));
               }
               if(m_uni_wall_effect.Parameters["matWorldView"] != null) {
                   m_uni_wall_effect.Parameters["matWorldView"].SetValue(wv);
               }
               if(m_uni_wall_effect.Parameters["matView"] != null) {
                   m_uni_wall_effect.Parameters["matView"].SetValue(view);
               }
               if(m_uni_wall_effect.Parameters["DiffuseColor"] != null) {
                   m_uni_wall_effect.Parameters["DiffuseColor"].SetValue(new Vector4(1,1,1,1));
               }
               if(m_uni_wall_effect.Parameters["Time"] != null) {
                   m_uni_wall_effect.Parameters["Time"].SetValue(m_time);
               }
               if(m_uni_wall_effect.Parameters["FeedbackScale"] != null) {
                  m_uni_wall_effect.Parameters["FeedbackScale"].SetValue(0f);
               }

               // Now do the draw from this info.
               foreach(EffectPass pass in m_uni_wall_effect.CurrentTechnique.Passes) {
                  pass.Apply();
                  // Five quads give ten triangles; the count comes from m_num_uni_walls.
                  m_gd.DrawUserPrimitives(PrimitiveType.TriangleList, m_uni_walls, 0, m_num_uni_walls * 2);
               }

               m_gd.BlendState = BlendState.Additive;
            }

            // Bind texture first.
            m_wall_effect.Parameters["Diffuse"].SetValue(m_wall_diffuse);

            if(m_wall_effect.Parameters["Normal"] != null)
               m_wall_effect.Parameters["Normal"].SetValue(m_wall_normal);

            // Like Diffuse above, these wire-wall parameters are set without a null check. The
            // "wirewell" effect must declare Diffuse, EdgeMap, WipeMap, LightPosition,
            // ViewPosition, Transform, Scale, matWorldView, matView, DiffuseColor, Time and
            // AlphaScale.
            m_wall_effect.Parameters["EdgeMap"].SetValue(m_edgemap);
            m_wall_effect.Parameters["WipeMap"].SetValue(m_wipemap);
            m_wall_effect.Parameters["LightPosition"].SetValue(-view_pos);
            m_wall_effect.Parameters["ViewPosition"].SetValue(new Vector4(view_pos.X,view_pos.Y,view_pos.Z,1));
            m_wall_effect.Parameters["Transform"].SetValue(trans * wvp);
            m_wall_effect.Parameters["Scale"].SetValue(new Vector4(2,2,2,1));
            if(m_wall_effect.Parameters["AmbientColor"] != null) {
                m_wall_effect.Parameters["AmbientColor"].SetValue(new Vector4(0,0,0,1));
            }
            m_wall_effect.Parameters["matWorldView"].SetValue(wv);
            m_wall_effect.Parameters["matView"].SetValue(view);
            // Mini-well walls use half-grey diffuse and full alpha, while Draw uses white and the
            // layout's alpha.
            m_wall_effect.Parameters["DiffuseColor"].SetValue(new Vector4(.5f,.5f,.5f,1));
            m_wall_effect.Parameters["Time"].SetValue(m_time);
         
            // Set default wall alpha
            m_wall_effect.Parameters["AlphaScale"].SetValue(1f);
            if(m_wall_effect.Parameters["FeedbackScale"] != null) {
               m_wall_effect.Parameters["FeedbackScale"].SetValue(0f);
            }

            // Now do the draw from this info.
            foreach(EffectPass pass in m_wall_effect.CurrentTechnique.Passes) {
               pass.Apply();
               // Two triangles per wall quad; m_num_walls was turned into a quad count at the end
               // of construction.
               m_gd.DrawUserPrimitives(PrimitiveType.TriangleList, m_walls, 0, m_num_walls * 2);
            }

            // States are put back to the block settings before the early return, so a faded call
            // still leaves the device in block-drawing state.
            m_gd.BlendState = BlendState.NonPremultiplied;
            m_gd.DepthStencilState = m_stencil_solid;
            m_gd.RasterizerState = m_fill_solid;

            // With fade set, only the walls are drawn and the mini-well blocks are skipped.
            if(fade) return;

            // Now draw the mini-well contents.

            // Set diffuse before picking vert buffers
            if(m_block_effect.Parameters["Diffuse"] != null)
                    m_block_effect.Parameters["Diffuse"].SetValue(m_diffuse);
            if(m_block_effect.Parameters["Scale"] != null)
               m_block_effect.Parameters["Scale"].SetValue(new Vector4(2,2,2,1));
            if(m_block_effect.Parameters["AmbientColor"] != null) {
               m_block_effect.Parameters["AmbientColor"].SetValue(new Vector4(0,0,0,1));
            }

            if(m_block_effect.Parameters["matWorldView"] != null) {
               m_block_effect.Parameters["matWorldView"].SetValue(wv);
            }
            if(m_block_effect.Parameters["matView"] != null) {
               m_block_effect.Parameters["matView"].SetValue(view);
            }
            if(m_block_effect.Parameters["FeedbackScale"] != null) {
               // Blocks get FeedbackScale 0.6 and walls 0; WellDepth is only set in this method.
               m_block_effect.Parameters["FeedbackScale"].SetValue(0.6f);
            }
            if(m_block_effect.Parameters["WellDepth"] != null) {
               m_block_effect.Parameters["WellDepth"].SetValue(1f);
            }

            Vector4 vp = new Vector4(0,0,0,1);

            // Blocks use wvp alone, without the offset applied to the walls. Transform is set
            // unguarded, so the block effect must declare it.
            m_block_effect.Parameters["Transform"].SetValue(wvp);
            view_pos = view.Translation;
            vp.X = view_pos.X;
            vp.Y = view_pos.Y;
            vp.Z = view_pos.Z;
            if(m_block_effect.Parameters["LightPosition"] != null)
               m_block_effect.Parameters["LightPosition"].SetValue(-view_pos);
            if(m_block_effect.Parameters["ViewPosition"] != null)
               m_block_effect.Parameters["ViewPosition"].SetValue(vp);

            // Now do the draw from this info.
            foreach(EffectPass pass in m_block_effect.CurrentTechnique.Passes) {
               pass.Apply();
               // One draw per row array, each of width * height * 10 triangles. Hidden cells are
               // drawn with alpha 0 rather than skipped, so the cost does not depend on how many
               // blocks exist.
               foreach(VertexPositionColorTexture[] layer in m_mini_layer)
                  m_gd.DrawUserPrimitives(PrimitiveType.TriangleList, layer, 0, m_num_block_verts / (int)m_depth / 3);
            }
        }

        /// <summary>
        /// Draws the well walls and the blocks it contains.
        /// </summary>
        /// <param name="wvp">World-View-Projection matrix</param>
        /// <param name="view">View matrix alone</param>
        /// <param name="wv">World-View matrix</param>
        /// <param name="w">World matrix</param>
        /// <param name="target">whether the well draw is being shown on a render target</param>
        public void Draw(Matrix wvp,Matrix view, Matrix wv, Matrix w, bool target) {

            if(m_disposed) return;

            m_gd.BlendState = BlendState.NonPremultiplied;
            m_gd.DepthStencilState = m_stencil_wall;
            m_gd.RasterizerState = m_fill_wall;

            // Walls are offset by -width in X and +height in Z. When drawing to a render target
            // they use wvp unchanged.
            Matrix trans = Matrix.CreateTranslation(-m_width,0,m_height);
            Vector3 view_pos = view.Translation;

            if(target) {
               trans = Matrix.Identity;
            }

            if(m_level_data.GetHUDLayout().m_well_layout.m_uniform_wall) {
               
               // Set effect contents first.
               if(m_uni_wall_effect.Parameters["Diffuse"] != null)
                  m_uni_wall_effect.Parameters["Diffuse"].SetValue(m_uni_wall_diffuse);
               if(m_uni_wall_effect.Parameters["Normal"] != null)
                  m_uni_wall_effect.Parameters["Normal"].SetValue(m_uni_wall_normal);
               if(m_uni_wall_effect.Parameters["EdgeMap"] != null)
                  m_uni_wall_effect.Parameters["EdgeMap"].SetValue(m_edgemap);
               if(m_uni_wall_effect.Parameters["WipeMap"] != null)
                  m_uni_wall_effect.Parameters["WipeMap"].SetValue(m_wipemap);
               if(m_uni_wall_effect.Parameters["LightPosition"] != null)
                  m_uni_wall_effect.Parameters["LightPosition"].SetValue(-view_pos);
               if(m_uni_wall_effect.Parameters["ViewPosition"] != null)
                  m_uni_wall_effect.Parameters["ViewPosition"].SetValue(new Vector4(view_pos.X,view_pos.Y,view_pos.Z,1));
               if(m_uni_wall_effect.Parameters["Transform"] != null)
                  m_uni_wall_effect.Parameters["Transform"].SetValue(trans * wvp);
               if(m_uni_wall_effect.Parameters["Scale"] != null)
                  m_uni_wall_effect.Parameters["Scale"].SetValue(new Vector4(2,2,2,1));
               if(m_uni_wall_effect.Parameters["AmbientColor"] != null) {
                   m_uni_wall_effect.Parameters["AmbientColor"].SetValue(new Vector4(0,0,0,1));
               }
               if(m_uni_wall_effect.Parameters["matWorldView"] != null) {
                   m_uni_wall_effect.Parameters["matWorldView"].SetValue(wv);
               }
               if(m_uni_wall_effect.Parameters["matView"] != null) {
                   m_uni_wall_effect.Parameters["matView"].SetValue(view);
               }
               if(m_uni_wall_effect.Parameters["DiffuseColor"] != null) {
                   m_uni_wall_effect.Parameters["DiffuseColor"].SetValue(new Vector4(1,1,1,1));
               }
               if(m_uni_wall_effect.Parameters["Time"] != null) {
                   m_uni_wall_effect.Parameters["Time"].SetValue(m_time);
               }
               if(m_uni_wall_effect.Parameters["FeedbackScale"] != null) {
                  m_uni_wall_effect.Parameters["FeedbackScale"].SetValue(0f);
               }

               // Now do the draw from this info.
               foreach(EffectPass pass in m_uni_wall_effect.CurrentTechnique.Passes) {
                  pass.Apply();
                  m_gd.DrawUserPrimitives(PrimitiveType.TriangleList, m_uni_walls, 0, m_num_uni_walls * 2);
               }

               m_gd.BlendState = BlendState.Additive;
            }
            else {
               // Without uniform walls the wire walls are drawn opaque; with them, additively over
               // the uniform quads.
               m_gd.BlendState = BlendState.Opaque;
            }

            // Bind texture first.
            m_wall_effect.Parameters["Diffuse"].SetValue(m_wall_diffuse);

            if(m_wall_effect.Parameters["Normal"] != null)
               m_wall_effect.Parameters["Normal"].SetValue(m_wall_normal);

            m_wall_effect.Parameters["EdgeMap"].SetValue(m_edgemap);
            m_wall_effect.Parameters["WipeMap"].SetValue(m_wipemap);
            m_wall_effect.Parameters["LightPosition"].SetValue(-view_pos);
            m_wall_effect.Parameters["ViewPosition"].SetValue(new Vector4(view_pos.X,view_pos.Y,view_pos.Z,1));
            m_wall_effect.Parameters["Transform"].SetValue(trans * wvp);
            m_wall_effect.Parameters["Scale"].SetValue(new Vector4(2,2,2,1));
            if(m_wall_effect.Parameters["AmbientColor"] != null) {
                m_wall_effect.Parameters["AmbientColor"].SetValue(new Vector4(0,0,0,0));
            }
            m_wall_effect.Parameters["matWorldView"].SetValue(wv);
            m_wall_effect.Parameters["matView"].SetValue(view);
            m_wall_effect.Parameters["DiffuseColor"].SetValue(new Vector4(1,1,1,1));
            m_wall_effect.Parameters["Time"].SetValue(m_time);
            // Wall transparency comes from the level layout here, while DrawMini fixes it at 1.
            m_wall_effect.Parameters["AlphaScale"].SetValue(m_level_data.GetHUDLayout().m_well_alpha);
            if(m_wall_effect.Parameters["FeedbackScale"] != null) {
               m_wall_effect.Parameters["FeedbackScale"].SetValue(0f);
            }

            // Now do the draw from this info.
            foreach(EffectPass pass in m_wall_effect.CurrentTechnique.Passes) {
               pass.Apply();
               m_gd.DrawUserPrimitives(PrimitiveType.TriangleList, m_walls, 0, m_num_walls * 2);
            }

            m_gd.BlendState = BlendState.NonPremultiplied;
            // Blocks then draw with depth testing on. The walls wrote no depth, so they never hide
            // blocks.
            m_gd.DepthStencilState = m_stencil_solid;

            // Now draw the well contents.

            // Set diffuse before picking vert buffers
            if(m_block_effect.Parameters["Diffuse"] != null)
                    m_block_effect.Parameters["Diffuse"].SetValue(m_diffuse);
            if(m_block_effect.Parameters["Scale"] != null)
               m_block_effect.Parameters["Scale"].SetValue(new Vector4(2,2,2,1));

            if(m_block_effect.Parameters["matWorldView"] != null) {
               m_block_effect.Parameters["matWorldView"].SetValue(wv);
            }
            if(m_block_effect.Parameters["matView"] != null) {
               m_block_effect.Parameters["matView"].SetValue(view);
            }

            if(m_block_effect.Parameters["FeedbackScale"] != null) {
               m_block_effect.Parameters["FeedbackScale"].SetValue(0.6f);
            }

            Vector4 v = new Vector4(0,0,0,1);
            Color a = new Color(0,0,0,255);

            if(m_block_effect.Parameters["AmbientColor"] != null) {
               m_block_effect.Parameters["AmbientColor"].SetValue(a.ToVector4());
            }
            view_pos = view.Translation;
            // Here the light position is the view translation with Y negated, passed as-is,
            // whereas DrawMini negates the whole translation.
            view_pos.Y = -view_pos.Y;
            v.X = view_pos.X;
            v.Y = view_pos.Y;
            v.Z = view_pos.Z;
            if(m_block_effect.Parameters["LightPosition"] != null)
               m_block_effect.Parameters["LightPosition"].SetValue(view_pos);
            if(m_block_effect.Parameters["ViewPosition"] != null)
               m_block_effect.Parameters["ViewPosition"].SetValue(v);
            // Culling off for blocks, so both sides of each face are drawn.
            m_gd.RasterizerState = m_fill_solid;

            // Solid colored blocks; placed block will appear solid color, but nothing else
            m_block_effect.Parameters["Transform"].SetValue(wvp);
            foreach(EffectPass pass in m_block_effect.CurrentTechnique.Passes) {
               pass.Apply();
               foreach(VertexPositionColorTexture[] layer in m_layer)
                  m_gd.DrawUserPrimitives(PrimitiveType.TriangleList, layer, 0, m_num_block_verts / (int)m_depth / 3);
            }
        }
    }
}
