/*
 * Holds level progression data: for each set, the piece types it allows (read from an XML content
 * file), five fixed HUD layouts and a twelve-entry stage table. The constructor parses the XML
 * with a small state machine, then builds the layouts and the stage table. SelectStage copies one
 * stage's values into the current fields. The getters return those fields in normal play, or the
 * OptionsData infinite-mode values when infinite mode is on. DropTick counts dropped slabs and
 * advances the stage, firing the LevelDone and GameDone callbacks; GameDone is invoked without a
 * null check, so it must be set before a stage or level limit is reached.
 */
namespace EvmeRo {
  using System;
  using System.Collections.Generic;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Content;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Storage;
  using Microsoft.Xna.Framework.GamerServices;
  using System.Xml;
  using System.IO;

  public class LevelData {
    /// <summary>
    /// Visual theme of the well. EFFECT_COUNT follows the eight named themes and is used by the
    /// constructor as a starting value that no stage entry uses.
    /// </summary>
    public enum EWellEffect {
      NORMAL,
      TUNNEL,
      BLUR,
      UNDERWATER,
      RADIOACTIVE,
      DESERT,
      RETRO,
      SNOW,
      EFFECT_COUNT
    };

    /// <summary>
    /// One row of the stage table: which piece set to use, well width, height and depth, slabs
    /// needed to clear the stage, drop rate, theme, immobile flag and HUD layout index.
    /// </summary>
    private struct SStageSet {
      public int 			m_set;
      public int 			m_width;
      public int 			m_height;
      public int 			m_depth;
      public int 			m_goal;
      public float 		m_drop_rate;
      public EWellEffect		m_effect_type;
      public bool 		m_use_immobile;
      public int 			m_hud;
 
      /// <summary>
      /// Plain field-by-field copy; the argument order matches the column order of the table built
      /// in the constructor.
      /// </summary>
      public SStageSet ( int set, int width, int height, int depth, int goal, 
        float drop_rate, EWellEffect effect_type, bool use_immobile, int hud ) {
        m_set 		= set;
        m_width 	= width;
        m_height 	= height;
        m_depth 	= depth;
        m_goal 		= goal;
        m_drop_rate 	= drop_rate;		
        m_effect_type	= effect_type;
        m_use_immobile	= use_immobile;
        m_hud		= hud;
      }
    };
    
    
    /// <summary>
    /// Number of sets declared by the XML's num_sets element; it sizes both m_level_sets and
    /// m_set_names.
    /// </summary>
    private int 				m_num_sets;
    /// <summary>
    /// Current set index, used to index both m_level_sets and m_set_names, so it must stay below
    /// m_num_sets.
    /// </summary>
    private int 				m_level_set;
    /// <summary>
    /// Outer index is the set number; each inner list holds the piece types that set allows, in
    /// file order, duplicates included.
    /// </summary>
    private List<List<Piece.EPieceType>> 	m_level_sets;
    /// <summary>
    /// Display names indexed by set number, filled with five fixed names at the end of the
    /// constructor.
    /// </summary>
    private string[] 				m_set_names;
    /// <summary>
    /// Reader over the SetData.xml stream; only the constructor uses it.
    /// </summary>
    private XmlReader 				m_data_reader;
    /// <summary>
    /// Five layouts built in the constructor; m_hud selects which one GetHUDLayout returns.
    /// </summary>
    private SGameplayHUDLayout[]		m_huds;
    private int 				m_num_huds;
    /// <summary>
    /// Index into m_huds. It is 0 until SelectStage runs, then comes from the stage row or, in
    /// infinite mode, from the options.
    /// </summary>
    private int 				m_hud;
    /// <summary>
    /// Fixed stage table of m_num_stages rows, read only by SelectStage.
    /// </summary>
    private SStageSet[] 			m_stages;
    private int 				m_num_stages;
    /// <summary>
    /// Zero-based current stage, advanced by DropTick and wrapped to 0 after the last stage in
    /// normal play.
    /// </summary>
    private int 				m_stage;
    /// <summary>
    /// Slabs needed to clear the current stage, copied from the stage row by SelectStage.
    /// </summary>
    private int 				m_slab_goal;
    /// <summary>
    /// Slabs dropped in the current stage. It is reset to 0 when the goal is reached in normal play
    /// but keeps growing in infinite mode.
    /// </summary>
    private int 				m_slab_count;
    private int 				m_slab_total;
    private float 			m_drop_rate;
    /// <summary>
    /// Per-level slab counter; DropTick increments it and clears it together with m_slab_count.
    /// </summary>
    private int				m_level_slab_count;
    /// <summary>
    /// Counter that NextLevel advances toward m_level_limit; DropTick resets it to 0 on each stage
    /// change.
    /// </summary>
    private int 				m_level;
    private int 				m_level_limit;
    private int 				m_stage_score;
    private int 				m_hi_score;
    /// <summary>
    /// Optional in normal play, since DropTick checks it for null, except on the final stage, where
    /// it is called directly.
    /// </summary>
    private LevelDone 				m_level_done_cb;
    /// <summary>
    /// Called with (1, 10000) when the last stage is cleared or the level limit is hit; it is never
    /// checked for null.
    /// </summary>
    private GameDone 				m_game_done_cb;
    private int 				m_width;
    private int 				m_height;
    private int 				m_depth;
    /// <summary>
    /// Theme of the last selected stage. It is compared against each new stage to decide whether
    /// m_effect_changed is set.
    /// </summary>
    private EWellEffect 			m_well_effect_type;
    /// <summary>
    /// True when the last SelectStage switched to a different theme than the stage before it.
    /// </summary>
    private bool 				m_effect_changed;
    private bool 				m_use_immobile;
    /// <summary>
    /// Source of the infinite flag and of every infinite-mode value these getters return.
    /// </summary>
    private OptionsData 			m_options;

    /// <summary>
    /// Indexes m_huds with m_hud, so it returns layout 0 until SelectStage picks another; an
    /// out-of-range infinite HUD index from the options would throw here.
    /// </summary>
    public SGameplayHUDLayout GetHUDLayout() {
      return m_huds[ m_hud ];
    }
    
    public int GetHUDIndex() {
      return m_hud;
    }
    
    public int GetLevelLimit() {
      return m_level_limit;
    }
    
    public void SetLevelDoneCallback ( LevelDone done ) {
      m_level_done_cb = done;
    }
    
    public void SetGameDoneCallback ( GameDone done ) {
      m_game_done_cb = done;
    }
    
    /// <summary>
    /// In normal play this returns the width copied by the last SelectStage; in infinite mode the
    /// options value wins, even though SelectStage still copies the stage width.
    /// </summary>
    public int GetWellWidth() {
      if ( m_options.GetInfinite() == false ) {
        return m_width;
      } else {
        return m_options.GetInfWidth();
      }
    }
    
    public int GetWellHeight() {
      if ( m_options.GetInfinite() == false ) {
        return m_height;
      } else {
        return m_options.GetInfHeight();
      }
    }

    public int GetWellDepth() {
      if ( m_options.GetInfinite() == false ) {
        return m_depth;
      } else {
        return m_options.GetInfDepth();
      }
    }
    
    /// <summary>
    /// For example, stage 3 gives 1.4 in normal play, while infinite mode returns the options rate
    /// that DropTick shrinks by a factor of 0.8 every five slabs.
    /// </summary>
    public float GetDropRate() {
      if ( m_options.GetInfinite() == false ) {
        return m_drop_rate;
      } else {
        return m_options.GetInfDropRate();
      }
    }

    public EWellEffect GetEffectType() {
      
      if ( m_options.GetInfinite() == false ) {
        return m_well_effect_type;
      } else {
        // The integer from the options is cast straight to the enum; C# does not range-check this
        // cast, so a value of 8 or more yields an unnamed EWellEffect.
        return ( EWellEffect )m_options.GetInfTheme();
      }
    }
    
    /// <summary>
    /// Read this right after SelectStage: it reports whether that call changed the theme.
    /// </summary>
    public bool GetEffectChanged() {
      return m_effect_changed;
    }
    
    public bool GetUseImmobile() {
      if ( m_options.GetInfinite() == false ) {
        return m_use_immobile;
      } else {
        return m_options.GetInfWeighted();
      }    
    }
    
    /// <summary>
    /// Out-of-range stage numbers are ignored, leaving every current field unchanged. Example:
    /// stage 4 sets a 5x5 well of depth 12, set 2, goal 2, drop rate 1.2, BLUR, HUD 0.
    /// </summary>
    public void SelectStage ( int stage ) {
      if( stage >= 0 && stage < m_num_stages ) {
        SStageSet stage_set = m_stages [ stage ];
        m_width 		= stage_set.m_width;
        m_height 		= stage_set.m_height;
        m_depth 		= stage_set.m_depth;
        // Infinite mode takes the piece set from the options, while width, height, depth, goal and
        // drop rate are still copied; the getters above then ignore those copies.
        m_level_set 		= m_options.GetInfinite()==false? 
                                  stage_set.m_set :
                                  m_options.GetInfSet();
        m_slab_goal 		= stage_set.m_goal;
        m_drop_rate 		= stage_set.m_drop_rate;
        // The theme comparison runs in both modes. Selecting stage 5 after stage 4 (both BLUR)
        // leaves the flag false, while stage 6 after stage 5 sets it true.
        if ( stage_set.m_effect_type != m_well_effect_type ) {
          m_well_effect_type	= stage_set.m_effect_type;
          m_effect_changed	= true;
        } else {
          m_effect_changed	= false;
        }
        m_use_immobile		= stage_set.m_use_immobile;
        // Stage rows only use HUD 0, 1 or 2, so layouts 3 and 4 are reached only through the
        // options' infinite HUD value.
        m_hud                   = m_options.GetInfinite()==false? 
                                  stage_set.m_hud :
                                  m_options.GetInfHud();
      }
    }
    
    /// <summary>
    /// Builds all static data. The XML file must exist under Content and declare at least five
    /// sets, because five set names are assigned by fixed index at the end.
    /// </summary>
    public LevelData ( int limit, ref OptionsData options ) {
      m_options = options;
      // NextLevel compares m_level against this fixed value of 12.
      m_level_limit 		= 12;
      m_level 			= 0;
      // No stage row uses EFFECT_COUNT, so the first SelectStage always sees a different theme and
      // reports a change.
      m_well_effect_type 	= EWellEffect.EFFECT_COUNT;
      m_effect_changed 		= true;
      
      // TitleContainer opens a read-only stream relative to the title's install folder; a missing
      // file throws here before any data is built.
      Stream s = TitleContainer.OpenStream( "./Content/SetData.xml" );      
      m_data_reader = XmlReader.Create( s );
      
      // Parser state: -1 waits for the data element, 0 for num_sets, 1 for the next set, and 2
      // collects piece elements until that set closes.
      int state 		= -1;
      // Starts at -1 so the first set element moves it to 0, the first inner list.
      int set_counter		= -1;
      
      // Read walks every node in document order, and the switch acts only on the element names its
      // current state is waiting for; all other nodes are skipped.
      while ( m_data_reader.Read() ) {
        switch( state ) {
          case -1: { // find "data"
            if ( m_data_reader.NodeType == XmlNodeType.Element && 
              m_data_reader.Name == "data" ) {
              state++;
            }
            break;
          }
                   
          case 0: { // find "num_sets"
            if ( m_data_reader.NodeType == XmlNodeType.Element && 
              m_data_reader.Name == "num_sets" ) {
              // ReadElementContentAsInt parses the element's text as an integer and consumes the
              // element; non-integer text throws.
              m_num_sets 		= m_data_reader.ReadElementContentAsInt(); 
              // One empty inner list is created per declared set, each with capacity for every
              // piece type, before any set element is read.
              m_level_sets		= new List<List<Piece.EPieceType>> ( m_num_sets ); 
              for( int i = 0 ; i < m_num_sets; i++ ) {
                m_level_sets.Add( new List<Piece.EPieceType>( (int)Piece.EPieceType.PIECE_COUNT ) );
              }
              state++;
            }
            break;
          }
          
          case 1: { // find each "set"
            if ( m_data_reader.NodeType == XmlNodeType.Element && 
              m_data_reader.Name == "set" ) {
              // Set directly to 2 rather than incremented, because state 2 returns to 1 at each
              // closing set tag and this branch runs once per set.
              state = 2;
              set_counter++;
            }
            break;
          }
                   
          case 2: { // find each "piece"
            if ( m_data_reader.NodeType == XmlNodeType.Element && 
              m_data_reader.Name == "piece" ) {
              // Each piece's text is turned into a piece type by Piece.GetTypeFromString and
              // appended to the current set. A set element beyond num_sets makes set_counter index
              // past the list and throw.
              m_level_sets[ set_counter ].Add(
                Piece.GetTypeFromString( m_data_reader.ReadElementContentAsString() ) ); 
            } else if ( m_data_reader.NodeType == XmlNodeType.EndElement && 
              m_data_reader.Name == "set" ) {
              // Only the closing set tag leaves state 2, so piece elements outside any set are
              // ignored.
              state = 1;
            }
            break;
          }
        }
      }
      
      // Base x, base y and row spacing used for the stacked panels of layouts 2 to 4. Layouts 0
      // and 1 use literal coordinates.
      float hudx, hudy, hudz;
      // For layout 2 the five rows sit at y = 68 + 112k, giving 68, 180, 292, 404 and 516. Each
      // backing box sits 4 pixels up and left, with scale (224,56)/(32,32) = (7, 1.75).
      hudx = 976.0f; hudy = 68.0f; hudz = 112.0f;
      
      // hud 0
      m_num_huds = 5;
      // Each layout is built from eight SHudItem values, then a background texture name, an
      // SWellLayout, a float, a block texture style and a piece texture name. Every layout follows
      // this same argument order.
      m_huds = new SGameplayHUDLayout[m_num_huds];
      // A Color with alpha 0 is fully transparent in XNA, so the entries here using new
      // Color(0,0,0,0) draw nothing visible. Scales written as a division give per-axis ratios,
      // for example (192,192)/(256,256) = 0.75.
      m_huds[0] = new SGameplayHUDLayout(
          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 1011.0f, 120.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 120.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)),
              true, 
              "tsbb48", 
              new SItemInfo(new Vector2(990.0f, 103.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2(990.0f, 103.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)) ),
          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 1011.0f, 220.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 220.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)),
              true, 
              "tsbb48", 
              new SItemInfo(new Vector2( 990.0f, 201.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 990.0f, 201.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)) ),
          new SHudItem("contm48",
              new SItemInfo(new Vector2( 1011.0f, 337.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 337.0f), new Vector2(0.33f, 0.33f), new Color(255,255,255,255)), 
              true, 
              "tsbb48", 
              new SItemInfo(new Vector2( 990.0f, 305.0f), new Vector2(0.33f, 0.33f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 990.0f, 305.0f), new Vector2(0.33f, 0.33f), new Color(255,255,255,255)) ),
          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 1011.0f, 412.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 412.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)), 
              true, 
              "tsbb48", 
              new SItemInfo(new Vector2( 990.0f, 396.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 990.0f, 390.0f), new Vector2(0.33f, 0.33f), new Color(255,255,255,255)) ),
          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 1016, 507.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1016, 507.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)), 
              true, 
              "tsbb48", 
              new SItemInfo(new Vector2( 1001, 492.0f), new Vector2(0.35f, 0.35f), new Color(0,0,0,9)), 
              new SItemInfo(new Vector2( 1001, 485.0f), new Vector2(0.33f, 0.33f), new Color(255,255,255,255)) ),

          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 173.0f, 74.0f), new Vector2(192.0f) / new Vector2(256.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 173.0f, 74.0f), new Vector2(192.0f) / new Vector2(256.0f), new Color(255,255,255,255)),
              false, 
              "tsbb48", 
              new SItemInfo(new Vector2(32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 151.0f, 58.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)) ),

          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 48.0f, 400.0f), new Vector2(256.0f, 296.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 48.0f, 400.0f), new Vector2(256.0f, 296.0f) / new Vector2(512.0f, 512.0f), new Color(255,255,255,255)),
              false, 
              "tsbb48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 36.0f, 350.0f), new Vector2(0.35f, 0.35f), new Color(255,255,255,255)) ),
        
          new SHudItem("contm48", 
              new SItemInfo(new Vector2( 347.0f, 62.0f), new Vector2(1.01f, 1.01f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 347.0f, 62.0f), new Vector2(595.0f, 593.0f) / new Vector2(512.0f, 512.0f), new Color(0,255,0,255)),
              false, 
              "tsbb48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2(32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) )        
                    
          ,
          "gb_ms_hudbg",			
          new SWellLayout( "gb_ms_wellwall0",
              "gb_ms_wellbottom",
              "gb_ms_wall_wipe",
              "ms02_well_edge",
              "gbmswellblock",
              "gbmswellblock", true ),
          0.5f,
          OptionsData.EBlockTexture.STRIPY,
          "gbmspiece"                       
      ); 
      
      // hud 1
      m_huds[1] = new SGameplayHUDLayout(
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 1011.0f, 128.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 128.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)),
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2(990.0f, 80.0f), new Vector2(8.0f, 16.0f), new Color(255,255,255,192)), 
              new SItemInfo(new Vector2(1011.0f, 96f ), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)) ),
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 1011.0f, 224.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 224.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)),
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2( 1011.0f, 192.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 1011.0f, 192.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)) ),
          new SHudItem("Florence48",
              new SItemInfo(new Vector2( 1011.0f, 320.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 320.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)), 
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2( 1011.0f, 288.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 1011.0f, 288.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)) ),
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 1011.0f, 416.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 416.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)), 
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2( 1011.0f, 384.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 384.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)) ),
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 1011.0f, 512.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 1011.0f, 512.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)), 
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2( 1011.0f, 480.0f), new Vector2(0.40f, 0.40f), new Color(0,0,0,9)), 
              new SItemInfo(new Vector2( 1011.0f, 480.0f), new Vector2(0.40f, 0.40f), new Color(0,0,224,255)) ),
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 720.0f, 80.0f), 
                new Vector2(176.0f, 176.0f) / new Vector2(256.0f, 256.0f), 
                new Color(255,255,255,255)),
              new SItemInfo(new Vector2( 720.0f, 80.0f), 
                new Vector2(176.0f, 176.0f) / new Vector2(256.0f, 256.0f), 
                new Color(255,255,255,255)),
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2(666.0f, 80.0f), 
                new Vector2(305.0f, 160.0f) / new Vector2(32.0f, 32.0f), 
                new Color(255,255,255,160)), 
              new SItemInfo(new Vector2( 682.0f, 80.0f), 
                new Vector2(0.35f, 0.35f), 
                new Color(0,0,224,255)) ),
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 682.0f, 288.0f), 
                new Vector2(267.0f, 296.0f) / new Vector2(512.0f, 512.0f), 
                new Color(255,255,255,160)),
              new SItemInfo(new Vector2( 684.0f, 288.0f), 
                new Vector2(267.0f, 296.0f) / new Vector2(512.0f, 512.0f), 
                new Color(255,255,255,255)),
              true, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2( 666.0f, 256.0f), 
                new Vector2(305.0f, 334.0f) / new Vector2(32.0f, 32.0f), 
                new Color(255,255,255,160)), 
              new SItemInfo(new Vector2( 686.0f, 256.0f), 
                new Vector2(0.35f, 0.35f), 
                new Color(0,0,224,255)) ),
        
          new SHudItem("Florence48", 
              new SItemInfo(new Vector2( 49.0f, 62.0f), new Vector2(1.0f, 1.00f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 49.0f, 62.0f), new Vector2(592.0f, 591.0f) / new Vector2(512.0f, 512.0f), new Color(255,255,255,255)),
              false, 
              "OldSansBlack48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.00f), new Color(0,0,0,0)), 
              new SItemInfo(new  Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) )        
                    
          ,
          "gb_geo_hud_bg",			
          new SWellLayout( "gb_geo_wellwall0",
              "gb_ms_wellbottom",
              "gb_ms_wall_wipe",
              "ms02_well_edge",
              "gbmswellblock",
              "gbmswellblock", true ),
          0.2f,
          OptionsData.EBlockTexture.SHADOWY,
          "gbmspiece"                       
      ); 


      // hud 2
      m_huds[2] = new SGameplayHUDLayout(
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f), new Vector2(224.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy), new Vector2(0.75f, 0.9f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f), new Vector2(224.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz ), new Vector2(224.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz), new Vector2(0.75f, 0.9f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy + hudz - 40.0f), new Vector2(224.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy + hudz - 40.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48",
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 2.0f), new Vector2(224.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 2.0f), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 2.0f), new Vector2(224.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 2.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 3.0f), new Vector2(224.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 3.0f), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 3.0f), new Vector2(224.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 3.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 4.0f), new Vector2(224.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 4.0f), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 4.0f), new Vector2(224.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 4.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 736.0f, 64.0f), new Vector2(192.0f, 192.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 736.0f, 64.0f), new Vector2(192.0f, 192.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 768.0f, 352.0f), new Vector2(128.0f, 384.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 768.0f, 352.0f), new Vector2(128.0f, 384.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(656.0f, 656.0f) / new Vector2(512.0f, 512.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) )        
                    
          ,
          "ingame_ui_steam_complete",			
          new SWellLayout( null,
              null,
              "gb_ms_wall_wipe",
              "ms02_well_edge",
              "gbmswellblock",
              "gbmswellblock", false ),
          0.65f,
          OptionsData.EBlockTexture.STONY,
          "gbmspiece"                       
      ); 

      // tweak positions
      hudx -= 0.0f;
      // Layout 3 reuses the layout 2 formula with y shifted by 2. Its rows land at 70, 182, 294,
      // 406 and 518, and its backing boxes are wider: (256,56)/(32,32) = (8, 1.75).
      hudy += 2.0f;

      // hud 3
      m_huds[3] = new SGameplayHUDLayout(
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f), new Vector2(256.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f), new Vector2(256.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz ), new Vector2(256.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy + hudz - 40.0f), new Vector2(256.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy + hudz - 40.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48",
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 2.0f), new Vector2(256.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 2.0f), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 2.0f), new Vector2(256.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 2.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 3.0f), new Vector2(256.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 3.0f), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 3.0f), new Vector2(256.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 3.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 4.0f), new Vector2(256.0f, 56.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 4.0f), new Vector2(0.75f, 1.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 4.0f), new Vector2(256.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 4.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 736.0f, 64.0f), new Vector2(192.0f, 192.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 736.0f, 64.0f), new Vector2(192.0f, 192.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 736.0f, 288.0f), new Vector2(192.0f, 384.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 736.0f, 288.0f), new Vector2(192.0f, 384.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(656.0f, 656.0f) / new Vector2(512.0f, 512.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 32.0f, 32.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) )        
                    
          ,
          "ingame_ui_brushed",			
          new SWellLayout( null,
              null,
              "wall_wipe",
              "wall_wipe",
              "gbmswellblock",
              "wirewell", false ),
          1.0f,
          OptionsData.EBlockTexture.CLASSIC,
          "gbmspiece"                       
      ); 

      // tweak positions
      hudx += 43.0f;
      // Layout 4 starts at x = 976 + 43 = 1019 and y = 70 + 14 = 84.
      hudy += 14.0f;
      // With the tighter spacing of 71, the first three rows fall at 84, 155 and 226. The last two
      // use multipliers 5.1 and 6.1, placing them at about 446.1 and 517.1.
      hudz = 71.0f;


      // hud 4
      m_huds[4] = new SGameplayHUDLayout(
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f), new Vector2(190.0f, 40.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( hudx, hudy), new Vector2(0.55f, 0.7f), new Color(0,255,0,255)),
              true, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f), new Vector2(190.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz ), new Vector2(190.0f, 40.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( hudx, hudy + hudz), new Vector2(0.55f, 0.7f), new Color(0,255,0,255)),
              true, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy + hudz - 40.0f), new Vector2(190.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy + hudz - 40.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48",
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 2.0f), new Vector2(190.0f, 40.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 2.0f), new Vector2(0.55f, 0.7f), new Color(0,255,0,255)),
              true, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 2.0f), new Vector2(190.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 2.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 5.1f), new Vector2(190.0f, 40.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 5.1f), new Vector2(0.55f, 0.7f), new Color(0,255,0,255)),
              true, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 3.0f), new Vector2(190.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 3.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),
          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 4.0f + hudz * 6.1f), new Vector2(190.0f, 40.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( hudx, hudy + hudz * 6.1f), new Vector2(0.55f, 0.7f), new Color(0,255,0,255)),
              true, 
              "Transuranium48", 
              new SItemInfo(new Vector2( hudx - 4.0f, hudy - 40.0f + hudz * 4.0f), new Vector2(190.0f, 32.0f) / new Vector2(32.0f, 32.0f), new Color(0,0,0,192)), 
              new SItemInfo(new Vector2( hudx, hudy - 40.0f + hudz * 4.0f), new Vector2(0.5f, 0.6f), new Color(0,255,0,255)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 76.0f, 58.0f), new Vector2(191.0f, 197.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 76.0f, 58.0f), new Vector2(191.0f, 197.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 76.0f, 58.0f), new Vector2(191.0f, 197.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 76.0f, 58.0f), new Vector2(191.0f, 197.0f) / new Vector2(256.0f, 256.0f), new Color(0,0,0,0)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 76.0f, 281.0f), new Vector2(191.0f, 386.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 76.0f, 281.0f), new Vector2(191.0f, 386.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 76.0f, 281.0f), new Vector2(191.0f, 386.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 76.0f, 281.0f), new Vector2(191.0f, 386.0f) / new Vector2(512.0f, 512.0f), new Color(0,0,0,0)) ),

          new SHudItem("Transuranium48", 
              new SItemInfo(new Vector2( 314.0f, 28.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)),
              new SItemInfo(new Vector2( 314.0f, 28.0f), new Vector2(656.0f, 659.0f) / new Vector2(512.0f, 512.0f), new Color(0,255,0,255)),
              false, 
              "Transuranium48", 
              new SItemInfo(new Vector2( 314.0f, 28.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)), 
              new SItemInfo(new Vector2( 314.0f, 28.0f), new Vector2(1.0f, 1.0f), new Color(0,0,0,0)) )        
                    
          ,
          "ingame_ui_underwater",			
          new SWellLayout( null,
              null,
              "wall_wipe",
              "wall_wipe",
              "gbmswellblock",
              "wirewell", false ),
          1.0f,
          OptionsData.EBlockTexture.STRIPY,
          "gbmspiece"                       
      ); 


      // set default
      m_hud = 0;     

      
      // Columns follow the SStageSet constructor: set, width, height, depth, goal, drop rate,
      // theme, immobile flag, HUD. Every stage needs 2 slabs, and the drop rate falls from 2.0 to
      // 0.5 across the table.
      m_num_stages	= 12;
      // Set indices in the table run from 0 to 4, so the XML must supply at least five sets for
      // PieceValid and GetSetName to stay in range.
      m_stages		= new SStageSet[ m_num_stages ];
      m_stages [ 0 ]	= new SStageSet( 0, 3, 3, 16,  2, 2.0f, EWellEffect.NORMAL, 	false, 1 );
      m_stages [ 1 ]	= new SStageSet( 0, 4, 4, 16,  2, 1.8f, EWellEffect.NORMAL, 	false, 1 );
      m_stages [ 2 ]	= new SStageSet( 1, 4, 5, 12,  2, 1.6f, EWellEffect.TUNNEL, 	false, 1 );
      m_stages [ 3 ]	= new SStageSet( 1, 5, 4, 10,  2, 1.4f, EWellEffect.TUNNEL, 	false, 1 );
      m_stages [ 4 ]	= new SStageSet( 2, 5, 5, 12,  2, 1.2f, EWellEffect.BLUR, 	false, 0 );
      m_stages [ 5 ]	= new SStageSet( 2, 3, 5, 16,  2, 1.1f, EWellEffect.BLUR, 	 true, 0 );
      m_stages [ 6 ]	= new SStageSet( 3, 5, 5, 14,  2, 1.0f, EWellEffect.UNDERWATER, false, 2 );
      m_stages [ 7 ]	= new SStageSet( 3, 5, 4, 12,  2, 0.9f, EWellEffect.UNDERWATER,  true, 2 );
      m_stages [ 8 ]	= new SStageSet( 3, 6, 3, 12,  2, 0.8f, EWellEffect.DESERT, 	 true, 0 );
      m_stages [ 9 ]	= new SStageSet( 4, 6, 6, 10,  2, 0.7f, EWellEffect.DESERT, 	 true, 0 );
      m_stages [ 10 ]	= new SStageSet( 4, 5, 4, 12,  2, 0.6f, EWellEffect.RADIOACTIVE, true, 0 );
      m_stages [ 11 ]	= new SStageSet( 4, 4, 4, 10,  2, 0.5f, EWellEffect.RADIOACTIVE, true, 0 );

      // The array is sized from the file's num_sets, but five slots are written by fixed index;
      // fewer than five declared sets throws IndexOutOfRangeException here.
      m_set_names = new String[ m_num_sets ];
      m_set_names[ 0 ] = "Easy";
      m_set_names[ 1 ] = "Medium";
      m_set_names[ 2 ] = "Complex";
      m_set_names[ 3 ] = "Extended";
      m_set_names[ 4 ] = "Insane";
      
      m_level_done_cb	= null;
    }

    /// <summary>
    /// Uses the set chosen by the last SelectStage, which is the options set in infinite mode.
    /// </summary>
    public string GetSetName () {
      return m_set_names [ m_level_set ];
    }
    
    public int GetStage () {
      return m_stage;
    }
    
    public int GetStageNum () {
      // One-based stage number for display, so the zero-based stage 0 shows as 1.
      return m_stage + 1;
    }
    
    /// <summary>
    /// Normal play counts down: with goal 2 and one slab dropped, this returns 1. Infinite mode has
    /// no goal, so it returns the running slab count instead.
    /// </summary>
    public int GetRemainingSlabs ( ) {
      if ( m_options.GetInfinite() ) {
        return m_slab_count;
      } else {
        return m_slab_goal - m_slab_count;
      }
    }
    
    public int GetStageScore () {
      return m_stage_score;
    }
    
    public void SetStageScore( int score ) {
      m_stage_score = score;
    }
    
    public void ResetStageScore() {
      m_stage_score = 0;
    }
    
    public int GetHiScore () {
      return m_hi_score;
    }
    
    /// <summary>
    /// Keeps the maximum: a lower or equal score is ignored, so the value never decreases.
    /// </summary>
    public void SetHiScore ( int score ) {
      if ( score > m_hi_score ) {
        m_hi_score = score;
      }
    }
    
    /// <summary>
    /// Accepts a piece only if its type appears in the current set's list (a linear scan) and,
    /// outside infinite mode, it is not a TNT, WEIGHT or VEEM special.
    /// </summary>
    public bool PieceValid( Piece piece ) {
      Piece.EPieceType piece_type = piece.GetPieceType();
      Piece.ESpecialType special_type = piece.GetSpecialType();
            
      bool found = false;
      for ( int i = 0; i < m_level_sets[ m_level_set ].Count; i++ ) {
        if( m_level_sets[ m_level_set ][ i ] == piece_type ) {
          found = true;
          break;
        }
      }
     
      // The special-type check runs after the scan and can only turn a match into a rejection; it
      // never admits a type missing from the set.
      if ( special_type == Piece.ESpecialType.TNT ||
           special_type == Piece.ESpecialType.WEIGHT ||
           special_type == Piece.ESpecialType.VEEM ) {
        if( m_options.GetInfinite() == false ) {
          found = false;
        }
      }
      
      return found;
    }

    /// <summary>
    /// On reaching the limit, GameDone fires with (1, 10000) and the counter steps back, so m_level
    /// stays at 11 and every later call fires GameDone again.
    /// </summary>
    public void NextLevel () {
      m_level++;
      if ( m_level == m_level_limit ) {
        m_game_done_cb( 1, 10000 );
        m_level--;
      }
    }
    
    /// <summary>
    /// Called once per dropped slab. It updates the counters, then either speeds up play (infinite
    /// mode) or checks whether the stage goal was reached (normal play). It does not call
    /// SelectStage itself, so the new stage's values are not loaded here.
    /// </summary>
    public void DropTick() {
      m_level_slab_count++;
      m_slab_count++;
      m_slab_total++;
      
      if ( m_options.GetInfinite() ) {
        // Every fifth slab advances the stage and multiplies the infinite drop rate by 0.8: for
        // example 1.0 becomes 0.8, then 0.64 after ten slabs.
        if( m_slab_count % 5 == 0 ) {
          m_stage++;
          m_options.SetInfDropRate( m_options.GetInfDropRate() * 0.8f );
        }
      } else {
        // Equality test against the goal copied by SelectStage; with goal 2 this fires on every
        // second slab, after which all per-stage counters and m_level reset to 0.
        if ( m_slab_count == m_slab_goal ) {
          m_stage++;
          m_slab_count = 0;
          m_level_slab_count = 0;
          m_level = 0;
          // After the twelfth stage is cleared, the stage wraps to 0 and GameDone fires. LevelDone
          // is then called without a null check, so both callbacks must be set by then.
          if( m_stage == m_num_stages ) {
            m_stage = 0;
            m_game_done_cb( 1, 10000 );
            m_level_done_cb();
          } else {
            if( m_level_done_cb != null ) {
              m_level_done_cb();
            }
          }
        }
      }  
    }

    /// <summary>
    /// Signature for the callback that runs when a stage's slab goal is reached in normal play.
    /// </summary>
    public delegate void LevelDone();

    /// <summary>
    /// Signature for the end-of-game callback. In this file it is always called with player 1 and
    /// score 10000.
    /// </summary>
    public delegate void GameDone(int player, int score);
    
  }
}
