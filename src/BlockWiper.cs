/*
 * Animates a 64 by 48 grid of cube blocks that slide in one row at a time from the right until
 * every row has settled. The constructor loads the cube model, gives each mesh part its own
 * configured effect copy, and fills a row-major list of per-block translations. Each Update call
 * advances a timer, moves to the next row when the current row's time slice runs out, and rewrites
 * the translations through SetBlockTransforms. Draw renders every block with those translations.
 * Update and Draw both stop once the last row is reached or Dispose has been called, so the caller
 * should poll IsDone to know when to drop the wiper.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
   public class BlockWiper
   {
      /// <summary>
      /// Builds the block grid, camera and render states; it takes no time argument, so the
      /// animation starts from the first Update call after construction.
      /// </summary>
      public BlockWiper( ref ContentManager content, ref GraphicsDeviceManager gd )
      {
         m_random = new Random();
         m_done = false;

         m_anim_mode = EAnimMode.HORIZONTAL;
         m_content = content;
         m_gfx = gd;

         m_fill_solid = new RasterizerState();
         m_fill_solid.CullMode = CullMode.None;
         m_fill_solid.FillMode = FillMode.Solid;

         m_stencil_solid = new DepthStencilState();
         m_stencil_solid.DepthBufferFunction = CompareFunction.LessEqual;

         m_width = 64;
         m_height = 48;

         // With integer division the camera sits at x = 32, y = -24 and z = 128, looking straight
         // down the z axis toward z = 1.001.
         Vector3 eye = new Vector3( m_width/2, -m_height/2, m_width*2 );
         Vector3 at = new Vector3( m_width/2, -m_height/2, 1.001f );

         m_camera = new Camera( eye, at );
         // The aspect ratio is fixed at 1.0, so the projection does not follow the back buffer's
         // shape.
         m_camera.Projection = Matrix.CreatePerspectiveFieldOfView( MathHelper.ToRadians( 60 ), 1.0f, 0.1f, 1000.0f );
         
         m_diffuse = content.Load<Texture2D>("titleface");
         m_normal = content.Load<Texture2D>("blockfaceN");
         m_white = content.Load<Texture2D>("white");

         m_cube = m_content.Load<Model>("dot");

         foreach( ModelMesh mesh in m_cube.Meshes )
         foreach( ModelMeshPart part in mesh.MeshParts )
         {
            // Cloning gives each mesh part its own effect instance, so the parameters set here and
            // the per-block values set in Draw do not change the shared effect asset loaded from
            // content.
            part.Effect = content.Load<Effect>("ubertitleblock").Clone();
            part.Effect.Parameters["Scale"].SetValue( new Vector4( 0.5f,0.5f,0.5f,1 ) );
            part.Effect.Parameters["Diffuse"].SetValue( m_diffuse );
            part.Effect.Parameters["Normal"].SetValue( m_normal );
            part.Effect.Parameters["AmbientColor"].SetValue( new Vector4( 0,0,0,1 ) );

            // XNA returns null for a parameter the shader does not declare, so these optional
            // parameters are set only when present.
            if( part.Effect.Parameters["ZWrite"] != null )
               part.Effect.Parameters["ZWrite"].SetValue( 1.0f );

            if( part.Effect.Parameters["Time"] != null )
               part.Effect.Parameters["Time"].SetValue( 0.0f );

            if( part.Effect.Parameters["EdgeMap"] != null )
               part.Effect.Parameters["EdgeMap"].SetValue( m_white );

            if( part.Effect.Parameters["WipeMap"] != null )
               part.Effect.Parameters["WipeMap"].SetValue( m_white );
         }

         m_transforms = new List<Matrix>( m_width*m_height );

         {
            m_anim_index = 0;

            for( int y = 0 ; y < m_height ; y++ )
            for( int x = 0 ; x < m_width ; x++ )
            {
               // Blocks are added row by row, so block (x, y) sits at index y * m_width + x, the
               // same order SetBlockTransforms and Draw rely on.
               Matrix tmat = Matrix.CreateTranslation( new Vector3( x,y,1 ) );            
               m_transforms.Add( tmat );
            }


            m_disposed = false;
            m_time = 0.0f;
            // The first row gets a very short slice: (0 + 1) / 48 * 0.2 ≈ 0.0042 seconds.
            m_tick = ((float)(m_anim_index+1) / (float)m_height) * 0.2f;
         }

         
      }

      /// <summary>
      /// Rewrites only the X translation of each block; the Y and Z values set by the constructor
      /// are kept.
      /// </summary>
      private void SetBlockTransforms( EAnimMode mode, bool next )
      {
         int i,k;
         switch( mode )
         {
            case EAnimMode.HORIZONTAL:
            for( k = 0 ; k < m_height ; k++ )
            {
               for( i = 0 ; i < m_width ; i++ )
               {
                  float s = (float)m_width;

                  Matrix tmat = m_transforms[(k*m_width)+i];
                  Vector3 pos = tmat.Translation;

                  // The active row slides from i + 64 down to i as m_time goes from 0 to m_tick;
                  // for example, column 10 halfway through its slice is at 10 + 64 - 32 = 42.
                  if( k == m_anim_index )
                  {
                     pos.X = ((float)i + s) - s*(m_time/m_tick);
                  }
                  else if( k < m_anim_index )
                  {
                     // Rows already passed stay at their final column position.
                     pos.X = (float)i;
                  }
                  else if( k > m_anim_index )
                  {
                     // Rows not yet reached are all parked at x = 64, one block width past the
                     // last column.
                     pos.X = (float)(m_width);
                  }

                  tmat.Translation = pos;
                  m_transforms[(k*m_width)+i] = tmat;
               }
            }
            break;
         
         }
      }

      public void Update( GameTime time )
      {
         // After the wipe finishes or Dispose is called, the grid is frozen and no more time is
         // accumulated.
         if( m_disposed || m_done )
            return;

         m_time += (float)time.ElapsedGameTime.TotalSeconds;
         if( m_time >= m_tick )
         {
            // Subtracting whole slices keeps the overshoot, so the next row starts partway along;
            // even when several slices have elapsed, the row index still advances by only one per
            // call.
            while( m_time >= m_tick )
            {
               m_time -= m_tick;
            }


            m_anim_index++;
            // Later rows get longer slices: row 1 gets 17 / 48 * 0.2 ≈ 0.071 seconds and row 47
            // gets 63 / 48 * 0.2 ≈ 0.26 seconds.
            m_tick = ((float)(m_anim_index+16) / (float)m_height) * 0.2f;


            switch( m_anim_mode )
            {
               case EAnimMode.HORIZONTAL:
               // When the index reaches 48, every row counts as passed, and the done flag stops
               // further Update and Draw calls.
               if( m_anim_index == m_height )
               {
                  m_done = true;
               }
               break;
               case EAnimMode.VERTICAL:
               // The vertical case ends when the index reaches the grid width of 64 instead of its
               // height.
               if( m_anim_index == m_width )
               {
                  m_done = true;
               }
               break;
            }

         }

         SetBlockTransforms( m_anim_mode, false );
      }

      public bool IsDone()
      {
         return m_done;
      }

      /// <summary>
      /// Only sets a flag that makes Update and Draw return early; the loaded content and render
      /// states are left alone.
      /// </summary>
      public void Dispose()
      {
         m_disposed = true;
      }

      private enum EAnimMode
      {
         HORIZONTAL = 0,
         VERTICAL,
         MODE_COUNT
      }

      public void Draw()
      {
         if( m_disposed || m_done )
            return;

         // Opaque blending with LessEqual depth testing and no culling is set before every draw,
         // because other drawing may have changed the device state.
         m_gfx.GraphicsDevice.BlendState = BlendState.Opaque;
         m_gfx.GraphicsDevice.DepthStencilState = m_stencil_solid;
         m_gfx.GraphicsDevice.RasterizerState = m_fill_solid;

         int i = 0;
         int j = m_height-1;
         foreach( ModelMesh mesh in m_cube.Meshes )
         foreach( Effect effect in mesh.Effects )
         {
            for( int k = 0 ; k < m_width*m_height ; k++ )
            {
               // Each block is drawn separately, with its world translation combined with the
               // camera's view-projection, so one frame issues 3072 draws for each effect.
               effect.Parameters["Transform"].SetValue( m_transforms[k] * m_camera.ViewProjection );
               Matrix c = (m_camera.View * m_transforms[k]);
               // The light position is the translation of View times the block's translation.
               effect.Parameters["LightPosition"].SetValue( c.Translation );
               effect.Parameters["DiffuseColor"].SetValue( new Vector4(0.2f,0.2f,0.2f,1) );
               foreach( EffectPass pass in effect.CurrentTechnique.Passes )
               {
                  pass.Apply();
                  mesh.Draw();
               }

               i++;
               if( i == m_width )
               {
                  i = 0;
                  j--;
               }
            }
         }


         
      }

      private Random m_random;

      private ContentManager m_content;
      private GraphicsDeviceManager m_gfx;

      private Model m_cube;
      /// <summary>
      /// Holds m_width * m_height translations in row-major order and is rewritten in place every
      /// Update.
      /// </summary>
      private List<Matrix> m_transforms;

      private EAnimMode m_anim_mode;

      private Texture2D m_diffuse,m_normal,m_white;

      private RasterizerState m_fill_solid;
      private DepthStencilState m_stencil_solid;
      private Camera m_camera;
      private bool m_done;
      /// <summary>
      /// Time spent in the current row's slice; after a row advance it is always below m_tick.
      /// </summary>
      private float m_time;
      private bool m_disposed;
      /// <summary>
      /// m_anim_index is the row currently sliding in, counting from 0 up to m_height.
      /// </summary>
      private int m_width,m_height,m_anim_index;
      /// <summary>
      /// Length in seconds of the current row's slide, recomputed from m_anim_index each time a row
      /// advances.
      /// </summary>
      private float m_tick;
   }
}
