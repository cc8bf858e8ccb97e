/*
 * Draws a nine-slice panel: a texture split into a 4 by 4 grid of UV cells is stretched over a
 * rectangle so the corners stay 16 by 16 size units and the edge strips stay 16 units thick while
 * the middle stretches. The constructor loads the texture and seeds the inherited animated fields
 * plus its own center and size. Update advances the animated values by the frame time, and Draw
 * reads their current values to build nine textured quads, transform them into viewport-relative
 * coordinates and render them through a caller-supplied effect. Update should run before Draw each
 * frame so the quads reflect the latest animation state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace EvmeRo
{
	/// <summary>
	/// A ScreenElement that ignores the SpriteBatch passed to Draw and instead submits raw vertices
	/// through the given effect.
	/// </summary>
	public class ScrimElement : ScreenElement
	{
		// Delegate type for all animation completion callbacks.
		public delegate void ScrimAnimCallback(GameTime time);

		/// Animation parameters ///
		///////////////////////////
		Vector2AnimParam		m_size;
		/// <summary>
		/// Panel center in screen units with Y growing downward; Draw flips it against a 720-unit
		/// height.
		/// </summary>
		Vector2AnimParam		m_center;

		/// <summary>
		/// Nine-slice source; its outer quarter on each side supplies the corners and border
		/// strips.
		/// </summary>
		Texture2D				m_texture;

		/// <summary>
		/// Stores the callback in m_anim_done, replacing any earlier one.
		/// </summary>
		public	void			SetAnimUpdate (ScrimAnimCallback callback)	{	m_anim_done = callback;	}

		ScrimAnimCallback m_anim_done;

		/// <summary>
		/// Returns the animated size before m_scale is applied, so a panel drawn at scale 2 still
		/// reports its unscaled width.
		/// </summary>
		public float GetWidth()			{ return m_size.Get().X; }
		public float GetHeight()		{ return m_size.Get().Y; }

		public ScrimElement(ContentManager content,
							 string id,
							 string texture,
							 Vector2 center,
							 Vector2 dims,
							 Color color,
							 float depth) 
		{
			m_id = id;
			m_brightness = new FloatAnimParam (1.0f);
			// The inherited position is the top-left corner: center (640,360) with dims (200,100)
			// gives (540,310). Draw computes the corner again from m_center and m_size.
			m_pos = new Vector2AnimParam(center - dims/2);
			// Inherited dims and source scissor are fixed to a 1280 by 720 screen whatever dims is
			// passed.
			m_dims = new Vector2AnimParam(new Vector2(1280, 720));
			m_scale = new Vector2AnimParam(new Vector2(1, 1));
			m_origin = new Vector2AnimParam(new Vector2(0, 0));
			m_rot = new FloatAnimParam(0);
			m_color = new ColorAnimParam(color);
			m_src_scissor = new Rectangle(0, 0, 1280, 720);
			m_effects = SpriteEffects.None;
			m_depth = new FloatAnimParam (depth);

			// Loaded through the ContentManager, so the asset name is resolved against its root
			// directory and a missing asset throws during construction.
			m_texture = content.Load<Texture2D>(texture);


			m_center = new Vector2AnimParam (center);
			m_size = new Vector2AnimParam (dims);
		}

		/// <summary>
		/// Advances the animated parameters by the frame time; of these, m_center, m_size, m_scale,
		/// m_rot, m_color and m_depth are the ones Draw reads.
		/// </summary>
		public override void Update(GameTime time)
		{
			m_pos.Update(time);
			m_scale.Update(time);
			m_dims.Update(time);
			m_origin.Update(time);
			m_rot.Update(time);
			m_color.Update(time);
			m_depth.Update(time);
			m_size.Update(time);
			m_center.Update(time);
		}
		public override void Draw(GraphicsDevice gd, SpriteBatch batch, Effect effect)
		{
			// This blend state and the rasterizer state set below remain on the device after Draw
			// returns, so later draws inherit them.
			gd.BlendState = BlendState.NonPremultiplied;

			// The effect must expose a Diffuse parameter; the texture is bound before any pass is
			// applied.
			effect.Parameters ["Diffuse"].SetValue (m_texture);

			//vertices for center piece
			VertexPositionColorTexture[] center_verts = new VertexPositionColorTexture[4];

			//top verts
			VertexPositionColorTexture[] top_left_verts = new VertexPositionColorTexture[4];
			VertexPositionColorTexture[] top_mid_verts = new VertexPositionColorTexture[4];
			VertexPositionColorTexture[] top_right_verts = new VertexPositionColorTexture[4];

			//middle verts
			VertexPositionColorTexture[] left_verts = new VertexPositionColorTexture[4];
			VertexPositionColorTexture[] right_verts = new VertexPositionColorTexture[4];

			//bottom verts
			VertexPositionColorTexture[] bot_left_verts = new VertexPositionColorTexture[4];
			VertexPositionColorTexture[] bot_mid_verts = new VertexPositionColorTexture[4];
			VertexPositionColorTexture[] bot_right_verts = new VertexPositionColorTexture[4];

			//set render states.
			gd.RasterizerState = RasterizerState.CullClockwise;

			// Used as the last transform step to turn pixel coordinates into 0..1 fractions of the
			// real viewport; the z factor of 1 leaves depth unchanged.
			Vector3 inv_viewport = new Vector3(1.0f / gd.Viewport.Width, 1.0f / gd.Viewport.Height, 1.0f);

			Vector2 scale = m_scale.Get ();
			// m_scale enlarges the whole panel including the border, so at scale 2 the 16-unit
			// joints become 32 pixels.
			Vector2 scaled_dims = scale * m_size.Get ();

			Vector2 corner_pos = m_center.Get () - m_size.Get () / 2;

			Matrix scale_matrix = Matrix.CreateScale(new Vector3(scaled_dims.X, scaled_dims.Y, 1));
			// Flip to Y-up against a fixed 720-unit height, so every vertex below the corner uses
			// corner_pos.Y minus an offset.
			corner_pos.Y = 720 - corner_pos.Y;

			Vector4 col = (m_color.Get()).ToVector4 ();
			// Brightness multiplies all four components, alpha included, so at 0.5 the panel is
			// both darker and half as opaque under NonPremultiplied blending.
			col *= m_brightness.Get ();

			// Vertices are built in a unit square added to the corner: 0 is the left or top edge
			// and 1 the right or bottom edge, before the transform scales offsets to pixels.
			float left_start = 0.0f;
			float right_start = 1.0f;

			// Border thickness as a fraction of the unit square: width 200 gives 16/200 = 0.08,
			// which the scale matrix turns back into 16 units. Widths under 32 push the two joints
			// past each other so the middle column flips, and a zero size gives an infinite
			// fraction.
			float joint_percent = 16.0f / m_size.Get ().X;
			float joint_percent_y = 16.0f / m_size.Get ().Y;

			//top verts
			top_left_verts[0].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - left_start, m_depth.Get());
			top_left_verts[1].Position = new Vector3(corner_pos.X + (left_start + left_start), corner_pos.Y - left_start, m_depth.Get());
			top_left_verts[2].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - joint_percent_y, m_depth.Get());
			top_left_verts[3].Position = new Vector3(corner_pos.X + (left_start + left_start), corner_pos.Y - joint_percent_y, m_depth.Get());

			top_mid_verts[0].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - left_start, m_depth.Get());
			top_mid_verts[1].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - left_start, m_depth.Get());
			top_mid_verts[2].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - joint_percent_y, m_depth.Get());
			top_mid_verts[3].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - joint_percent_y, m_depth.Get());

			top_right_verts[0].Position = new Vector3(corner_pos.X + (right_start - left_start), corner_pos.Y - left_start, m_depth.Get());
			top_right_verts[1].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - left_start, m_depth.Get());
			top_right_verts[2].Position = new Vector3(corner_pos.X + (right_start - left_start), corner_pos.Y - joint_percent_y, m_depth.Get());
			top_right_verts[3].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - joint_percent_y, m_depth.Get());

			//middle verts
			left_verts[0].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (left_start + joint_percent_y), m_depth.Get());
			left_verts[1].Position = new Vector3(corner_pos.X + (left_start + left_start), corner_pos.Y - (left_start + joint_percent_y), m_depth.Get());
			left_verts[2].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			left_verts[3].Position = new Vector3(corner_pos.X + (left_start + left_start), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());

			// The middle row spans joint_percent_y to 1 - joint_percent_y, so only this row and
			// the center column stretch when the height grows.
			center_verts[0].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (left_start + joint_percent_y), m_depth.Get());
			center_verts[1].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (left_start + joint_percent_y), m_depth.Get());
			center_verts[2].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			center_verts[3].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());

			right_verts[0].Position = new Vector3(corner_pos.X + (right_start - left_start), corner_pos.Y - (left_start + joint_percent_y), m_depth.Get());
			right_verts[1].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (left_start + joint_percent_y), m_depth.Get());
			right_verts[2].Position = new Vector3(corner_pos.X + (right_start - left_start), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			right_verts[3].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());

			//bottom verts
			bot_left_verts[0].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			bot_left_verts[1].Position = new Vector3(corner_pos.X + (left_start + left_start), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			bot_left_verts[2].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (right_start - left_start), m_depth.Get());
			bot_left_verts[3].Position = new Vector3(corner_pos.X + (left_start + left_start), corner_pos.Y - (right_start - left_start), m_depth.Get());

			// The bottom row reaches offset 1, the panel's bottom edge after the Y flip.
			bot_mid_verts[0].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			bot_mid_verts[1].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			bot_mid_verts[2].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (right_start - left_start), m_depth.Get());
			bot_mid_verts[3].Position = new Vector3(corner_pos.X + (left_start + joint_percent), corner_pos.Y - (right_start - left_start), m_depth.Get());

			bot_right_verts[0].Position = new Vector3(corner_pos.X + (right_start - left_start), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			bot_right_verts[1].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (right_start - joint_percent_y), m_depth.Get());
			bot_right_verts[2].Position = new Vector3(corner_pos.X + (right_start - left_start), corner_pos.Y - (right_start - left_start), m_depth.Get());
			bot_right_verts[3].Position = new Vector3(corner_pos.X + (right_start - joint_percent), corner_pos.Y - (right_start - left_start), m_depth.Get());

			//set colors
			top_left_verts[0].Color = (top_left_verts[1].Color = (top_left_verts[2].Color = (top_left_verts[3].Color = new Color(col))));
			top_mid_verts[0].Color = (top_mid_verts[1].Color = (top_mid_verts[2].Color = (top_mid_verts[3].Color = new Color(col))));
			top_right_verts[0].Color = (top_right_verts[1].Color = (top_right_verts[2].Color = (top_right_verts[3].Color = new Color(col))));
			left_verts[0].Color = (left_verts[1].Color = (left_verts[2].Color = (left_verts[3].Color = new Color(col))));
			center_verts[0].Color = (center_verts[1].Color = (center_verts[2].Color = (center_verts[3].Color = new Color(col))));
			right_verts[0].Color = (right_verts[1].Color = (right_verts[2].Color = (right_verts[3].Color = new Color(col))));
			bot_left_verts[0].Color = (bot_left_verts[1].Color = (bot_left_verts[2].Color = (bot_left_verts[3].Color = new Color(col))));
			bot_mid_verts[0].Color = (bot_mid_verts[1].Color = (bot_mid_verts[2].Color = (bot_mid_verts[3].Color = new Color(col))));
			bot_right_verts[0].Color = (bot_right_verts[1].Color = (bot_right_verts[2].Color = (bot_right_verts[3].Color = new Color(col))));

			//top uvs
			top_left_verts[0].TextureCoordinate = new Vector2(0.25f, 0.0f);
			top_left_verts[1].TextureCoordinate = new Vector2(0.0f, 0.0f);
			top_left_verts[2].TextureCoordinate = new Vector2(0.25f, 0.25f);
			top_left_verts[3].TextureCoordinate = new Vector2(0.0f, 0.25f);

			// UVs cut the texture at 0.25 and 0.75 on both axes: corner quads sample the outer
			// quarter squares, edge quads the outer quarter strips and the center quad the middle
			// half, with V running downward to match the vertex rows so the texture stays upright.
			top_mid_verts[0].TextureCoordinate = new Vector2(0.75f, 0.0f);
			top_mid_verts[1].TextureCoordinate = new Vector2(0.25f, 0.0f);
			top_mid_verts[2].TextureCoordinate = new Vector2(0.75f, 0.25f);
			top_mid_verts[3].TextureCoordinate = new Vector2(0.25f, 0.25f);

			top_right_verts[0].TextureCoordinate = new Vector2(1, 0);
			top_right_verts[1].TextureCoordinate = new Vector2(0.75f, 0.0f);
			top_right_verts[2].TextureCoordinate = new Vector2(1, 0.25f);
			top_right_verts[3].TextureCoordinate = new Vector2(0.75f, 0.25f);

			//middle uvs
			left_verts[0].TextureCoordinate = new Vector2(0.25f, 0.25f);
			left_verts[1].TextureCoordinate = new Vector2(0.0f, 0.25f);
			left_verts[2].TextureCoordinate = new Vector2(0.25f, 0.75f);
			left_verts[3].TextureCoordinate = new Vector2(0.0f, 0.75f);

			center_verts[0].TextureCoordinate = new Vector2(0.75f, 0.25f);
			center_verts[1].TextureCoordinate = new Vector2(0.25f, 0.25f);
			center_verts[2].TextureCoordinate = new Vector2(0.75f, 0.75f);
			center_verts[3].TextureCoordinate = new Vector2(0.25f, 0.75f);

			right_verts[0].TextureCoordinate = new Vector2(1, 0.25f);
			right_verts[1].TextureCoordinate = new Vector2(0.75f, 0.25f);
			right_verts[2].TextureCoordinate = new Vector2(1, 0.75f);
			right_verts[3].TextureCoordinate = new Vector2(0.75f, 0.75f);

			//bottom uvs
			bot_left_verts[0].TextureCoordinate = new Vector2(0.25f, 0.75f);
			bot_left_verts[1].TextureCoordinate = new Vector2(0.0f, 0.75f);
			bot_left_verts[2].TextureCoordinate = new Vector2(0.25f, 1.0f);
			bot_left_verts[3].TextureCoordinate = new Vector2(0.0f, 1.0f);

			bot_mid_verts[0].TextureCoordinate = new Vector2(0.75f, 0.75f);
			bot_mid_verts[1].TextureCoordinate = new Vector2(0.25f, 0.75f);
			bot_mid_verts[2].TextureCoordinate = new Vector2(0.75f, 1.0f);
			bot_mid_verts[3].TextureCoordinate = new Vector2(0.25f, 1.0f);

			bot_right_verts[0].TextureCoordinate = new Vector2(1.0f, 0.75f);
			bot_right_verts[1].TextureCoordinate = new Vector2(0.75f, 0.75f);
			bot_right_verts[2].TextureCoordinate = new Vector2(1.0f, 1.0f);
			bot_right_verts[3].TextureCoordinate = new Vector2(0.75f, 1.0f);

			// ma moves the corner to the origin so scaling and rotation act about the panel's
			// top-left corner rather than its center, and mb moves it back.
			Matrix ma = Matrix.CreateTranslation(new Vector3(-corner_pos.X, -corner_pos.Y, 0));
			Matrix mb = Matrix.CreateTranslation(new Vector3(corner_pos.X, corner_pos.Y, 0));
			Matrix mc = Matrix.CreateRotationZ(m_rot.Get ());
			Matrix md = Matrix.CreateScale(inv_viewport);

			// XNA multiplies row vectors, so this product applies left to right: translate, scale,
			// rotate, translate back, divide by viewport. With size (200,100), scale 1, center
			// (640,360) and a 1280 by 720 viewport, top_left_verts[0] starts at (540.08, 410),
			// becomes (0.08, 0), then (16, 0), then (556, 410), and ends near (0.434, 0.569).
			Matrix mfinal = Matrix.Identity;
			mfinal *= ma;
			mfinal *= scale_matrix;
			mfinal *= mc;
			mfinal *= mb;
			mfinal *= md;

			// The effect must expose a Transform parameter; the vertices carry only the
			// untransformed corner-plus-offset positions.
			effect.Parameters ["Transform"].SetValue(mfinal);

			foreach (EffectPass pass in effect.CurrentTechnique.Passes) {

				// Applying the pass commits the Diffuse and Transform values set above, so both
				// must be set before this call.
				pass.Apply ();
				// Each array is a four-vertex strip of two triangles; every quad lists its corners
				// as right-top, left-top, right-bottom, left-bottom, giving all nine the same
				// winding, which the CullClockwise state tests.
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, top_left_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, top_mid_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, top_right_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, left_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, center_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, right_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, bot_left_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, bot_mid_verts, 0, 2);
				gd.DrawUserPrimitives (PrimitiveType.TriangleStrip, bot_right_verts, 0, 2);
			}
		}
	}
}
