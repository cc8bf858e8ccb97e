/*
 * Models one falling piece in a 3D block well: a set of unit cubes on an integer grid, the mesh
 * that shows them, and the player input that moves, turns and drops them. The constructor picks
 * the cube layout, mesh and pivot for a piece type. HandleInput and Update then change the grid
 * position m_curr, after testing every candidate cell against the Well, and start short animations
 * so the mesh slides to match. A turn changes the grid cubes at once, while the mesh turns through
 * an animated angle that is folded into m_baked_rotation when it ends. Every Well call maps a cube
 * to its cell as m_curr + cube - m_cube_pivot. Done becomes true once the cell below is blocked,
 * and SetIntoWell, ClearFromWell and Dispose are left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EvmeRo
{
    public class Piece
    {
        /// <summary>
        /// Piece shapes. PIECE_COUNT follows the 23 real shapes and is also what GetTypeFromString
        /// returns for an unknown name.
        /// </summary>
        public enum EPieceType { DOT = 0, 
                                 I_SMALL,     I_MEDIUM,     I_LARGE,       I_HUGE,
                                 L_SMALL,     L_MEDIUM,     L_LARGE,       L_HUGE,
                                 T_MEDIUM,    T_LARGE,      T_HUGE,
                                 S_NORMAL,    S_LARGE,      S_HUGE,
                                 L_EXTEND,    L_TRIPLET,    L_TRIPLET_LONG, 
                                 O_MEDIUM,    O_EXTEND,     O_EXTEND_DOUBLE,
                                 PLUS_MEDIUM,
                                 U_MEDIUM,
                                 PIECE_COUNT,}

        /// <summary>
        /// Special behaviours checked in this class. IMMOBILE is passed to the well as a flag and
        /// drawn near-black. WEIGHT uses the weight texture and, on landing, sinks to the well
        /// depth, clearing cells as it goes. Every other value gets the ordinary behaviour here.
        /// </summary>
        public enum ESpecialType { IMMOBILE, TNT, WEIGHT, VEEM, NORMAL, SPECIAL_COUNT, INVALID}

        /// <summary>
        /// Raised by TryRotate for each rotate request. blocked is true when the turned cubes would
        /// collide, and direction is the requested sign, +1 or -1.
        /// </summary>
        public delegate void PieceRotated(bool blocked, int direction);
        /// <summary>
        /// Invoked without a null check, so SetRotationCallback must be called before any rotate
        /// button reaches HandleInput.
        /// </summary>
        private PieceRotated m_rotation_cb;

        /// <summary>
        /// Called on a hard drop with the drop distance times the cube count. It must be set
        /// through SetScoreCallback before a hard drop happens.
        /// </summary>
        private MainGameplay.ScoreEvent m_score_cb;


        /// <summary>
        /// Diffuse texture that replaces m_diffuse for WEIGHT pieces, in both Draw and DrawPreview.
        /// </summary>
        private Texture2D m_weight;

        private Texture2D m_diffuse;
        private Texture2D m_normal;
        private Texture2D m_white;

        /// <summary>
        /// Loaded from the same asset as m_white. Draw passes it and m_wipemap to the shader, while
        /// DrawPreview uses m_white for both maps.
        /// </summary>
        private Texture2D m_edgemap;
        private Texture2D m_wipemap;

        private Model m_model;

        private Well m_well;

        /// <summary>
        /// Largest x, y and z among the cube coordinates given to AddCube, starting from zero.
        /// Rotate never updates it, so it describes the unrotated layout; for I_HUGE it ends at
        /// (4,0,0).
        /// </summary>
        private Vector3 m_max_extent;

        /// <summary>
        /// Well cell of the pivot cube. Moving the piece changes only this value, because each
        /// cube's cell is derived from it and from the cube's offset to m_cube_pivot.
        /// </summary>
        private SCubeDef m_curr;

        /// <summary>
        /// Animated mesh translation. Each grid step adds Well.VSCALE * 2 on one axis, in step with
        /// a change of one in m_curr.
        /// </summary>
        private Vector3AnimParam m_position;
        /// <summary>
        /// Extra vertical offset shown while a one-cell fall or a hard drop animates. Draw adds it
        /// to m_position, and Dropped moves the distance into m_position and resets this to zero.
        /// </summary>
        private Vector3AnimParam m_drop;

        /// <summary>
        /// In-flight turn angle in degrees for pitch (axis 0). m_rot_y is yaw (axis 1) and m_rot_z
        /// is roll (axis 2). Each sits at 0 when no turn is running.
        /// </summary>
        private FloatAnimParam m_rot_x;
        private FloatAnimParam m_rot_y;
        private FloatAnimParam m_rot_z;


        /// <summary>
        /// Product of all finished turns. Draw applies it before any in-flight angles.
        /// </summary>
        private Matrix m_baked_rotation;
        /// <summary>
        /// For each axis, whether the last TryRotate on that axis was free of collisions. Rotate
        /// turns the grid cubes only when the flag is set, and the Rotated callbacks bake an angle
        /// only when it is set.
        /// </summary>
        private bool[] m_accept_rotation;

        /// <summary>
        /// m_drop_time is the gravity interval. m_drop_time_remain counts down in Update and is
        /// refilled by adding the interval.
        /// </summary>
        private float m_drop_time;
        private float m_drop_time_remain;


        /// <summary>
        /// m_model_pivot is the pivot in mesh units and is subtracted in Draw. m_cube_pivot is the
        /// pivot cube in piece grid coordinates and turns together with the cubes.
        /// </summary>
        private Vector3AnimParam m_model_pivot;
        private SCubeDef m_cube_pivot;

        /// <summary>
        /// One unit cube in piece-local grid coordinates. Rotate changes m_x, m_y and m_z, while
        /// the m_base_ fields keep the constructed position.
        /// </summary>
        private struct SCubeDef
        {
            public int m_x;
            public int m_y;
            public int m_z;
            public int m_base_x;
            public int m_base_y;
            public int m_base_z;
            public Color m_color;

            public SCubeDef(int x, int y, int z, Color color)
            {
                this.m_x = this.m_base_x = x;
                this.m_y = this.m_base_y = y;
                this.m_z = this.m_base_z = z;
                this.m_color = color;
            }
        }

        /// <summary>
        /// Entry 0 supplies the piece colour used by GetColor and by both draw methods.
        /// </summary>
        private List<SCubeDef> m_cubes;

        /// <summary>
        /// Render states used by both draw methods: counter-clockwise faces are culled, and the
        /// depth test passes nearer pixels (Less) and writes depth.
        /// </summary>
        RasterizerState m_fill_solid;
        DepthStencilState m_stencil_solid;

        private ESpecialType m_special;
        public void SetRotationCallback(PieceRotated rotated)
        {
            m_rotation_cb = rotated;
        }
        public void SetScoreCallback(MainGameplay.ScoreEvent scored)
        {
            m_score_cb = scored;
        }
        public Vector3 GetExtent()
        {
            return m_max_extent;
        }

        public ESpecialType GetSpecialType()
        {
            return m_special;
        }

        public Color GetColor()
        {
            // Within a type every cube is given the same colour, so the first cube stands for the
            // whole piece.
            return m_cubes[0].m_color;
        }

        public int GetCurrX()
        {
            return m_curr.m_x;
        }

        public int GetCurrY()
        {
            return m_curr.m_y;
        }

        public int GetCurrZ()
        {
            return m_curr.m_z;
        }

        /// <summary>
        /// After Dispose, both draw methods and HandleInput do nothing.
        /// </summary>
        public bool Disposed()
        {
            return m_disposed;
        }

        /// <summary>
        /// While set, HandleInput ignores every event.
        /// </summary>
        public void SetInputBlocking(bool blocking)
        {
            m_block_input = blocking;
        }

        /// <summary>
        /// Maps a lowercase shape name to its enum value. Any other string, including a different
        /// letter case, returns PIECE_COUNT, the value that follows the last real shape.
        /// </summary>
        public static Piece.EPieceType GetTypeFromString(string name)
        {
            switch (name)
            {
                case "dot":                 return(Piece.EPieceType.DOT);
                case "i_small":             return(Piece.EPieceType.I_SMALL);
                case "i_medium":            return(Piece.EPieceType.I_MEDIUM);
                case "i_large":             return(Piece.EPieceType.I_LARGE);
                case "i_huge":              return(Piece.EPieceType.I_HUGE);
                case "l_small":             return(Piece.EPieceType.L_SMALL);
                case "l_medium":            return(Piece.EPieceType.L_MEDIUM);
                case "l_large":             return(Piece.EPieceType.L_LARGE);
                case "l_huge":              return(Piece.EPieceType.L_HUGE);
                case "l_extend":            return(Piece.EPieceType.L_EXTEND);
                case "l_triplet":           return(Piece.EPieceType.L_TRIPLET);
                case "l_triplet_long":      return(Piece.EPieceType.L_TRIPLET_LONG);
                case "t_medium":            return(Piece.EPieceType.T_MEDIUM);
                case "t_large":             return(Piece.EPieceType.T_LARGE);
                case "t_huge":              return(Piece.EPieceType.T_HUGE);
                case "s_normal":            return(Piece.EPieceType.S_NORMAL);
                case "s_large":             return(Piece.EPieceType.S_LARGE);
                case "s_huge":              return(Piece.EPieceType.S_HUGE);
                case "o_medium":            return(Piece.EPieceType.O_MEDIUM);
                case "o_extend":            return(Piece.EPieceType.O_EXTEND);
                case "o_extend_double":     return(Piece.EPieceType.O_EXTEND_DOUBLE);
                case "plus_medium":         return(Piece.EPieceType.PLUS_MEDIUM);
                case "u_medium":            return(Piece.EPieceType.U_MEDIUM);
            }

            return(Piece.EPieceType.PIECE_COUNT);
        }

        public Piece.EPieceType GetPieceType()
        {
            return(m_type);
        }

        /// <summary>
        /// Registers HandleInput with the input manager, so the piece reacts to input until
        /// Dispose. In demo mode input starts blocked, and started_paused keeps both Update and
        /// HandleInput idle until Resume.
        /// </summary>
        public Piece(ref ContentManager content, ref InputManager input, ref Well well, ref OptionsData options, ref LevelData level_data, Piece.EPieceType type, float drop_time, ESpecialType special, bool demo, bool started_paused)
        {
            m_demo_mode = demo;
            m_block_input = demo;
            m_started_paused = started_paused;
            m_special = special;
            m_options = options;
            m_level_data = level_data;
            m_weight = content.Load<Texture2D>("weight_diffuse");
            m_baked_rotation = Matrix.Identity;
            m_accept_rotation = new bool[3];

            // Every axis starts unaccepted. TryRotate sets the flag for an axis before any grid
            // change on it.
            m_accept_rotation[0] = m_accept_rotation[1] = m_accept_rotation[2] = false;
            // Zeroed here, then set to the pivot cube inside the switch below.
            m_curr.m_x = m_curr.m_y = m_curr.m_z = 0;
            m_drop_time = m_drop_time_remain = drop_time;

            m_type = type;

            m_input = input;
            input.RegisterListener(new HandleInput(this.HandleInput));
            m_well = well;

            m_cubes = new List<SCubeDef>();

            // The block textures follow the block style chosen in the options.
            m_diffuse = content.Load<Texture2D>(m_options.GetBlockTexture().m_texture_name);
            m_normal = content.Load<Texture2D>(m_options.GetBlockTexture().m_normal_name);
            m_white = content.Load<Texture2D>("white");

            m_edgemap = content.Load<Texture2D>("white");
            m_wipemap = content.Load<Texture2D>("blockface_wipe");

            // Fall offset and turn angles all start at zero. m_position and m_model_pivot are set
            // by the code that follows.
            m_drop = new Vector3AnimParam(new Vector3(0,0,0));
            m_rot_x = new FloatAnimParam(0);
            m_rot_y = new FloatAnimParam(0);
            m_rot_z = new FloatAnimParam(0);

            m_fill_solid = new RasterizerState();
            m_fill_solid.CullMode = CullMode.CullCounterClockwiseFace;
            m_fill_solid.FillMode = FillMode.Solid;

            m_stencil_solid = new DepthStencilState();
            m_stencil_solid.DepthBufferFunction = CompareFunction.Less;
            m_stencil_solid.DepthBufferEnable = true;
            m_stencil_solid.DepthBufferWriteEnable = true;


            // Each case loads the mesh, adds cubes at integer grid positions in a single colour,
            // and picks the pivot. m_curr is set to the pivot cube, so at the start each cube sits
            // in the well cell equal to its own coordinates. For most types the model pivot is the
            // cube pivot times two: I_MEDIUM has cube pivot (1,0,0) and model pivot (2,0,0).
            // PLUS_MEDIUM keeps a model pivot of zero.
            switch (type)
            {
                case EPieceType.DOT:
                   m_model = content.Load<Model>("dot");
                   AddCube(new Vector3(0,0,0),     new Color(255, 255, 255, 255));
                   m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                   m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                   m_curr = m_cube_pivot;

                   break;


                case EPieceType.I_SMALL:
                    m_model = content.Load<Model>("i_small");
                    AddCube(new Vector3(0,0,0),     new Color(192, 0, 0, 255));
                    AddCube(new Vector3(1,0,0),     new Color(192, 0, 0, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                   break;

                case EPieceType.I_MEDIUM:
                    m_model = content.Load<Model>("i_medium");
                    AddCube(new Vector3(0,0,0),     new Color(255, 64, 64, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 64, 64, 255));
                    AddCube(new Vector3(2,0,0),     new Color(255, 64, 64, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.I_LARGE:
                    m_model = content.Load<Model>("i_large");
                    AddCube(new Vector3(0,0,0),     new Color(255, 128, 128, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 128, 128, 255));
                    AddCube(new Vector3(2,0,0),     new Color(255, 128, 128, 255));
                    AddCube(new Vector3(3,0,0),     new Color(255, 128, 128, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.I_HUGE:
                    m_model = content.Load<Model>("i_huge");
                    AddCube(new Vector3(0,0,0),     new Color(255, 192, 192, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 192, 192, 255));
                    AddCube(new Vector3(2,0,0),     new Color(255, 192, 192, 255));
                    AddCube(new Vector3(3,0,0),     new Color(255, 192, 192, 255));
                    AddCube(new Vector3(4,0,0),     new Color(255, 192, 192, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(4,0,0));
                    m_cube_pivot = new SCubeDef(2, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_SMALL:
                    m_model = content.Load<Model>("l_small");
                    AddCube(new Vector3(0,0,0),     new Color(0, 192, 0, 255));
                    AddCube(new Vector3(1,0,0),     new Color(0, 192, 0, 255));
                    AddCube(new Vector3(0,0,1),     new Color(0, 192, 0, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_MEDIUM:
                    m_model = content.Load<Model>("l_medium");
                    AddCube(new Vector3(0,0,0),     new Color(64, 255, 64, 255));
                    AddCube(new Vector3(0,0,1),     new Color(64, 255, 64, 255));
                    AddCube(new Vector3(1,0,0),     new Color(64, 255, 64, 255));
                    AddCube(new Vector3(2,0,0),     new Color(64, 255, 64, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_LARGE:
                    m_model = content.Load<Model>("l_large");
                    AddCube(new Vector3(0,0,0),     new Color(128, 255, 128, 255));
                    AddCube(new Vector3(0,0,1),     new Color(128, 255, 128, 255));
                    AddCube(new Vector3(1,0,0),     new Color(128, 255, 128, 255));
                    AddCube(new Vector3(2,0,0),     new Color(128, 255, 128, 255));
                    AddCube(new Vector3(3,0,0),     new Color(128, 255, 128, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_HUGE:
                    m_model = content.Load<Model>("l_huge");
                    AddCube(new Vector3(0,0,0),     new Color(192, 255, 192, 255));
                    AddCube(new Vector3(0,0,1),     new Color(192, 255, 192, 255));
                    AddCube(new Vector3(1,0,0),     new Color(192, 255, 192, 255));
                    AddCube(new Vector3(2,0,0),     new Color(192, 255, 192, 255));
                    AddCube(new Vector3(3,0,0),     new Color(192, 255, 192, 255));
                    AddCube(new Vector3(4,0,0),     new Color(192, 255, 192, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(4,0,0));
                    m_cube_pivot = new SCubeDef(2, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.T_MEDIUM:
                    m_model = content.Load<Model>("t_medium");
                    AddCube(new Vector3(0,0,0),     new Color(192, 192, 0, 255));
                    AddCube(new Vector3(1,0,0),     new Color(192, 192, 0, 255));
                    AddCube(new Vector3(2,0,0),     new Color(192, 192, 0, 255));
                    AddCube(new Vector3(1,0,1),     new Color(192, 192, 0, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.T_LARGE:
                    m_model = content.Load<Model>("t_offset");
                    AddCube(new Vector3(0,0,0),     new Color(255, 255, 64, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 255, 64, 255));
                    AddCube(new Vector3(2,0,0),     new Color(255, 255, 64, 255));
                    AddCube(new Vector3(3,0,0),     new Color(255, 255, 64, 255));
                    AddCube(new Vector3(1,0,1),     new Color(255, 255, 64, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.T_HUGE:
                    m_model = content.Load<Model>("t_huge");
                    AddCube(new Vector3(0,0,0),     new Color(255, 255, 160, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 255, 160, 255));
                    AddCube(new Vector3(2,0,0),     new Color(255, 255, 160, 255));
                    AddCube(new Vector3(3,0,0),     new Color(255, 255, 160, 255));
                    AddCube(new Vector3(4,0,0),     new Color(255, 255, 160, 255));
                    AddCube(new Vector3(2,0,1),     new Color(255, 255, 160, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(4,0,0));
                    m_cube_pivot = new SCubeDef(2, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.S_NORMAL:
                    m_model = content.Load<Model>("s_medium");
                    AddCube(new Vector3(0,0,0),     new Color(0, 0, 192, 255));
                    AddCube(new Vector3(1,0,0),     new Color(0, 0, 192, 255));
                    AddCube(new Vector3(1,0,1),     new Color(0, 0, 192, 255));
                    AddCube(new Vector3(2,0,1),     new Color(0, 0, 192, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.S_LARGE:
                    m_model = content.Load<Model>("s_large");
                    AddCube(new Vector3(0,0,0),     new Color(64, 64, 255, 255));
                    AddCube(new Vector3(1,0,0),     new Color(64, 64, 255, 255));
                    AddCube(new Vector3(2,0,0),     new Color(64, 64, 255, 255));
                    AddCube(new Vector3(2,0,1),     new Color(64, 64, 255, 255));
                    AddCube(new Vector3(3,0,1),     new Color(64, 64, 255, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(4,0,0));
                    m_cube_pivot = new SCubeDef(2, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.S_HUGE:
                    m_model = content.Load<Model>("s_huge");
                    AddCube(new Vector3(0,0,0),     new Color(128, 128, 255, 255));
                    AddCube(new Vector3(1,0,0),     new Color(128, 128, 255, 255));
                    AddCube(new Vector3(2,0,0),     new Color(128, 128, 255, 255));
                    AddCube(new Vector3(2,0,1),     new Color(128, 128, 255, 255));
                    AddCube(new Vector3(3,0,1),     new Color(128, 128, 255, 255));
                    AddCube(new Vector3(4,0,1),     new Color(128, 128, 255, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(4,0,0));
                    m_cube_pivot = new SCubeDef(2, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_EXTEND:
                    m_model = content.Load<Model>("l_extend");
                    AddCube(new Vector3(0,0,0),     new Color(192, 0, 192, 255));
                    AddCube(new Vector3(0,0,1),     new Color(192, 0, 192, 255));
                    AddCube(new Vector3(0,0,2),     new Color(192, 0, 192, 255));
                    AddCube(new Vector3(1,0,0),     new Color(192, 0, 192, 255));
                    AddCube(new Vector3(2,0,0),     new Color(192, 0, 192, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,2));
                    m_cube_pivot = new SCubeDef(1, 0, 1, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_TRIPLET:
                    m_model = content.Load<Model>("l_triplet");
                    AddCube(new Vector3(0,0,0),     new Color(255, 64, 255, 255));
                    AddCube(new Vector3(0,0,1),     new Color(255, 64, 255, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 64, 255, 255));
                    AddCube(new Vector3(0,1,0),     new Color(255, 64, 255, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.L_TRIPLET_LONG:
                    m_model = content.Load<Model>("l_ttriplet_long");
                    AddCube(new Vector3(0,0,0),     new Color(255, 128, 255, 255));
                    AddCube(new Vector3(0,0,1),     new Color(255, 128, 255, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 128, 255, 255));
                    AddCube(new Vector3(0,1,0),     new Color(255, 128, 255, 255));
                    AddCube(new Vector3(0,2,0),     new Color(255, 128, 255, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.O_MEDIUM:
                    m_model = content.Load<Model>("o_medium");
                    AddCube(new Vector3(0,0,0),     new Color(0, 192, 192, 255));
                    AddCube(new Vector3(1,0,0),     new Color(0, 192, 192, 255));
                    AddCube(new Vector3(0,1,0),     new Color(0, 192, 192, 255));
                    AddCube(new Vector3(1,1,0),     new Color(0, 192, 192, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.O_EXTEND:
                    m_model = content.Load<Model>("o_extend");
                    AddCube(new Vector3(0,0,0),     new Color(64, 255, 255, 255));
                    AddCube(new Vector3(1,0,0),     new Color(64, 255, 255, 255));
                    AddCube(new Vector3(0,1,0),     new Color(64, 255, 255, 255));
                    AddCube(new Vector3(1,1,0),     new Color(64, 255, 255, 255));
                    AddCube(new Vector3(0,0,1),     new Color(64, 255, 255, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.O_EXTEND_DOUBLE:
                    m_model = content.Load<Model>("o_extend_double");
                    AddCube(new Vector3(0,0,0),     new Color(128, 255, 255, 255));
                    AddCube(new Vector3(1,0,0),     new Color(128, 255, 255, 255));
                    AddCube(new Vector3(0,1,0),     new Color(128, 255, 255, 255));
                    AddCube(new Vector3(1,1,0),     new Color(128, 255, 255, 255));
                    AddCube(new Vector3(0,0,1),     new Color(128, 255, 255, 255));
                    AddCube(new Vector3(1,1,1),     new Color(128, 255, 255, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(0, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.PLUS_MEDIUM:
                    m_model = content.Load<Model>("plus_medium");
                    AddCube(new Vector3(1,0,1),     new Color(192, 128, 64, 255));
                    AddCube(new Vector3(1,0,0),     new Color(192, 128, 64, 255));
                    AddCube(new Vector3(1,0,2),     new Color(192, 128, 64, 255));
                    AddCube(new Vector3(0,0,1),     new Color(192, 128, 64, 255));
                    AddCube(new Vector3(2,0,1),     new Color(192, 128, 64, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(0,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 1, Color.White);

                    m_curr = m_cube_pivot;
                    break;

                case EPieceType.U_MEDIUM:
                    m_model = content.Load<Model>("u_medium");
                    AddCube(new Vector3(0,0,0),     new Color(255, 192, 128, 255));
                    AddCube(new Vector3(1,0,0),     new Color(255, 192, 128, 255));
                    AddCube(new Vector3(2,0,0),     new Color(255, 192, 128, 255));
                    AddCube(new Vector3(0,1,0),     new Color(255, 192, 128, 255));
                    AddCube(new Vector3(2,1,0),     new Color(255, 192, 128, 255));

                    m_model_pivot = new Vector3AnimParam(new Vector3(2,0,0));
                    m_cube_pivot = new SCubeDef(1, 0, 0, Color.White);

                    m_curr = m_cube_pivot;
                    break;
            }


            // The starting mesh translation is the pivot cell at two units per cell. For S_LARGE,
            // pivot (2,0,0) gives (4,0,0), equal to its model pivot, so the translation in Draw
            // starts at zero.
            m_position = new Vector3AnimParam(new Vector3(m_cube_pivot.m_x * 2.0f, m_cube_pivot.m_y * 2.0f, m_cube_pivot.m_z * 2.0f));

            // Clears any root transform, so only the matrices set in the draw methods place the
            // mesh.
            m_model.Root.Transform = Matrix.CreateTranslation(new Vector3(0,0,0));

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // ContentManager.Load returns one cached Effect per asset name. Each part
                    // therefore gets a Clone, so this piece's shader parameters stay apart from
                    // other users of that effect.
                    part.Effect = content.Load<Effect>(m_level_data.GetHUDLayout().m_piece_shader).Clone();
                }
            }

            m_done = false;
            m_dropped = false;
            m_disposed = false;
        }

        /// <summary>
        /// Horizontal position of the pivot mapped to roughly -1..1 around the well centre. With
        /// Width 10: x 0 gives (0 - 5) / 5 = -1, x 5 gives 0, and x 9 gives 0.8.
        /// </summary>
        public float GetPan()
        {
            float off = m_curr.m_x - m_well.Width / 2.0f;

            off = off / (m_well.Width / 2.0f);

            return (off);
        }


        /// <summary>
        /// Done callback of the pitch animation, also called by KillRotationUpdates. If the turn
        /// was refused, the angle snaps back to 0 without baking, so the mesh undoes the turn it
        /// had started. Otherwise the finished angle is folded into m_baked_rotation and the
        /// animation is reset to 0.
        /// </summary>
        private void RotatedX(string id)
        {
            if (!m_accept_rotation[0])
            {
               m_rot_x.OverrideCurr(0);
               m_rot_x.SetActive(false);
               return;
            }

            m_rot_x.OverrideCurr(m_rot_x.GetDest());
            m_rot_x.SetActive(false);

            // Axes that are still animating contribute 0, so only finished angles are baked. An
            // axis already reset also contributes 0, so normally only this axis's angle enters the
            // product.
            float ang_x = m_rot_x.IsUpdating() ? 0 : m_rot_x.Get() * (float) Math.PI / 180.0f;
            float ang_y = m_rot_y.IsUpdating() ? 0 : m_rot_y.Get() * (float) Math.PI / 180.0f;
            float ang_z = m_rot_z.IsUpdating() ? 0 : m_rot_z.Get() * (float) Math.PI / 180.0f;

            Matrix bake_rot = Matrix.CreateFromYawPitchRoll(ang_y, ang_x, ang_z);

            // Multiplying on the right appends this turn after all earlier ones. Matrix products
            // do not commute, so the order in which the callbacks run fixes the final orientation.
            m_baked_rotation = m_baked_rotation * bake_rot;

            m_rot_x.OverrideCurr(0);
            m_rot_x.OverrideDest(0);

        }
        
        /// <summary>
        /// Same steps as RotatedX, for yaw (axis 1).
        /// </summary>
        private void RotatedY(string id)
        {
            if (!m_accept_rotation[1])
            {
                m_rot_y.OverrideCurr(0);
                m_rot_y.SetActive(false);
                return;
            }

            m_rot_y.OverrideCurr(m_rot_y.GetDest());
            m_rot_y.SetActive(false);

            float ang_x = m_rot_x.IsUpdating() ? 0 : m_rot_x.Get() * (float)Math.PI / 180.0f;
            float ang_y = m_rot_y.IsUpdating() ? 0 : m_rot_y.Get() * (float)Math.PI / 180.0f;
            float ang_z = m_rot_z.IsUpdating() ? 0 : m_rot_z.Get() * (float)Math.PI / 180.0f;

            Matrix bake_rot = Matrix.CreateFromYawPitchRoll(ang_y, ang_x, ang_z);

            m_baked_rotation = m_baked_rotation * bake_rot;

            m_rot_y.OverrideCurr(0);
            m_rot_y.OverrideDest(0);
        }

        /// <summary>
        /// Same steps as RotatedX, for roll (axis 2).
        /// </summary>
        private void RotatedZ(string id)
        {
            if (!m_accept_rotation[2])
            {
                m_rot_z.OverrideCurr(0);
                m_rot_z.SetActive(false);
                return;
            }

            m_rot_z.OverrideCurr(m_rot_z.GetDest());
            m_rot_z.SetActive(false);

            float ang_x = m_rot_x.IsUpdating() ? 0 : m_rot_x.Get() * (float)Math.PI / 180.0f;
            float ang_y = m_rot_y.IsUpdating() ? 0 : m_rot_y.Get() * (float)Math.PI / 180.0f;
            float ang_z = m_rot_z.IsUpdating() ? 0 : m_rot_z.Get() * (float)Math.PI / 180.0f;

            Matrix bake_rot = Matrix.CreateFromYawPitchRoll(ang_y, ang_x, ang_z);

            m_baked_rotation = m_baked_rotation * bake_rot;

            m_rot_z.OverrideCurr(0);
            m_rot_z.OverrideDest(0);
        }

        /// <summary>
        /// Pairs an axis index (0 x, 1 y, 2 z) with the remaining time of that axis's animation,
        /// for sorting in KillRotationUpdates.
        /// </summary>
        private struct SRotationIDPair
        {
            public float m_time;
            public int   m_axis;

            public SRotationIDPair(float time, int axis)
            {
                m_time = time;
                m_axis = axis;
            }
        }

     
        /// <summary>
        /// Completes every turn still animating before a new one starts, so its angle is baked
        /// rather than overwritten. Turns are baked in order of least time left, the order in which
        /// they would have ended. Example: x with 0.03 left and z with 0.07 left bake x, then z; an
        /// axis with 0 left is skipped.
        /// </summary>
        private void KillRotationUpdates()
        {
            List<SRotationIDPair> time_left = new List<SRotationIDPair>(3);

            time_left.Add(new SRotationIDPair(m_rot_x.GetTimeLeft(), 0));
            time_left.Add(new SRotationIDPair(m_rot_y.GetTimeLeft(), 1));
            time_left.Add(new SRotationIDPair(m_rot_z.GetTimeLeft(), 2));

            var sorted = time_left.OrderBy(delegate(SRotationIDPair time)
                                           {
                                               return time.m_time;
                                           });

            foreach (SRotationIDPair pair in sorted)
            {
                if (pair.m_time > 0)
                {
                    switch (pair.m_axis)
                    {
                        case 0:
                                RotatedX("");
                                break;
                        case 1:
                                RotatedY("");
                                break;
                        case 2:
                                RotatedZ("");
                                break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the piece 90 degrees times direction (+1 or -1) about one axis: 0 is pitch (X), 1
        /// is yaw (Y), 2 is roll (Z), and any other value acts as 2. With animate false only the
        /// grid cubes change, which TryRotate uses to test a turn and then undo it.
        /// </summary>
        private void Rotate(int axis, int direction, bool animate)
        {
            int loop;

            // Refused turn: the grid stays as it is and only a visual turn starts. Its done
            // callback sees the refusal and snaps the angle back to 0.
            if (!m_accept_rotation[axis])
            {
                switch (axis)
                {
                    case 0:     m_rot_x = new FloatAnimParam(0, 0, 90.0f * direction, 0.1f);
                                m_rot_x.SetDoneCallback(RotatedX);
                                break;
                    case 1:     m_rot_y = new FloatAnimParam(0, 0, 90.0f * direction, 0.1f);
                                m_rot_y.SetDoneCallback(RotatedY);
                                break;
                    default:
                    case 2:     m_rot_z = new FloatAnimParam(0, 0, 90.0f * direction, 0.1f);
                                m_rot_z.SetDoneCallback(RotatedZ);
                                break;
                }

                return;
            }


            // The old pivot. Cube offsets are measured from it before the turn.
            Vector3 rot_to_intvec = new Vector3(m_cube_pivot.m_x, m_cube_pivot.m_y, m_cube_pivot.m_z);

            Matrix rot2;
            switch (axis)
            {
                default:
                case 2:     rot2 = Matrix.CreateFromYawPitchRoll(0, 0, direction * 90.0f * (float)Math.PI / 180.0f);
                            break;
                case 1:     rot2 = Matrix.CreateFromYawPitchRoll(direction * 90.0f * (float)Math.PI / 180.0f, 0, 0);
                            break;
                case 0:     rot2 = Matrix.CreateFromYawPitchRoll(0, direction * 90.0f * (float)Math.PI / 180.0f, 0);
                            break;
            }

            // XNA uses row vectors, so the translation row of Translation(p) * R is p turned by R.
            // These products therefore rotate points about the origin.
            Matrix pivot_trans = Matrix.CreateTranslation(rot_to_intvec);

            Matrix pivot_combined = pivot_trans * rot2;

            // Math.Round strips float noise: cos 90 degrees comes out as a tiny non-zero float,
            // and rounding restores exact cell numbers.
            m_cube_pivot.m_x = (int)Math.Round(pivot_combined.Translation.X);
            m_cube_pivot.m_y = (int)Math.Round(pivot_combined.Translation.Y);
            m_cube_pivot.m_z = (int)Math.Round(pivot_combined.Translation.Z);

            loop = 0;
            while (loop < m_cubes.Count)
            {
                SCubeDef copy = m_cubes[loop];

                Matrix temp = Matrix.CreateTranslation(new Vector3(copy.m_x, copy.m_y, copy.m_z) - rot_to_intvec);

                Matrix cube_combined =  temp * rot2;

                Vector3 pos = cube_combined.Translation;

             

                // Each cube's offset from the old pivot is turned and added to the new pivot. Cube
                // minus pivot, and so each cube's well cell, becomes the old offset rotated, while
                // m_curr stays fixed. Example, roll +1: offset (1,0,0) becomes (0,1,0).
                copy.m_x = (int)Math.Round(pos.X) + m_cube_pivot.m_x;
                copy.m_y = (int)Math.Round(pos.Y) + m_cube_pivot.m_y;
                copy.m_z = (int)Math.Round(pos.Z) + m_cube_pivot.m_z;

                m_cubes[loop] = copy;

                loop++;
            }

            if (animate)
            {

                // Jumps any unfinished pivot slide to its end, so the new turn starts from the
                // settled pivot.
                if (m_model_pivot.IsUpdating())
                {
                    m_model_pivot.OverrideCurr(m_model_pivot.GetDest());
                    m_model_pivot.SetActive(false);
                }


                // The mesh pivot is turned by the same matrix and slid there, so the translation
                // in Draw follows the mesh as it turns.
                Matrix model_pivot_intvec = Matrix.CreateTranslation(m_model_pivot.Get());
                Matrix model_combined_vec = model_pivot_intvec * rot2;

                m_model_pivot = new Vector3AnimParam(m_model_pivot.Get(), new Vector3(0, 0, 0), model_combined_vec.Translation, 0.1f);



                // This must run before the axis field is replaced below; otherwise an unfinished
                // turn on the same axis would be lost instead of baked.
                KillRotationUpdates();

                switch (axis)
                {
                    // The old animation is deactivated before it is replaced. The new one goes
                    // from 0 to 90 * direction, with a duration argument of 0.1, and bakes itself
                    // when it completes.
                    case 0:     m_rot_x.SetActive(false);
                                m_rot_x = new FloatAnimParam(0, 0, 90.0f * direction, 0.1f);
                                m_rot_x.SetDoneCallback(RotatedX);
                                break;
                    case 1:     m_rot_y.SetActive(false);
                                m_rot_y = new FloatAnimParam(0, 0, 90.0f * direction, 0.1f);
                                m_rot_y.SetDoneCallback(RotatedY);
                                break;
                    default:
                    case 2:     m_rot_z.SetActive(false);
                                m_rot_z = new FloatAnimParam(0, 0, 90.0f * direction, 0.1f);
                                m_rot_z.SetDoneCallback(RotatedZ);
                                break;
                }
            }
         
         }
        

        /// <summary>
        /// Records a cube at integer coordinates, truncating any fractional part, and grows
        /// m_max_extent to cover it.
        /// </summary>
        private void AddCube(Vector3 position, Color color)
        {
            SCubeDef def = new SCubeDef();

            def.m_base_x = (int)position.X;
            def.m_base_y = (int)position.Y;
            def.m_base_z = (int)position.Z;

            def.m_x = def.m_base_x;
            def.m_y = def.m_base_y;
            def.m_z = def.m_base_z;

            def.m_color = color;

            m_cubes.Add(def);

            if (position.X > m_max_extent.X) m_max_extent.X = position.X;
            if (position.Y > m_max_extent.Y) m_max_extent.Y = position.Y;
            if (position.Z > m_max_extent.Z) m_max_extent.Z = position.Z;

        }

        /// <summary>
        /// Done callback of m_drop, also called directly by a hard drop. The animated offset is
        /// cleared first because its distance is moved into m_position below. After a hard drop the
        /// piece then steps down one cell at a time until the cell below is blocked, or to the well
        /// depth for WEIGHT, and is marked done. Otherwise this is a single gravity step of one
        /// cell.
        /// </summary>
        public void Dropped(string id)
        {
            m_drop.OverrideCurr(new Vector3(0,0,0));
            m_drop.OverrideDest(new Vector3(0,0,0));

            if (m_dropped)
            {
                if (m_special == ESpecialType.WEIGHT)
                {
                    // A weight keeps clearing the cells under its cubes and stepping down until
                    // m_curr.m_y reaches the well depth, whatever lies below.
                    while (m_curr.m_y < m_well.Depth)
                    {
                        ClearFromWell(1);
                        m_curr.m_y++;
                        m_position.OverrideCurr(m_position.Get() + new Vector3(0, Well.VSCALE * 2, 0));
                        m_position.OverrideDest(m_position.GetDest() + new Vector3(0, Well.VSCALE * 2, 0));
                    }
                }
                else
                {
                    // Each step adds one cell to both the current and the destination position, so
                    // a sideways slide in progress keeps its target relative to the new row.
                    while (!TestOffset(0, 1, 0))
                    {
                        m_curr.m_y++;
                        m_position.OverrideCurr(m_position.Get() + new Vector3(0, Well.VSCALE*2, 0));
                        m_position.OverrideDest(m_position.GetDest() + new Vector3(0, Well.VSCALE * 2, 0));
                    }
                }

                m_done = true;
                return;

            }

            // Gravity step: the mesh and the grid pivot move down one cell together.
            m_position.OverrideCurr(m_position.Get() + new Vector3(0, Well.VSCALE * 2, 0));
            m_position.OverrideDest(m_position.GetDest() + new Vector3(0, Well.VSCALE * 2, 0));

            m_curr.m_y++;

        }


        /// <summary>
        /// Per-frame step. Animations keep updating after the piece is done or hard-dropped so
        /// their motion can finish, but gravity runs only while neither flag is set.
        /// </summary>
        public void Update(GameTime time)
        {
            if (m_paused)
            {
                return;
            }

            if (m_started_paused)
            {
                return;
            }

            // The elapsed total is passed to the shader as its Time parameter.
            m_time += (float)time.ElapsedGameTime.TotalSeconds;
            
            m_drop.Update(time);
            m_position.Update(time);
            m_model_pivot.Update(time);

            m_rot_x.Update(time);
            m_rot_y.Update(time);
            m_rot_z.Update(time);

            if (m_done || m_dropped)
            {
                return;
            }

            
            // When the timer reaches zero or below, the piece tries to fall one cell.
            m_drop_time_remain -= (float)time.ElapsedGameTime.TotalSeconds;

            if (m_drop_time_remain > 0)
            {
                return;
            }

            // A fall animation still running from the last step is completed at once, so the grid
            // and the mesh agree before the next test.
            if (m_drop.GetActive())
            {
                m_drop.OverrideCurr(new Vector3(0,0,0));
                m_drop.OverrideDest(new Vector3(0,0,0));
                m_position.OverrideCurr(m_position.Get() + new Vector3(0, Well.VSCALE * 2, 0));
                m_position.OverrideDest(m_position.GetDest() + new Vector3(0, Well.VSCALE * 2, 0));

                m_curr.m_y++;
                m_drop.SetActive(false);
            }

            // Some cube has its cell below blocked, so the piece lands. A WEIGHT piece then sinks
            // to the well depth, clearing cells as it goes.
            if (TestOffset(0, 1, 0))
            {
                m_done = true;

                if (m_special == ESpecialType.WEIGHT)
                {
                    while (m_curr.m_y < m_well.Depth)
                    {
                        ClearFromWell(1);
                        m_curr.m_y++;
                        m_position.OverrideCurr(m_position.Get() + new Vector3(0, Well.VSCALE * 2, 0));
                        m_position.OverrideDest(m_position.GetDest() + new Vector3(0, Well.VSCALE * 2, 0));
                    }
                }

                return;
            }

            // Adding the interval instead of resetting the timer keeps any overshoot: interval 1.0
            // and remain -0.02 give 0.98 before the next fall.
            m_drop_time_remain = m_drop_time_remain + m_drop_time;

            // The grid y does not change here. Dropped increments it when this one-cell animation,
            // with a duration argument of 0.25, finishes.
            m_drop = new Vector3AnimParam(new Vector3(0), new Vector3(0), new Vector3(0, Well.VSCALE * 2, 0), 0.25f);
            m_drop.SetDoneCallback(Dropped);
        }

        public bool Done()
        {
            return(m_done);
        }

        /// <summary>
        /// Clears the well cell under each cube at the current position, then asks the well to
        /// check for compaction.
        /// </summary>
        public void ClearFromWell(int radius)
        {
            foreach (SCubeDef cube in m_cubes)
            {
                m_well.ClearBlock(m_curr.m_x + cube.m_x - m_cube_pivot.m_x, m_curr.m_y + cube.m_y - m_cube_pivot.m_y, m_curr.m_z + cube.m_z - m_cube_pivot.m_z);
            }

            m_well.CheckCompact();
        }

        /// <summary>
        /// Replaces the well preview with the piece's cells shifted newY rows down.
        /// </summary>
        private void SetIntoPreview(int newY)
        {
            m_well.ClearPreview();

            foreach (SCubeDef cube in m_cubes)
            {
                m_well.SetPreview(m_curr.m_x + cube.m_x - m_cube_pivot.m_x, m_curr.m_y + newY + cube.m_y - m_cube_pivot.m_y, m_curr.m_z + cube.m_z - m_cube_pivot.m_z, (m_special == ESpecialType.IMMOBILE), cube.m_color);
                
            }
        }

        /// <summary>
        /// Writes each cube into its well cell with its colour and the IMMOBILE flag, then asks the
        /// well to check for compaction.
        /// </summary>
        public void SetIntoWell()
        {
            foreach (SCubeDef cube in m_cubes) 
            {
                m_well.SetBlock(m_curr.m_x + cube.m_x - m_cube_pivot.m_x, m_curr.m_y + cube.m_y - m_cube_pivot.m_y, m_curr.m_z + cube.m_z - m_cube_pivot.m_z, (m_special == ESpecialType.IMMOBILE), cube.m_color);
            }

            m_well.CheckCompact();
        }

        /// <summary>
        /// Returns true if any cube, moved by (x, y, z) cells, lands on a cell for which Well.Test
        /// returns true; this class treats such a cell as blocked. y grows downward, since gravity
        /// adds 1.
        /// </summary>
        public bool TestOffset(int x, int y, int z)
        {
            foreach (SCubeDef cube in m_cubes)
            {
                if (m_well.Test(x + m_curr.m_x + cube.m_x - m_cube_pivot.m_x, y + m_curr.m_y + cube.m_y - m_cube_pivot.m_y, z + m_curr.m_z + cube.m_z - m_cube_pivot.m_z))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Same check with no offset. TryRotate uses it after a trial turn.
        /// </summary>
        public bool Test()
        {
            foreach (SCubeDef cube in m_cubes)
            {
                if (m_well.Test(m_curr.m_x + cube.m_x - m_cube_pivot.m_x, m_curr.m_y + cube.m_y - m_cube_pivot.m_y, m_curr.m_z + cube.m_z - m_cube_pivot.m_z))
                {
                    return(true);
                }
            }

            return (false);

        }

        /// <summary>
        /// Unregisters the input listener and sets the flag that makes both draw methods and
        /// HandleInput do nothing.
        /// </summary>
        public void Dispose()
        {
            m_input.UnregisterListener(HandleInput);
            m_disposed = true;
        }

        /// <summary>
        /// Draws the mesh with only the pivot shift and the caller's matrices: no grid position, no
        /// fall offset and no rotation. It uses a tint alpha of 160 and white edge and wipe maps.
        /// </summary>
        public void DrawPreview(GraphicsDevice gd, Matrix wvp, Matrix view, Matrix wv)
        {

            if (m_disposed)
            {
                return;
            }

            // Non-premultiplied blending lets the reduced tint alpha show as transparency.
            gd.BlendState = BlendState.NonPremultiplied;
            gd.DepthStencilState = m_stencil_solid;
            gd.RasterizerState = m_fill_solid;

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    Matrix local_pivot_trans = Matrix.CreateTranslation(-m_model_pivot.Get());

                    effect.Parameters["Scale"].SetValue(new Vector4(1, 1, 1, 1));
                    effect.Parameters["Transform"].SetValue(local_pivot_trans * wvp);
                    effect.Parameters["matWorldView"].SetValue(wv);
                    effect.Parameters["matView"].SetValue(wv);

                    // The light is placed at the view translation with Y negated.
                    Vector3 lp = wv.Translation;

                    lp.Y = -lp.Y;
                    effect.Parameters["LightPosition"].SetValue(lp);

                    Color dcol = m_cubes[0].m_color; dcol.A = 160;
                    effect.Parameters["DiffuseColor"].SetValue(dcol.ToVector4());
                    effect.Parameters["AmbientColor"].SetValue(new Vector4(0, 0, 0, 1));

                    effect.Parameters["Time"].SetValue(m_time);

                    effect.Parameters["Diffuse"].SetValue(m_diffuse);

                    if (m_special == ESpecialType.WEIGHT)
                    {
                        effect.Parameters["Diffuse"].SetValue(m_weight);
                    }

                    effect.Parameters["Normal"].SetValue(m_normal);
                    effect.Parameters["EdgeMap"].SetValue(m_white);
                    effect.Parameters["WipeMap"].SetValue(m_white);

                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        mesh.Draw();
                    }
                }

            }

        }

        /// <summary>
        /// Draws the piece where it is animated to be. Transforms apply in row-vector order: baked
        /// rotation, then any in-flight angles, then the translation, then the caller's matrix.
        /// When target is set, the well-based offset is replaced by VSCALE on each axis.
        /// </summary>
        public void Draw(GraphicsDevice gd, Matrix wvp, Matrix view, Matrix wv, bool target)
        {

            if (m_disposed)
            {
                return;
            }

            gd.BlendState = BlendState.NonPremultiplied;
            gd.DepthStencilState = m_stencil_solid;
            gd.RasterizerState = m_fill_solid;

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    Vector3 well_offset = new Vector3(-m_well.Width + 1, Well.VSCALE, -m_well.Height + 1);
                    if (target)
                        well_offset = new Vector3(Well.VSCALE, Well.VSCALE, Well.VSCALE);

                    // Grid slide, plus fall offset, plus well offset, minus the mesh pivot; Rotate
                    // turns that pivot along with the mesh.
                    Matrix local_pivot_trans = Matrix.CreateTranslation(m_position.Get() + m_drop.Get() + well_offset - m_model_pivot.Get());

                    effect.Parameters["Scale"].SetValue(new Vector4(1, 1, 1, 1));

                    effect.Parameters["Diffuse"].SetValue(m_diffuse);

                    if (m_special == ESpecialType.WEIGHT)
                    {
                        effect.Parameters["Diffuse"].SetValue(m_weight);
                    }

                    effect.Parameters["Normal"].SetValue(m_normal);

                    Vector3 lp = wv.Translation;

                    lp.Y = -lp.Y;
                    effect.Parameters["LightPosition"].SetValue(lp);

             
                    Matrix baked = m_baked_rotation;

                    // While any axis is animating, its current angle is applied after the baked
                    // rotation. It is only baked when that axis's callback runs.
                    if (m_rot_x.IsUpdating() || m_rot_y.IsUpdating() || m_rot_z.IsUpdating())
                    {
                        Matrix temp = Matrix.CreateFromYawPitchRoll(m_rot_y.Get() * (float)Math.PI / 180.0f, m_rot_x.Get() * (float)Math.PI / 180.0f, m_rot_z.Get() * (float)Math.PI / 180.0f);
                        baked = baked * temp;
                    }



                    effect.Parameters["matWorldView"].SetValue(baked * local_pivot_trans * wv);
                    effect.Parameters["matView"].SetValue(baked * local_pivot_trans * view);
                    effect.Parameters["Transform"].SetValue(baked * local_pivot_trans * wvp);


                    // IMMOBILE pieces are drawn near-black with no feedback. WEIGHT pieces keep
                    // their colour with no feedback, and all others get feedback 0.5. The tint
                    // alpha is 192.
                    if (m_special == ESpecialType.IMMOBILE)
                    {
                        effect.Parameters["DiffuseColor"].SetValue(new Vector4(0.05f, 0.05f, 0.05f, 1));
                        effect.Parameters["AmbientColor"].SetValue(new Vector4(0, 0, 0, 1));
                        effect.Parameters["FeedbackScale"].SetValue(0.0f);
                    }
                    else
                    {
                        Color dcol = m_cubes[0].m_color; dcol.A = 192;
                        effect.Parameters["DiffuseColor"].SetValue(dcol.ToVector4());
                        effect.Parameters["AmbientColor"].SetValue(new Vector4(0, 0, 0, 1));

                        if (m_special == ESpecialType.WEIGHT)
                        {
                            effect.Parameters["FeedbackScale"].SetValue(0.0f);
                        }
                        else
                        {
                            effect.Parameters["FeedbackScale"].SetValue(0.5f);
                        }
                    }


                    effect.Parameters["Time"].SetValue(m_time);

                    effect.Parameters["EdgeMap"].SetValue(m_edgemap);
                    effect.Parameters["WipeMap"].SetValue(m_wipemap);

                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        mesh.Draw();
                    }
                }
            }
        }



        /// <summary>
        /// Tests a turn on the grid before committing it: the turn is applied without animation,
        /// checked with Test, turned back, and the result is stored for that axis. The callback is
        /// told whether the turn was blocked. The final Rotate then commits the turn with animation
        /// or, if it was refused, only plays a visual turn that snaps back.
        /// </summary>
        private void TryRotate(int axis, int direction)
        {
            m_accept_rotation[axis] = true;
            Rotate(axis, direction, false);
            // Test returns true on a collision, so the turn is accepted when it returns false.
            bool accept = !Test();
            Rotate(axis, -direction, false);
            m_accept_rotation[axis] = accept;


            m_rotation_cb(!m_accept_rotation[axis], direction);

            Rotate(axis, direction, true);

        }

        /// <summary>
        /// Finds the lowest row the piece can reach straight down from its current place and shows
        /// it as the well preview. Example: with m_curr.m_y 3, offsets 1 to 4 free and 5 blocked,
        /// next_y stops at 8, is decremented to 7, and the preview is set 4 rows down.
        /// </summary>
        public void CalculateWellImpact()
        {
            int current_y = m_curr.m_y;
            int next_y = current_y + 1;

            while (!TestOffset(0, next_y - current_y, 0))
            {
                next_y++;
            }

            next_y--;

            SetIntoPreview(next_y - current_y);
        }

        /// <summary>
        /// Set by Dispose; stops drawing and input.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Set by a hard drop. From then on Update applies no gravity, and Dropped completes the
        /// landing.
        /// </summary>
        private bool m_dropped;


        /// <summary>
        /// Set once the piece has landed. Movement and drop presses are ignored after that.
        /// </summary>
        private bool m_done;

        private InputManager m_input;

        private float m_time;
        private bool m_demo_mode;
        /// <summary>
        /// Starts equal to the demo flag and is changed through SetInputBlocking.
        /// </summary>
        private bool m_block_input;

        /// <summary>
        /// Cleared only by Resume. Until then, both Update and input are held.
        /// </summary>
        private bool m_started_paused;

        private LevelData m_level_data;
        private OptionsData m_options;
        private EPieceType m_type;
        private bool m_paused;


        /// <summary>
        /// Input listener. It returns false without acting while paused, disposed, blocked, waiting
        /// for the first Resume, or while the well is dropping. Otherwise handled presses return
        /// true, even when ignored because the piece is done or the move is blocked.
        /// </summary>
        public bool HandleInput(InputEvent input_event)
        {
            if (m_paused)
            {
                return (false);
            }

            if (m_disposed)
            {
                return(false);
            }

            if (m_block_input)
            {
                return(false);
            }

            if (m_started_paused)
            {
                return(false);
            }

            if (m_well.Dropping())
            {
                return(false);
            }

            // Only press motions are acted on; every other motion falls through to false.
            if (input_event.m_motion == InputEvent.Motion.PRESS)
            {
                switch (input_event.m_type)
                {
                    // Each D-pad press moves one cell: up is +z, down is -z, left is -x and right
                    // is +x. The move is refused if any cube would collide.
                    case InputEvent.Type.DPAD_UP:
                        if (m_done)
                        {
                            return(true);
                        }
                        if (TestOffset(0, 0, 1))
                        {
                            return (true);
                        }

                        // Completing a running slide first makes the new slide start from the last
                        // target, so fast repeated presses add whole cells instead of stopping
                        // midway.
                        if (m_position.IsUpdating())
                        {
                            m_position.OverrideCurr(m_position.GetDest());
                            m_position.SetActive(false);
                        }

                        Vector3 off = m_position.Get();

                        Vector3 target_off = new Vector3(0, 0, Well.VSCALE * 2);

                        m_position = new Vector3AnimParam(off, new Vector3(0), off + target_off, 0.1f);
                        m_curr.m_z++;

                        // The grid position changed, so the landing preview is recomputed.
                        CalculateWellImpact();

                        return (true);

                    case InputEvent.Type.DPAD_DOWN:
                        if (m_done)
                        {
                            return(true);
                        }

                        if (TestOffset(0, 0, -1))
                        {
                            return (true);
                        }

                        if (m_position.IsUpdating())
                        {
                            m_position.OverrideCurr(m_position.GetDest());
                            m_position.SetActive(false);
                        }

                        off = m_position.Get();

                        target_off = new Vector3(0, 0, -Well.VSCALE * 2);

                        m_position = new Vector3AnimParam(off, new Vector3(0), off + target_off, 0.1f);
                        m_curr.m_z--;

                        CalculateWellImpact();

                        return (true);


                    case InputEvent.Type.DPAD_LEFT:
                        if (m_done)
                        {
                            return(true);
                        }

                        if (TestOffset(-1, 0, 0))
                        {
                            return (true);
                        }

                        if (m_position.IsUpdating())
                        {
                            m_position.OverrideCurr(m_position.GetDest());
                            m_position.SetActive(false);
                        }

                        off = m_position.Get();

                        target_off = new Vector3(-Well.VSCALE * 2, 0, 0);

                        m_position = new Vector3AnimParam(off, new Vector3(0), off + target_off, 0.1f);
                        m_curr.m_x--;

                        CalculateWellImpact();

                        return (true);

                    case InputEvent.Type.DPAD_RIGHT:
                        if (m_done)
                        {
                            return(true);
                        }
                        if (TestOffset(1, 0, 0))
                        {
                            return (true);
                        }

                        if (m_position.IsUpdating())
                        {
                            m_position.OverrideCurr(m_position.GetDest());
                            m_position.SetActive(false);
                        }

                        off = m_position.Get();

                        target_off = new Vector3(Well.VSCALE * 2, 0, 0);

                        m_position = new Vector3AnimParam(off, new Vector3(0), off + target_off, 0.1f);
                        m_curr.m_x++;

                        CalculateWellImpact();

                        return (true);

                    // Rotation buttons: Y and A turn about X (-1, +1), B and X turn about Y (+1,
                    // -1), and LB and RB turn about Z (-1, +1). Each one recomputes the preview
                    // because the shape changed.
                    case InputEvent.Type.BUTTON_Y:
                        TryRotate(0, -1);

                        CalculateWellImpact();
                        return (true);

                    case InputEvent.Type.BUTTON_A:
                        TryRotate(0, 1);
                        CalculateWellImpact();
                        return (true);

                    case InputEvent.Type.BUTTON_B:
                        TryRotate(1, 1);
                        CalculateWellImpact();
                        return (true);

                    case InputEvent.Type.BUTTON_X:
                        TryRotate(1, -1);
                        CalculateWellImpact();
                        return (true);

                    case InputEvent.Type.BUTTON_LB:
                        TryRotate(2, -1);

                        CalculateWellImpact();
                        return (true);

                    case InputEvent.Type.BUTTON_RB:
                        TryRotate(2, 1);

                        CalculateWellImpact();
                        return (true);

                    // Either stick click hard-drops the piece.
                    case InputEvent.Type.BUTTON_LS:
                    case InputEvent.Type.BUTTON_RS:

                        if (m_done)
                        {
                            return(true);
                        }
                    
                        // A one-cell fall still animating is completed first, so m_curr.m_y is up
                        // to date before the landing search.
                        if (m_drop.GetActive())
                        {
                            Dropped("null");
                            m_drop.SetActive(false);
                        }

                        // Same landing search as CalculateWellImpact. Example: y1 3, with rows 4
                        // to 7 free and row 8 blocked, gives landing_y 7.
                        int y1 = m_curr.m_y;

                        int landing_y = y1 + 1;

                        while (!TestOffset(0, landing_y - y1, 0))
                        {
                            landing_y++;
                        }

                        landing_y--;

                        // Score is rows fallen times cube count: 4 rows with 5 cubes give 20.
                        m_score_cb((landing_y - y1) * m_cubes.Count, false);

                        // Only the visual offset animates over the whole distance. m_curr.m_y
                        // moves when Dropped runs at the end.
                        m_drop = new Vector3AnimParam(new Vector3(0),
                            new Vector3(0),
                            new Vector3(0, ((landing_y - y1) * Well.VSCALE * 2), 0), 0.25f);
                        m_drop.SetDoneCallback(Dropped);

                        m_dropped = true;

                        // If the new animation is not active, Dropped runs at once so the piece
                        // still lands.
                        if (!m_drop.GetActive())
                        {
                            Dropped("null");
                        }

                        return(true);
                        

                }
            }

            return(false);
        }

        public void Pause()
        {
            m_paused = true;
        }

        /// <summary>
        /// Also clears the started-paused hold, so a piece created paused begins on its first
        /// Resume.
        /// </summary>
        public void Resume()
        {
            m_paused = false;
            m_started_paused = false;
        }
    }
}
