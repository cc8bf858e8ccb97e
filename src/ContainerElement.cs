/*
 * Holds a screen element's animated position, size, scale, origin, rotation, colour and depth,
 * plus a list of child elements. Each property is an animation parameter that Update advances by
 * one frame step. ApplyPosDiff shifts the whole element without disturbing a move that is already
 * in progress.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
   public class ContainerElement : ScreenElement
   {
      public int GetWidth()
      {
         // The animated size is truncated to whole pixels.
         return (int)m_dims.Get().X;
      }

      public int GetHeight()
      {
         return (int)m_dims.Get().Y;
      }

      public void SetParent( ScreenElementMgr mgr )
      {
         m_mgr = mgr;
      }

      public ContainerElement( string id, Vector2 pos, Vector2 scale, Vector2 origin, float rot, Color color, Rectangle src_scissor, float depth )
      {
         m_brightness = new FloatAnimParam(1.0f);
         m_id = id;
         m_pos = new Vector2AnimParam( pos );
         // The starting size is taken from the scissor rectangle's width and height, not from the
         // scale.
         m_dims = new Vector2AnimParam( new Vector2(src_scissor.Width,src_scissor.Height) );
         m_scale = new Vector2AnimParam( scale );
         m_origin = new Vector2AnimParam( origin );
         m_rot = new FloatAnimParam( rot );
         m_color = new ColorAnimParam( color );
         m_src_scissor = src_scissor;
         m_depth = new FloatAnimParam( depth );
         m_elements = new List<ScreenElement>(16);
      }

      public override void Update( GameTime time )
      {
         // Each animated property is stepped with the same frame time, so properties started
         // together finish together.
         m_pos.Update( time );
         m_scale.Update( time );
         m_dims.Update( time );
         m_origin.Update( time );
         m_rot.Update( time );
         m_color.Update( time );
         m_depth.Update( time );
      }

      /// <summary>
      /// Adds the offset to both the current value and the target, so an ongoing position animation
      /// keeps its remaining travel, just moved by the offset.
      /// </summary>
      public void ApplyPosDiff( Vector2 diff )
      {
         m_pos.SetCurr( m_pos.Get() + diff );
         m_pos.SetDest( m_pos.GetDest() + diff );
      }

      public void Draw( GraphicsDevice gd, SpriteBatch batch, Effect effect )
      {
         foreach( ScreenElement element in m_elements )
         {
            switch( element.GetElementType() )
            {
               case ScreenElement.EElementType.CONTAINER_ELEMENT: break;
               case ScreenElement.EElementType.SPRITE_ELEMENT: break;
               case ScreenElement.EElementType.TEXT_ELEMENT: break;
            }
         }

      }

      

      private ScreenElementMgr m_mgr;
      private List<ScreenElement> m_elements;
   }
}
