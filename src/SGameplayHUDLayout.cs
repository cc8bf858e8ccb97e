/*
 * Groups one complete gameplay HUD style into a single value: where each HUD item goes, which HUD
 * texture to use, how the well is drawn, the well's alpha, the preferred block texture and the
 * piece shader. The constructor copies every argument into its matching public field.
 */
using Microsoft.Xna.Framework;
using EvmeRo;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
   public struct SGameplayHUDLayout
   {
      /// <summary>
      /// As a struct constructor, it must assign every field before it returns.
      /// </summary>
      public SGameplayHUDLayout( SHudItem stage, SHudItem set, SHudItem slab, SHudItem sscore,
         SHudItem tscore, SHudItem next, SHudItem mini_well, SHudItem well, string hudtex, SWellLayout well_layout, float well_alpha, OptionsData.EBlockTexture preferred_block_tex, string piece_shader )
      {
         m_stage = stage;
         m_set = set;
         m_slab = slab;
         m_sscore = sscore;
         m_tscore = tscore;
         m_next = next;
         m_mini_well = mini_well;
         // The nested SHudItem and SWellLayout values are structs, so they are copied in rather
         // than shared; the strings inside them are still shared references.
         m_well = well;
         m_hudtex = hudtex;
         m_well_layout = well_layout;
         m_well_alpha = well_alpha;
         m_preferred_block_tex = preferred_block_tex;
         m_piece_shader = piece_shader;
      }

      public OptionsData.EBlockTexture m_preferred_block_tex;
      public SHudItem m_stage;
      public SHudItem m_set;
      public SHudItem m_slab;
      public SHudItem m_sscore;
      public SHudItem m_tscore;
      public SHudItem m_next;
      public SHudItem m_mini_well;
      public SHudItem m_well;
      public string m_hudtex;
      public string m_piece_shader;
      public SWellLayout m_well_layout;
      public float m_well_alpha;
   }
}
