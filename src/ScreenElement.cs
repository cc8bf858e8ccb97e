/*
 * Base for 2D screen elements whose visual properties (position, depth, size, scale, tiling,
 * origin, rotation, colour, brightness) each live in an animation parameter object rather than a
 * plain value. Getters return the parameter's current value. The plain setters change the current
 * value inside the existing parameter, while the Anim setters replace the parameter object itself;
 * their callback overloads also attach a completion callback and tag it with the element's id.
 * Update and Draw are empty hooks, and the scissor and sprite effects are kept as plain values.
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
	public class ScreenElement
	{
		/// <summary>
		/// Enum values start at zero, so an element whose m_type was never assigned reads as
		/// SCREEN_ELEMENT.
		/// </summary>
		public enum EElementType
		{
			SCREEN_ELEMENT = 0,
			CONTAINER_ELEMENT,
			SPRITE_ELEMENT,
			TEXT_ELEMENT,
		}
		// each element has a unique ID, used for adding, removing and animating
		protected string m_id;

		// parameters that define this screen element
		protected Vector2AnimParam m_pos;
		protected FloatAnimParam m_depth;
		protected Vector2AnimParam m_dims;
		protected Vector2AnimParam m_scale;
		protected Vector2AnimParam m_tile;
		protected Vector2AnimParam m_origin;
		protected FloatAnimParam m_rot;
		protected ColorAnimParam m_color;
		/// <summary>
		/// Source rectangle in pixels; the default constructor covers a 1280 by 720 area.
		/// </summary>
		protected Rectangle m_src_scissor; // scissor in source image
		protected SpriteEffects m_effects;


		protected bool m_visible;

		protected EElementType m_type;

		protected FloatAnimParam m_brightness;

		public virtual string GetID()
		{
			return m_id;
		}

		public virtual void Update(GameTime time) { }
		public virtual void Draw(GraphicsDevice gd, SpriteBatch batch, Effect effect) { }

		/// <summary>
		/// Defaults: id "null", all vector and float parameters zero, colour transparent black, no
		/// sprite effects.
		/// </summary>
		public ScreenElement()
		{
			m_id = "null";
			m_pos = new Vector2AnimParam(new Vector2(0.0f));
			m_depth = new FloatAnimParam(0.0f);
			m_dims = new Vector2AnimParam(new Vector2(0.0f));
			m_scale = new Vector2AnimParam(new Vector2(0.0f));
			m_tile = new Vector2AnimParam(new Vector2(0.0f));
			m_origin = new Vector2AnimParam(new Vector2(0.0f));
			m_rot = new FloatAnimParam(0.0f);
			m_color = new ColorAnimParam(new Color(0, 0, 0, 0));
			m_src_scissor = new Rectangle(0, 0, 1280, 720);
			m_effects = SpriteEffects.None;
		}
		
		/// <summary>
		/// Wraps each argument in a fresh animation parameter; scissor and sprite effects are
		/// stored as plain values.
		/// </summary>
		public ScreenElement(string id, Vector2 pos, Vector2 dims, Vector2 tile,
			Vector2 scale, Vector2 origin, float rot, Color color, Rectangle scissor,
				SpriteEffects seffects, float depth)
		{
			m_id = id;
			m_pos = new Vector2AnimParam(pos);
			m_depth = new FloatAnimParam(depth);
			m_dims = new Vector2AnimParam(dims);
			m_scale = new Vector2AnimParam(scale);
			m_tile = new Vector2AnimParam(tile);
			m_origin = new Vector2AnimParam(origin);
			m_rot = new FloatAnimParam(rot);
			m_color = new ColorAnimParam(color);
			m_src_scissor = scissor;
			m_effects = seffects;
		}
		
		public EElementType GetElementType() {return m_type;}
		public float GetBrightness() {return m_brightness.Get();}
		public void SetBrightness(float bright) { m_brightness.SetCurr(bright); }

		public Vector2 GetPosition() { return m_pos.Get(); }
		/// <summary>
		/// Returns the position parameter so callers can check or override a running position
		/// animation, as MenuItem does before starting a new slide.
		/// </summary>
		public Vector2AnimParam GetPositionAnim() { return m_pos; }
		public Vector2 GetScale() { return m_scale.Get(); }
		public Vector2 GetOrigin() { return m_origin.Get(); }
		public float GetRotation() { return m_rot.Get(); }
		public Color GetColor() { return m_color.Get(); }
		public Rectangle GetScissor() { return m_src_scissor; }
		public SpriteEffects GetEffects() { return m_effects; }
		public float GetDepth() { return m_depth.Get(); }
		public Vector2 GetTile() { return m_tile.Get(); }

		/// <summary>
		/// These setters change only the current value inside the existing parameter; the Anim
		/// setters below swap in a new parameter, discarding the old one along with any callback it
		/// carried.
		/// </summary>
		public void SetPosition(Vector2 pos){   m_pos.SetCurr(pos); }
		public void SetScale(Vector2 scale) { m_scale.SetCurr(scale); }
		public void SetOrigin(Vector2 origin) { m_origin.SetCurr(origin); }
		public void SetRotation(float rot) { m_rot.SetCurr(rot); }
		public void SetColor(Color color) { m_color.SetCurr(color); }
		public void SetScissor(Rectangle scissor) { m_src_scissor = scissor; }
		public void SetEffects(SpriteEffects effects) { m_effects = effects; }
		public void SetDepth(float depth) { m_depth.SetCurr(depth); }
		public void SetTile(Vector2 tile) { m_tile.SetCurr(tile); }
		public void SetPositionAnim(Vector2AnimParam pos){ m_pos = pos; }
		public void SetScaleAnim(Vector2AnimParam scale) { m_scale = scale; }
		public void SetOriginAnim(Vector2AnimParam origin) { m_origin = origin; }
		public void SetRotationAnim(FloatAnimParam rot) { m_rot = rot; }
		public void SetColorAnim(ColorAnimParam color) { m_color = color; }
		public void SetDepthAnim(FloatAnimParam depth) { m_depth = depth; }
		public void SetTileAnim(Vector2AnimParam tile) { m_tile = tile; }

		// the same as above, but sets a callback in the anim param
		// should only call this if you're an animation
		public void SetPositionAnim(Vector2AnimParam pos, ScreenAnimCallback callback)
		{
			// SetParent receives m_id, so the element's id should be set before any of these
			// overloads are called.
			m_pos = pos;
			m_pos.SetDoneCallback(callback);
			m_pos.SetParent(m_id);
		}
		public void SetScaleAnim(Vector2AnimParam scale, ScreenAnimCallback callback)
		{
			m_scale = scale;
			m_scale.SetDoneCallback(callback);
			m_scale.SetParent(m_id);
		}
		public void SetOriginAnim(Vector2AnimParam origin, ScreenAnimCallback callback)
		{
			m_origin = origin;
			m_origin.SetDoneCallback(callback);
			m_origin.SetParent(m_id);
		}
		public void SetRotationAnim(FloatAnimParam rot, ScreenAnimCallback callback)
		{
			m_rot = rot;
			m_rot.SetDoneCallback(callback);
			m_rot.SetParent(m_id);
		}
		public void SetColorAnim(ColorAnimParam color, ScreenAnimCallback callback)
		{
			m_color = color;
			m_color.SetDoneCallback(callback);
			m_color.SetParent(m_id);
		}
		public void SetDepthAnim(FloatAnimParam depth, ScreenAnimCallback callback)
		{
			m_depth = depth;
			m_depth.SetDoneCallback(callback);
			m_depth.SetParent(m_id);
		}
		public void SetTileAnim(Vector2AnimParam tile, ScreenAnimCallback callback)
		{
			m_tile = tile;
			m_tile.SetDoneCallback(callback);
			m_tile.SetParent(m_id);
		}
	}
}
