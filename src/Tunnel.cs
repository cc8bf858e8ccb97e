using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
	// a moving tunnel for the TUNNEL theme: a full-target quad drawn with the "tunnel" effect,
	// scrolled by the time scale and tinted by the diffuse colour
	public class Tunnel
	{
		private SpriteElement m_sprite;
		private Effect m_effect;
		
		public void SetDiffuseColor(Vector4 color)
		{
			m_sprite.SetFXParam(new SpriteElement.SSpriteFXParam("DiffuseColor", SpriteElement.ESpriteFXParamType.FLOAT4, color));
		}
		
		// constructor
		public Tunnel(ref ContentManager content, float time_scale)
		{
			m_effect = content.Load<Effect>("tunnel");
			// The scale divides the 1280x720 target by 32, giving 40 x 22.5. A 32x32 texture at
			// that scale covers the whole target.
			m_sprite = new SpriteElement(content, "tunnel", content.Load<Texture2D>("white"), new Vector2(0), new Vector2(1280, 720) / new Vector2(32, 32), new Vector2(0), 0.0f, new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 1.0f);
			m_sprite.SetEffect(m_effect);
			m_sprite.SetTimeScale(time_scale);
			m_sprite.AddFXParam(new SpriteElement.SSpriteFXParam("DiffuseColor", SpriteElement.ESpriteFXParamType.FLOAT4, Vector4.One));
		}
		
		public void Update(GameTime time)
		{
			m_sprite.Update(time);
		}
		
		public void Draw(GraphicsDevice gd)
		{
			// With depth off and no culling, the quad draws over whatever is already there,
			// whatever its winding.
			gd.DepthStencilState = DepthStencilState.None;
			gd.RasterizerState = RasterizerState.CullNone;
			m_sprite.Draw(gd, null, m_effect);
		}
	}	
}
