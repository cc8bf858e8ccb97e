/*
 * Draws a textured model spinning about its Z axis in front of a full-screen sky sprite, with the
 * spin driven by elapsed game time. The constructor loads the ground texture, sky sprite and
 * model, and gives each mesh part its own copy of the "dirt" effect. Update advances the angle,
 * then rebuilds the rotation matrix and light position. Draw reads those values, so Update must
 * run before the first Draw and Draw must not run after Dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EvmeRo
{
	public class CylinderScroller
	{
		private ContentManager m_content;
		
		private Camera m_camera;
		
		private Model m_model;
		
		private Matrix m_transform;
		private Vector3 m_cam_position;
		
		private SpriteElement m_sky;
		private Effect m_sprite_effect;
	
		private Texture2D m_diffuse;
		private Vector4 m_diffuse_color;
		
		private bool m_disposed;
	
		/// <summary>
		/// Model spin in radians; Update subtracts 2π whenever it exceeds 2π, so 6.5 becomes about
		/// 0.217.
		/// </summary>
		private float m_angle;
		
		private Vector3 m_light_pos;
		
		/// <summary>
		/// Radians added per second of game time.
		/// </summary>
		private float m_time_scale;
		
		public void SetDiffuseColor(Vector4 color)
		{
			m_diffuse_color = color;
		}
		
		public bool Disposed() { return m_disposed; }
		public void Dispose()
		{
			m_model = null;
			m_disposed = true;
		}
		
		// constructor
		public CylinderScroller(ref ContentManager content, float time_scale)
		{
			m_angle = 0;
			m_time_scale = time_scale;
			
			m_disposed = false;
			
			m_content = content;

			// create camera and projection
			m_cam_position = new Vector3(150, -150, 1.5f * (256 - 32));
			
			// Both camera points sit at y = -150 and z = 1.5 * 224 = 336, so the view runs along
			// the X axis toward the origin.
			m_camera = new Camera(m_cam_position, new Vector3(0, -150, 1.5f * (256 - 32) + 0.01f));		
			
			m_camera.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), 1.0f, 0.01f, 10000);
		
			// load diffuse
			m_diffuse = m_content.Load<Texture2D>("desert_dirt_tex");
			
			// load sky
			m_sprite_effect = m_content.Load<Effect>("sprite");
			// Scale of 1280/256 by 720/256 gives 5 by 2.8125.
			m_sky = new SpriteElement(m_content, "sky", m_content.Load<Texture2D>("desert_sky"), new Vector2(0), new Vector2(1280, 720) / new Vector2(256, 256), new Vector2(0), 0.0f, new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 1.0f);
			
			// load model
			m_model = content.Load<Model>("desert1a");
			
			// rotating by 90, because it needs to be rotated.
			m_model.Root.Transform = Matrix.CreateRotationZ(MathHelper.ToRadians(90.0f));		
			
			foreach(ModelMesh mesh in m_model.Meshes)
			{
				foreach(ModelMeshPart part in mesh.MeshParts)
				{
					// Each part gets its own clone, so setting parameters on one part's effect
					// does not change another's.
					part.Effect = content.Load<Effect>("dirt").Clone();
				}
			}		
		}
		
		public void Update(GameTime time)
		{
			// update angle
			m_angle += (float)time.ElapsedGameTime.TotalSeconds * m_time_scale;
			
			while(m_angle > 2 * MathHelper.Pi)
			{
				m_angle -= 2 * MathHelper.Pi;
			}
			
			// update transform
			m_transform = Matrix.CreateRotationZ(m_angle);

			// light position
			m_light_pos = new Vector3(400.0f, 0, 1.5f * (256 - 32));
		}
		
		public void Draw(GraphicsDevice gd)
		{
			// draw sky
			gd.BlendState = BlendState.Opaque;
			// The sky tests depth but does not write it, so the model drawn afterwards is not
			// hidden behind it.
			gd.DepthStencilState = DepthStencilState.DepthRead;
			gd.RasterizerState = RasterizerState.CullNone;
		
			m_sky.Draw(gd, null, m_sprite_effect);
			
			// draw cylinder
			gd.RasterizerState = RasterizerState.CullNone;
			gd.DepthStencilState = DepthStencilState.Default;
			
			// loop through xmesh and set transform
			foreach(ModelMesh mesh in m_model.Meshes)
			{
				foreach(Effect effect in mesh.Effects)
				{
					// set effect params
					effect.Parameters["Scale"].SetValue(new Vector4(1, 1, 4, 1));	
					effect.Parameters["Diffuse"].SetValue(m_diffuse);							
					// XNA multiplies row vectors, so the rotation is applied before view and
					// projection.
					effect.Parameters["Transform"].SetValue(m_transform * m_camera.ViewProjection);
					effect.Parameters["matWorldView"].SetValue(m_camera.View);
					effect.Parameters["matView"].SetValue(m_transform * m_camera.View);
					effect.Parameters["LightPosition"].SetValue(m_light_pos);
					effect.Parameters["DiffuseColor"].SetValue(m_diffuse_color);
					effect.Parameters["AmbientColor"].SetValue(new Vector4(0.2f, 0.2f, 0.2f, 1.0f));
					
					foreach(EffectPass pass in effect.CurrentTechnique.Passes)
					{
						pass.Apply();		
						// The whole mesh is drawn once for every pass of every effect.
						mesh.Draw();
					}
				}
			}	
		}
	}	
}
