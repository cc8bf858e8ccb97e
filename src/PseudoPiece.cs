/*
 * Renders one spinning 3D block piece. The constructor loads the block textures named by the
 * options, a model and pivot chosen by piece type, and a cloned copy of the level's piece shader
 * for every mesh part. Update advances the position, drop, pivot and rotation parameters and then
 * turns the chosen axis by the elapsed time. Draw rotates the model about its own origin, moves it
 * to position plus drop minus pivot, and draws it through each effect with the camera matrices.
 * Pause halts only Update, and Dispose halts only Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using EvmeRo;

namespace EvmeRo
{
	public class PseudoPiece
	{
		/// <summary>
		/// DOT through U_MEDIUM take the values 0 to 22, so PIECE_COUNT is 23, the number of
		/// shapes.
		/// </summary>
		public enum EPieceType
		{
			DOT = 0,
			I_SMALL,
			I_MEDIUM,
			I_LARGE,
			I_HUGE,
			L_SMALL,
			L_MEDIUM,
			L_LARGE,
			L_HUGE,
			T_MEDIUM,
			T_LARGE,
			T_HUGE,
			S_NORMAL,
			S_LARGE,
			S_HUGE,
			L_EXTEND,
			L_TRIPLET,
			L_TRIPLET_LONG,
			O_MEDIUM,
			O_EXTEND,
			O_EXTEND_DOUBLE,
			PLUS_MEDIUM,
			U_MEDIUM,
			PIECE_COUNT,
		};
		/// <summary>
		/// Only WEIGHT and IMMOBILE change how a piece looks: WEIGHT swaps the diffuse and edge
		/// textures, IMMOBILE the colour; TNT, VEEM and NORMAL draw alike here.
		/// </summary>
		public enum ESpecialType
		{
			IMMOBILE = 0,
			TNT,
			WEIGHT,
			VEEM,
			NORMAL,
			SPECIAL_COUNT,
		};

		private Microsoft.Xna.Framework.Graphics.Texture2D m_weight;
		private Microsoft.Xna.Framework.Graphics.Texture2D m_diffuse;
		private Microsoft.Xna.Framework.Graphics.Texture2D m_normal;
		private Microsoft.Xna.Framework.Graphics.Texture2D m_white;
		private Microsoft.Xna.Framework.Graphics.Texture2D m_edgemap;
		private Microsoft.Xna.Framework.Graphics.Texture2D m_wipemap;
		private Microsoft.Xna.Framework.Graphics.Model m_model;
		private Microsoft.Xna.Framework.Graphics.RasterizerState m_fill_solid;
		private Microsoft.Xna.Framework.Graphics.DepthStencilState m_stencil_solid;
		private Vector3AnimParam m_model_pivot;

		private ESpecialType m_special;

		private Vector3AnimParam m_position;
		private Vector3AnimParam m_drop;
		private FloatAnimParam m_rot_x;
		private FloatAnimParam m_rot_y;
		private FloatAnimParam m_rot_z;

		private OptionsData m_options;
		private LevelData m_level_data;

		private bool m_done;
		private bool m_disposed;
		private EPieceType m_type;
		/// <summary>
		/// Spin rate in degrees per second, with the sign giving the sense of turn: Update adds
		/// elapsed seconds times this to the angle, and Draw converts the angle from degrees.
		/// </summary>
		private float m_direction;
		/// <summary>
		/// Selects which angle spins: 0 for x, 1 for y, 2 for z; any other value leaves every angle
		/// at zero and draws the piece unrotated.
		/// </summary>
		private int m_axis;
		/// <summary>
		/// Defaults to false, so a new piece updates until Pause is called.
		/// </summary>
		private bool m_paused;

		public bool Disposed() {return m_disposed;}

		public PseudoPiece(ref ContentManager content, ref OptionsData options,
			ref LevelData level_data, EPieceType type, ESpecialType special,
				Vector3 position, int axis, float direction)
		{
			m_special = special;

			m_options = options;
			m_level_data = level_data;

			m_weight = content.Load<Texture2D>("weight_diffuse");

			m_type = type;
			m_diffuse = content.Load<Texture2D>(m_options.GetBlockTexture().m_texture_name);
			m_normal = content.Load<Texture2D>(m_options.GetBlockTexture().m_normal_name);
			m_white = content.Load<Texture2D>("white");
			// A weight piece uses the plain white texture as its edge map in place of the block
			// edge texture.
			if(m_special == ESpecialType.WEIGHT)
			{
				m_edgemap = content.Load<Texture2D>("white");	
			}
			else
			{
				m_edgemap = content.Load<Texture2D>("blockface_edge");
			}
			m_wipemap = content.Load<Texture2D>("blockface_wipe");
			m_drop = new Vector3AnimParam(new Vector3(0.0f,0.0f,0.0f));
			m_rot_x = new FloatAnimParam(0.0f);
			m_rot_y = new FloatAnimParam(0.0f);
			m_rot_z = new FloatAnimParam(0.0f);
			m_fill_solid = new RasterizerState();
			m_fill_solid.CullMode = CullMode.None;
			m_fill_solid.FillMode = FillMode.Solid;
			m_stencil_solid = new DepthStencilState();
			m_stencil_solid.DepthBufferFunction = CompareFunction.Less;
			
			// Each shape gets its own model asset and a pivot offset that Draw subtracts from the
			// position; for example I_HUGE at position (0, 0, 0) has its model origin drawn at
			// (-4, 0, 0).
			switch(type)
			{
				case EPieceType.DOT:
				{
					m_model = content.Load<Model>("dot");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f,0.0f,0.0f));
				} break;
				case EPieceType.I_SMALL:
				{
					m_model = content.Load<Model>("i_small");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.I_MEDIUM:
				{
					m_model = content.Load<Model>("i_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.I_LARGE:
				{
					m_model = content.Load<Model>("i_large");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.I_HUGE:
				{
					m_model = content.Load<Model>("i_huge");
					m_model_pivot = new Vector3AnimParam(new Vector3(4.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.L_SMALL:
				{
					m_model = content.Load<Model>("l_small");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.L_MEDIUM:
				{
					m_model = content.Load<Model>("l_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.L_LARGE:
				{
					m_model = content.Load<Model>("l_large");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.L_HUGE:
				{
					m_model = content.Load<Model>("l_huge");
					m_model_pivot = new Vector3AnimParam(new Vector3(4.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.T_MEDIUM:
				{
					m_model = content.Load<Model>("t_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.T_LARGE:
				{
					m_model = content.Load<Model>("t_offset");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.T_HUGE:
				{
					m_model = content.Load<Model>("t_huge");
					m_model_pivot = new Vector3AnimParam(new Vector3(4.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.S_NORMAL:
				{
					m_model = content.Load<Model>("s_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.S_LARGE:
				{
					m_model = content.Load<Model>("s_large");
					m_model_pivot = new Vector3AnimParam(new Vector3(4.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.S_HUGE:
				{
					m_model = content.Load<Model>("s_huge");
					m_model_pivot = new Vector3AnimParam(new Vector3(4.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.L_EXTEND:
				{
					m_model = content.Load<Model>("l_extend");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 2.0f));
				} break;
				case EPieceType.L_TRIPLET:
				{
					m_model = content.Load<Model>("l_triplet");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.L_TRIPLET_LONG:
				{
					m_model = content.Load<Model>("l_ttriplet_long");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.O_MEDIUM:
				{
					m_model = content.Load<Model>("o_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.O_EXTEND:
				{
					m_model = content.Load<Model>("o_extend");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.O_EXTEND_DOUBLE:
				{
					m_model = content.Load<Model>("o_extend_double");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.PLUS_MEDIUM:
				{
					m_model = content.Load<Model>("plus_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(0.0f, 0.0f, 0.0f));
				} break;
				case EPieceType.U_MEDIUM:
				{
					m_model = content.Load<Model>("u_medium");
					m_model_pivot = new Vector3AnimParam(new Vector3(2.0f, 0.0f, 0.0f));
				} break;
			}

			m_position = new Vector3AnimParam(position);
			m_axis = axis;
			m_direction = direction;
			m_model.Root.Transform = Matrix.Identity;
			foreach(ModelMesh m_mesh in m_model.Meshes)
			{
				foreach(ModelMeshPart m_mesh_part in m_mesh.MeshParts)
				{
					// ContentManager returns one shared instance per asset name, so the effect is
					// cloned for each mesh part; without the clone, parameters set in Draw would
					// land on an object shared by every other user of that shader.
					m_mesh_part.Effect = content.Load<Effect>(m_level_data.GetHUDLayout().m_piece_shader).Clone();
				}
			}

			m_done = false;
			m_disposed = false;
		}
		
		public void Update(GameTime time)
		{
			// While paused nothing advances, neither the animations nor the spin, so the piece
			// holds its pose; Draw still runs.
			if(m_paused) return;

			m_drop.Update(time);
			m_position.Update(time);
			m_model_pivot.Update(time);
			m_rot_x.Update(time);
			m_rot_y.Update(time);
			m_rot_z.Update(time);

			switch(m_axis)
			{
				case 0:
				{
					float rotation = m_rot_x.Get();
					// Example: with a direction of 90 and a frame of 1/60 second, the angle grows
					// by 1.5 degrees.
					rotation += (float)time.ElapsedGameTime.TotalSeconds * m_direction; 
					// Writing the new angle as both destination and current value makes the next
					// Get return the advanced angle, so the spin accumulates across frames.
					m_rot_x.OverrideDest(rotation);
					m_rot_x.OverrideCurr(rotation);
				} break;
				case 1:
				{
					float rotation = m_rot_y.Get();
					rotation += (float)time.ElapsedGameTime.TotalSeconds * m_direction; 
					m_rot_y.OverrideDest(rotation);
					m_rot_y.OverrideCurr(rotation);
				} break;
				case 2:
				{
					float rotation = m_rot_z.Get();
					rotation += (float)time.ElapsedGameTime.TotalSeconds * m_direction; 
					m_rot_z.OverrideDest(rotation);
					m_rot_z.OverrideCurr(rotation);
				} break;
			}
		}
		
		public bool Done() {return m_done;}
		public void Dispose(){m_disposed = true;}
		public void Draw(GraphicsDevice gd, Matrix wvp, Matrix view, Matrix wv, bool target)
		{
			// A disposed piece is skipped here, although Update keeps advancing it.
			if(m_disposed) return;

			// Render state is set on every draw, so the piece uses non-premultiplied alpha
			// blending, a strict less-than depth test and no face culling whatever an earlier draw
			// left on the device.
			gd.BlendState = BlendState.NonPremultiplied;
			gd.DepthStencilState = m_stencil_solid;
			gd.RasterizerState = m_fill_solid;

			foreach(ModelMesh m_mesh in m_model.Meshes)
			{
				foreach(Effect m_effect in m_mesh.Effects)
				{
					// Example: I_MEDIUM, with pivot (2, 0, 0), at position (10, 0, 5) and zero
					// drop translates by (8, 0, 5).
					Matrix m_translator = Matrix.CreateTranslation(m_position.Get()+m_drop.Get()-m_model_pivot.Get());
					Matrix m_translator_neg = Matrix.CreateTranslation(-(m_position.Get()+m_drop.Get()));

					m_effect.Parameters["Scale"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
					m_effect.Parameters["Diffuse"].SetValue(m_diffuse);
					if(m_special == ESpecialType.WEIGHT)
					{
						m_effect.Parameters["Diffuse"].SetValue(m_weight);
					}
					m_effect.Parameters["Normal"].SetValue(m_normal);
					
					// The light position is the world-view translation with its Y component
					// negated.
					Vector3 m_v = wv.Translation;
					m_v.Y = -m_v.Y;
					m_effect.Parameters["LightPosition"].SetValue(m_v);

					Matrix m_rotator = Matrix.Identity;
					switch(m_axis)
					{
						case 0:
						{
							// Angles are kept in degrees and converted here; axis 0 maps to pitch,
							// 1 to yaw and 2 to roll.
							m_rotator *= Matrix.CreateFromYawPitchRoll(0.0f, MathHelper.ToRadians(m_rot_x.Get()),0.0f);
						}break;
						case 1:
						{
							m_rotator *= Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(m_rot_y.Get()), 0.0f, 0.0f);
						}break;
						case 2:
						{
							m_rotator *= Matrix.CreateFromYawPitchRoll(0.0f, 0.0f, MathHelper.ToRadians(m_rot_z.Get()));
						}break;
					}

					// With XNA's row-vector convention the rotation applies first, about the
					// model's own origin, then the translation, then the supplied camera matrix.
					m_effect.Parameters["matWorldView"].SetValue(m_rotator*m_translator*wv);
					m_effect.Parameters["matView"].SetValue(m_rotator*m_translator*view);
					m_effect.Parameters["Transform"].SetValue(m_rotator*m_translator*wvp);
					if(m_special == ESpecialType.IMMOBILE)
					{
						// Immobile pieces are near-black; all others use Color(255, 64, 255),
						// which converts to (1, about 0.25, 1, 1).
						m_effect.Parameters["DiffuseColor"].SetValue(new Vector4(0.05f, 0.05f, 0.05f, 1.0f));
						m_effect.Parameters["AmbientColor"].SetValue((new Color(0, 0, 0, 255)).ToVector4());
					}
					else
					{
						m_effect.Parameters["DiffuseColor"].SetValue((new Color(255, 64, 255, 255)).ToVector4());
						m_effect.Parameters["AmbientColor"].SetValue((new Color(0, 0, 0, 255)).ToVector4());
					}
					m_effect.Parameters["Time"].SetValue(0.0f);
					m_effect.Parameters["EdgeMap"].SetValue(m_edgemap);
					m_effect.Parameters["WipeMap"].SetValue(m_wipemap);

					// Each pass of the current technique is applied before drawing the mesh, so a
					// multi-pass shader draws the mesh once per pass.
					foreach(EffectPass m_pass in m_effect.CurrentTechnique.Passes)
					{
						m_pass.Apply();
						m_mesh.Draw();
					}
				}
			}
		}

		/// <summary>
		/// Pause and Resume gate only Update; drawing continues while paused.
		/// </summary>
		public void Pause(){m_paused = true;}
		public void Resume() {m_paused = false;}
	}
}
