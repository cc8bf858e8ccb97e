/*
 * Holds the player's visual and infinite-mode settings. There is a table of block tint choices and
 * a table of block face texture choices, each with the index of the selected entry. There are also
 * plain integer settings for infinite mode (well width, height and depth, piece set, theme, HUD)
 * with a drop rate and weighted flag. Getters return the selected table entry, and the name
 * getters turn the infinite-mode indices into display labels. The setters store values without any
 * range checks, so the caller must keep indices inside the table sizes.
 */
using Microsoft.Xna.Framework;

namespace EvmeRo
{
   public class OptionsData
   {
      public OptionsData()
      {
         // The array length comes from the enum's trailing count member (11 tints), so a new tint
         // must be added before BLOCK_TINT_COUNT and given a slot here.
         m_block_tints = new SBlockTintOption[(int)EBlockTint.BLOCK_TINT_COUNT];
         // The first two slots are filled by literal index rather than by enum value; GetBlockTint
         // reads the array slot, so the slot position, not the m_option field, decides what an
         // index selects.
         m_block_tints[0] =   new SBlockTintOption( EBlockTint.RAINBOW, "bpal_rainbow",   Color.White, "Rainbow" );
         m_block_tints[1] =     new SBlockTintOption( EBlockTint.PIECE, "white",   Color.White, "Per-Piece" );
         m_block_tints[(int)EBlockTint.DEPTH] =     new SBlockTintOption( EBlockTint.DEPTH, "bpal_depth",   Color.White, "Grayscale" );
         m_block_tints[(int)EBlockTint.WHITE] =     new SBlockTintOption( EBlockTint.WHITE, "white",   Color.White, "White" );
         // Non-white tints use the plain white texture and carry their colour in the tint value
         // instead.
         m_block_tints[(int)EBlockTint.BLACK] =     new SBlockTintOption( EBlockTint.BLACK, "white",   new Color(32,32,32,255), "Black" );
         m_block_tints[(int)EBlockTint.RED] =       new SBlockTintOption( EBlockTint.RED, "white",     new Color(192,0,0,255), "Red" );
         m_block_tints[(int)EBlockTint.ORANGE] =    new SBlockTintOption( EBlockTint.ORANGE, "white",  new Color(255,192,182,255), "Orange" );
         m_block_tints[(int)EBlockTint.YELLOW] =    new SBlockTintOption( EBlockTint.YELLOW, "white",  new Color(255,255,0,255), "Yellow" );
         m_block_tints[(int)EBlockTint.GREEN] =     new SBlockTintOption( EBlockTint.GREEN, "white",   new Color(0,255,0,255), "Green" );
         m_block_tints[(int)EBlockTint.BLUE] =      new SBlockTintOption( EBlockTint.BLUE, "white",    new Color(0,0,255,255), "Blue" );
         m_block_tints[(int)EBlockTint.PURPLE] =    new SBlockTintOption( EBlockTint.PURPLE, "white",  new Color(192,0,192,255), "Purple" );
         m_selected_block_tint = 0;

         // Every one of the 7 texture slots is assigned below; a slot left out would hold a
         // default struct with null names.
         m_block_textures = new SBlockTextureOption[(int)EBlockTexture.BLOCK_TEXTURE_COUNT];
         m_block_textures[(int)EBlockTexture.STRIPY2] = new SBlockTextureOption( EBlockTexture.STRIPY2, "gb_ms_blockface_shdw", "white", "Stripy" );
         m_block_textures[(int)EBlockTexture.STONY] = new SBlockTextureOption( EBlockTexture.STONY, "Box_diffuse04_shdw", "white", "Stony" );
         m_block_textures[(int)EBlockTexture.SHINY] = new SBlockTextureOption( EBlockTexture.SHINY, "Box_diffuse03_shdw", "white", "Shiny" );
         m_block_textures[(int)EBlockTexture.STRIPY] = new SBlockTextureOption( EBlockTexture.STRIPY, "Box_diffuse02_shdw", "white", "Stripier" );
         m_block_textures[(int)EBlockTexture.SHADOWY] = new SBlockTextureOption( EBlockTexture.SHADOWY, "Box_diffuse01_shdw", "white", "Shadowy" );
         // Only these last two entries have their own normal map names; the others use the white
         // texture in the normal slot.
         m_block_textures[(int)EBlockTexture.AWESOME] = new SBlockTextureOption( EBlockTexture.AWESOME, "blockface_new_brushed", "blockface_new_brushedN", "Super" );
         m_block_textures[(int)EBlockTexture.CLASSIC] = new SBlockTextureOption( EBlockTexture.CLASSIC, "blockface", "blockfaceN", "Duper" );
         m_selected_block_texture = (int)EBlockTexture.STRIPY2;

         // Infinite-mode defaults: a 4 by 4 well, 16 deep, with a drop rate of 2.0. m_inf_weighted
         // and m_infinite start false by C# default.
         m_inf_width = 4;
         m_inf_height = 4;
         m_inf_depth = 16;
         
         m_inf_set = 0;
         m_inf_theme = 0;
         m_inf_hud = 0;
         m_inf_drop_rate = 2.0f;
      }

      public void SetInfinite( bool infinite )
      {
         m_infinite = infinite;
      }

      public bool GetInfinite()
      {
         return m_infinite;
      }

      public int GetInfWidth() { return m_inf_width; }
      public int GetInfHeight() { return m_inf_height; }
      public int GetInfDepth() { return m_inf_depth; }
      public int GetInfSet() { return m_inf_set; }
      public int GetInfTheme() { return m_inf_theme; }
      public int GetInfHud() { return m_inf_hud; }
      
      public float GetInfDropRate() { return m_inf_drop_rate; }

      public bool GetInfWeighted() { return m_inf_weighted; }

      public string GetInfSetName()
      {
         // Indices 0 through 4 have labels; any other value stored through SetInfSet gives
         // "Invalid" instead of throwing.
         switch( m_inf_set )
         {
         case 0: return "Easy";
         case 1: return "Medium";
         case 2: return "Complex";
         case 3: return "Extended";
         case 4: return "Insane";
         }
         return "Invalid";
      }

      public string GetInfThemeName()
      {
         // Themes use indices 0 through 5, one more than the set and HUD lists.
         switch( m_inf_theme )
         {
         case 0: return "Normal";
         case 1: return "Tunnel";
         case 2: return "Glasses";
         case 3: return "Underwater";
         case 4: return "Radioactive";
         case 5: return "Desert";
         }
         return "Invalid";
      }

      public string GetInfHudName()
      {
         // HUD styles use indices 0 through 4.
         switch( m_inf_hud )
         {
         case 0: return "MS-02";
         case 1: return "Qbiq";
         case 2: return "Level 3";
         case 3: return "Brushed Metal";
         case 4: return "Underwater";
         }
         return "Invalid";
      }

      public void SetInfWidth( int value ) { m_inf_width = value; }
      public void SetInfHeight( int value ) { m_inf_height = value; }
      public void SetInfDepth( int value ) { m_inf_depth = value; }
      /// <summary>
      /// No range check here; an out-of-range value only shows up as "Invalid" from the name
      /// getter.
      /// </summary>
      public void SetInfSet( int value ) { m_inf_set = value; }
      public void SetInfTheme( int value ) { m_inf_theme = value; }
      public void SetInfHud( int value ) { m_inf_hud = value; }
      public void SetInfDropRate( float value ) { m_inf_drop_rate = value; }
      public void SetInfWeighted( bool weighted ) { m_inf_weighted = weighted; }

      public struct SBlockTextureOption
      {
        public EBlockTexture m_option;
        public string m_texture_name;
        public string m_normal_name;
        public string m_visible_name;
        /// <summary>
        /// Stores the texture's asset name, its normal map name, and the name shown to the player.
        /// </summary>
        public SBlockTextureOption( EBlockTexture option, string texname, string nrmname, string vizname ) { m_option = option; m_texture_name = texname; m_normal_name = nrmname; m_visible_name = vizname; }
      }

      public struct SBlockTintOption
      {
        public EBlockTint m_option;
        public string m_texture_name;
        public Color m_tint;
        public string m_visible_name;
        /// <summary>
        /// The tint colour is paired with a texture name, so a palette texture and a flat colour
        /// can both be described by the same struct.
        /// </summary>
        public SBlockTintOption( EBlockTint option, string texname, Color tint, string vizname ) { m_option = option; m_texture_name = texname; m_tint = tint; m_visible_name = vizname; }
      }

      /// <summary>
      /// These return the enum counts, 7 and 11, which match the array lengths.
      /// </summary>
      public int GetNumBlockTextures() { return (int)EBlockTexture.BLOCK_TEXTURE_COUNT; }
      public int GetNumBlockTints() { return (int)EBlockTint.BLOCK_TINT_COUNT; }
      /// <summary>
      /// An index outside 0 to 6 is accepted here, but GetBlockTexture will then throw
      /// IndexOutOfRangeException.
      /// </summary>
      public void SetBlockTexture( int index ) { m_selected_block_texture = index; } 
      public void SetBlockTint( int index ) { m_selected_block_tint = index; }

      public int GetBlockTextureIndex() { return m_selected_block_texture; }
      public int GetBlockTintIndex() { return m_selected_block_tint; }

      /// <summary>
      /// Returns a copy of the struct, so changing its fields does not change the stored table.
      /// </summary>
      public SBlockTextureOption GetBlockTexture() { return m_block_textures[m_selected_block_texture]; }
      public SBlockTintOption GetBlockTint() { return m_block_tints[m_selected_block_tint]; }

      private SBlockTintOption[] m_block_tints;
      private int m_selected_block_tint;

      private SBlockTextureOption[] m_block_textures;
      private int m_selected_block_texture;

      public enum EBlockTexture
      {
         STRIPY2 = 0,
         STONY,
         SHINY,
         STRIPY,
         SHADOWY,
         AWESOME,
         CLASSIC,
         /// <summary>
         /// Used as the array length, so it must stay the last member.
         /// </summary>
         BLOCK_TEXTURE_COUNT,
      }

      public enum EBlockTint
      {
         PIECE = 0,
         RAINBOW,
         DEPTH,
         WHITE,
         BLACK,
         RED,
         ORANGE,
         YELLOW,
         GREEN,
         BLUE,
         PURPLE,
         /// <summary>
         /// Same as BLOCK_TEXTURE_COUNT: this sentinel sizes the tint table and must stay last.
         /// </summary>
         BLOCK_TINT_COUNT 
      }
      
      private int m_inf_width,m_inf_height,m_inf_depth;
      private int m_inf_set,m_inf_theme,m_inf_hud;
      private float m_inf_drop_rate;
      private bool m_inf_weighted;
      private bool m_infinite;
   }
}
