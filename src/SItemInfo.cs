/*
 * Gives the position, scale and colour for one drawn HUD piece.
 */
using Microsoft.Xna.Framework;

namespace EvmeRo
{
   public struct SItemInfo
   {
      public SItemInfo( Vector2 pos, Vector2 scale, Color color )
      {
         m_pos = pos;
         m_scale = scale;
         m_color = color;
      }

      public Vector2 m_pos,m_scale;
      public Color m_color;
   }
}
