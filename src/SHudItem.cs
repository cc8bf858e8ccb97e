/*
 * Describes one HUD item: its font and label font, plus position, scale and colour for its
 * background, its main content, and an optional description background and text. Its constructor
 * takes the font first but stores it last.
 */
using Microsoft.Xna.Framework;

namespace EvmeRo
{
   public struct SHudItem
   {
      public SHudItem( string font, SItemInfo bg, SItemInfo item, bool use_desc, string label_font, SItemInfo desc_bg, SItemInfo desc_text )
      {
         m_bg = bg;
         m_item = item;
         m_use_desc = use_desc;
         m_desc_bg = desc_bg;
         m_desc_text = desc_text;
         m_font = font;
         m_label_font = label_font;
      }

      public SItemInfo m_bg;
      public SItemInfo m_item;

      public bool m_use_desc;
      public SItemInfo m_desc_bg;
      public SItemInfo m_desc_text;

      public string m_font,m_label_font;
   }
}
