/*
 * Names the textures and shaders used to draw the well's walls, bottom, wireframe, edges and
 * blocks, plus a flag for uniform walls. The constructor assigns each argument to the field of the
 * same name.
 */
using Microsoft.Xna.Framework;

namespace EvmeRo
{
   public struct SWellLayout
   {
      public SWellLayout( string wall_tex, string bottom_tex, string wire_tex, string edge_tex, string block_shader, string wall_shader, bool uniform_wall )
      {
         m_wall_tex = wall_tex;
         m_bottom_tex = bottom_tex;
         m_wire_tex = wire_tex;
         m_edge_tex = edge_tex;
         m_block_shader = block_shader;
         m_wall_shader = wall_shader;
         m_uniform_wall = uniform_wall;
      }

      public string m_wall_tex,m_bottom_tex;
      public string m_wire_tex,m_edge_tex;
      public string m_block_shader;
      public string m_wall_shader;
      public bool m_uniform_wall;
   }
}
