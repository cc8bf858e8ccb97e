/*
 * Shows a splash panel that slides in for a lose, win, info or help screen. After the slide it
 * adds a random quote and, for LOSE or WIN, a headline. The constructor registers the background
 * sprite and an "okay" text element with the shared ScreenElementMgr and starts their position
 * animations. AnimInDone is passed as the "okay" animation's callback, and it creates the
 * remaining text. Selecting the "okay" menu item calls Acknowledged, which only sets the flag that
 * Disposing() reports. Dispose removes the elements by the same fixed string ids and marks the
 * screen disposed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using EvmeRo;



namespace EvmeRo {



public class InfoSplashScreen {
  // types
  public enum ESplashType {
    LOSE,
    WIN,
    INFO,
		HELP,
    TYPE_COUNT
  };

  // locals data
  private ScreenElementMgr m_se_mgr;
  private ContentManager m_content;
  private InputManager m_input;
  private UIMenu m_info_menu;
  private List<string> m_quote_list;
  /// <summary>
  /// Must equal the number of quotes added to m_quote_list, because AnimInDone scales a random
  /// value by this count to pick an index.
  /// </summary>
  private int m_num_quotes;

  /// <summary>
  /// m_state is set to INITIALIZING by the constructor and to DISPOSED by Dispose.
  /// </summary>
  private enum EInfoSplashScreenState {
    INITIALIZING,
    ANIMATING_IN,
    WAITING,
    ANIMATING_OUT,
    DISPOSED,
    STATE_COUNT
  };
  private EInfoSplashScreenState m_state;
  private ESplashType m_type;

  /// <summary>
  /// m_disposed becomes true in Dispose. m_disposing is set by Acknowledged when the "okay" item is
  /// selected, and Dispose clears it again.
  /// </summary>
  private bool m_disposed;
  private bool m_disposing;

  public ESplashType Type() { return m_type; }
  public bool Disposed() { return m_disposed; }
  public bool Disposing() { return m_disposing; }


  public InfoSplashScreen( ref ScreenElementMgr se, ref ContentManager content, ref InputManager input, ESplashType type ) {
    m_type = type;
    m_state = EInfoSplashScreenState.INITIALIZING;

    m_se_mgr = se;
    m_content = content;
		m_input = input;
		// Matches the 27 Add calls below. With a larger value AnimInDone could index past the end
		// of the list, and with a smaller one the later quotes could never be picked.
		m_num_quotes = 27;
		m_quote_list = new List<string>( m_num_quotes );
		m_quote_list.Add( "Be an AardBlock: AardBlocks never\ngive up!" );
		m_quote_list.Add( "Don't worry, you can play again.\nAnd again, and again, and again." );
		m_quote_list.Add( "Try Advanced for minutes of\nfun in your favorite level!" );
		m_quote_list.Add( "Steak. Have it." );
		m_quote_list.Add( "You are someone that can give\nsomeone a warranty." );
		m_quote_list.Add( "Have you found the\n Chrisaphilumphicant yet?" );
		m_quote_list.Add( "AardBlocks subsist on a diet of\npolygons and shaders." );
		m_quote_list.Add( "What is RalvaTo?" );
		m_quote_list.Add( "Engineer Fun Fact #37: When in\ndoubt, do nothing." );
		m_quote_list.Add( "Those who can, design.  Those who\ncan't become producers." );
		m_quote_list.Add( "Enjoy AardBloxX, with more\nbugs than before it was released!" );
		m_quote_list.Add( "Penguins enjoy playing AardBloxX\nwhen not chowing down on fish." );
		m_quote_list.Add( "In the UK, AardBloxX is played\n alongside noon tea." );
		m_quote_list.Add( "Engineering Fun Fact #12: There are\n37 Engineering Fun Facts (in a row)." );
		m_quote_list.Add( "Bunch of taffers in this city." );
		m_quote_list.Add( "Just frob it." );
		m_quote_list.Add( "AardBloxX was filmed in front of a\nlive studio audience." );
		m_quote_list.Add( "AardBlocks don't know that they're\n the star of a game." );
		m_quote_list.Add( "Always order the waffle fries." );
		m_quote_list.Add( "The Chrisaphilumphicant is evil\nbecause nobody could pronounce its\nname as a boy." );
		m_quote_list.Add( "Why stop at gift horses?  Don't look\nanything in the mouth.  It's gross." );
		m_quote_list.Add( "Buy someone a horse with bad teeth." );
		m_quote_list.Add( "Don't put salt in your eyes." );
		m_quote_list.Add( "Put salt in your eyes." );
		m_quote_list.Add( "Onze lieve Tom Voorbeeld is jarig!" );
		m_quote_list.Add( "Insert TV Static Here." );
		m_quote_list.Add( "BASS!" );


    m_info_menu = new UIMenu( ref input, ref se );
    // The background starts at x 1920, to the right of the 1280-wide target area, and is animated
    // to the centre (640, 360) over 0.25. Its scale works out to 1280/1024 by 720/512, which is
    // (1.25, 1.40625).
    se.CreateSpriteElement( "infobg", "losescreen", new Vector2( 1920.0f, 360.0f ), new Vector2( 1280, 720 ) / new Vector2( 1024, 512 ), new Vector2( 0.5f ), 0.0f, new Color( 255,255,255,255 ), new Rectangle( 0,0,1280,720), SpriteEffects.None, 0.199f );
    se.GetSpriteElement( "infobg" ).SetPositionAnim( new Vector2AnimParam( new Vector2( 1920.0f,360.0f ), new Vector2( 0.0f ), new Vector2(640, 360), 0.25f ) );
    se.GetSpriteElement( "infobg" ).Update( new GameTime() );

    // The "okay" text starts empty at x 2064, which is 784 past the 1280 edge, and slides to (400,
    // 632) in step with the background. AnimInDone is its callback, so the quote and headline are
    // only created from there.
    se.CreateTextElement( "okay", "lcp", "", new Vector2( 2064, 632 ), new Vector2(1,1), new Vector2( 0.0f ), 0.0f, new Color( 0,255,0,255 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.197f, true );
    se.GetTextElement( "okay" ).SetPositionAnim( new Vector2AnimParam( new Vector2( 2064, 632 ), new Vector2( 0.0f ), new Vector2(400, 632), 0.25f), AnimInDone );

    // A HELP splash gets no menu item, so nothing in this class registers Acknowledged for it and
    // Disposing() stays false.
    if ( m_type != ESplashType.HELP ) {
	    m_info_menu.AddItem( "okay", "okay", "okay", 1.0f, 0.8f, 1.0f, 0.8f, 0.0f );
	    // Selecting "okay" routes BTN_SELECT to Acknowledged.
	    m_info_menu.GetItem( "okay").RegisterEvent( UIMenu.EMenuEventType.BTN_SELECT, Acknowledged );
	    m_info_menu.FocusItem( "okay", true );
		}
  }

  public void AnimInDone( string id ) {
		Random rand = new Random();
    // NextDouble returns a value in [0, 1), so multiplying by 27 and truncating gives an index
    // from 0 to 26. For example, 0.5 gives 13.5, which truncates to index 13, the fourteenth
    // quote.
    m_se_mgr.CreateTextElement( "quote", "lcp", m_quote_list[ (int)( rand.NextDouble() * m_num_quotes ) ] , new Vector2( 368, 192 ), new Vector2(0.8f), new Vector2( 0.0f ), 0.0f, new Color( 0,192,0,255 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.197f, true );
    // Fades the quote from alpha 0 to 255 over 0.25 while keeping its green at 192.
    m_se_mgr.GetTextElement( "quote" ).SetColorAnim( new ColorAnimParam( new Color( 0, 192, 0, 0 ), new Vector4( 0.0f ), new Color( 0, 192, 0, 255 ), 0.25f ) );
    m_se_mgr.GetTextElement( "quote" ).Update( new GameTime() );

    // LOSE and WIN share the "msg" id, which Dispose removes. INFO and HELP get no headline.
    if ( m_type == ESplashType.LOSE ) {
      // The colour starts at alpha 0, so the headline stays invisible until the colour animation
      // fades it in.
      m_se_mgr.CreateTextElement( "msg", "lcp", "You Lose!", new Vector2( 544, 64 ), new Vector2(1.5f), new Vector2( 0.0f ), 0.0f, new Color( 192,0,0,0 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.197f, true );
			m_se_mgr.GetTextElement( "msg" ).SetColorAnim( new ColorAnimParam( new Color( 0, 0, 0, 0 ), new Vector4( 0.0f ), new Color( 192, 0, 0, 255 ), 0.25f ) );
			m_se_mgr.GetTextElement( "msg" ).Update( new GameTime() );
    }
    if ( m_type == ESplashType.WIN ) {
      m_se_mgr.CreateTextElement( "msg", "lcp", "You Win!", new Vector2( 96, 96 ), new Vector2(2.5f), new Vector2( 0.0f ), 0.0f, new Color( 0,255,0,0 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.197f, true );
			m_se_mgr.GetTextElement( "msg" ).SetColorAnim( new ColorAnimParam( new Color( 0, 0, 0, 0 ), new Vector4( 0.0f ), new Color( 0, 255, 0, 255 ), 0.25f ) );
			m_se_mgr.GetTextElement( "msg" ).Update( new GameTime() );
    }
  }

  public void FocusChanged( string focus_id, string unfocus_id ) {

  }



  public void Dispose() {
    // Releases the menu first, then removes elements by the ids used in this class. After that it
    // drops the menu reference and sets the flags so that Disposed() reports true and Disposing()
    // reports false.
    m_info_menu.Dispose();
    m_se_mgr.DestroyScreenElement( "infobg" );
    m_se_mgr.DestroyScreenElement( "okay" );
    m_se_mgr.DestroyTextElement( "okay" );
    m_se_mgr.DestroyScreenElement( "msgbg" );
    m_se_mgr.DestroyTextElement( "msg" );
    m_se_mgr.DestroyScreenElement( "quotebg" );
    m_se_mgr.DestroyTextElement( "quote" );
    m_info_menu = null;
    m_disposing = false;
    m_disposed = true;
    m_state = EInfoSplashScreenState.DISPOSED;
  }

  public void Acknowledged( UIMenu.EMenuEventType type, string id ) {
    // Only raises the flag. The elements stay on screen until Dispose is called.
    m_disposing = true;
  }

  public void Update( GameTime time ) {
  }

}  // class InfoSplashScreen



}  // namespace EvmeRo
