/*
 * Builds and runs an in-game options panel. The constructor uses the shared element manager to
 * create a dimmer, two sliding background panels, a highlight bar and eleven menu rows, then
 * suspends the menu. Entry runs as a chain of animation callbacks. When the right panel finishes
 * sliding, ScrolledOn fades and widens the row scrims; the first scrim's completion calls
 * ScrimsFaded to fade in the text; the first text's completion calls TextFaded, which unblocks
 * input and resumes the menu. Left and right on a row call paired handlers that step a setting in
 * the options data with wrap-around and rewrite that row's value text. Choosing Done sets the code
 * that Update returns, and Dispose removes the elements by the same ids.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
    public class OptionsScreen
    {
        /// <summary>
        /// Shared element manager holding every sprite and text this screen creates, all addressed
        /// by string id; Dispose later destroys them by those same ids.
        /// </summary>
        private ScreenElementMgr m_se_mgr;
        private ContentManager m_content;
        private InputManager m_input;
        /// <summary>
        /// Settings store that each left/right handler reads, steps and writes back, so changes
        /// land in the shared data as soon as they are made.
        /// </summary>
        private OptionsData m_options;

        // options menu
        private UIMenu m_options_menu;

        // return code
        public enum EReturnCode
        {
            /// <summary>
            /// Returned by Update until the Done row is selected.
            /// </summary>
            WAITING,
            /// <summary>
            /// Set only by DoneSelected, and nothing here sets WAITING again, so once reached every
            /// later Update call returns DONE.
            /// </summary>
            DONE,
            CODE_COUNT
        };

        /// <summary>
        /// Result handed back from Update; starts as WAITING in the constructor.
        /// </summary>
        private EReturnCode m_return;

        // options screen overall state machine
        private enum EOptionsScreenState
        {
            INITIALIZING,
            ANIMATING_IN,
            WAITING,
            ANIMATING_OUT,
            SUSPENDED,
            DISPOSED,
            STATE_COUNT
        };

        /// <summary>
        /// Set to INITIALIZING by the constructor and to DISPOSED by Dispose.
        /// </summary>
        private EOptionsScreenState m_state;
        /// <summary>
        /// Count of rows added by AddOption (eleven after construction); it bounds the id loops in
        /// ScrolledOn, ScrimsFaded and Dispose, so rows must use consecutive indices starting at
        /// zero.
        /// </summary>
        private int m_num_options;

        /// <summary>
        /// Set only at the end of Dispose and reported by Disposed().
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// True from construction until TextFaded runs at the end of the entry animation chain.
        /// </summary>
        private bool m_input_blocked;

        // sound effects
        private SoundEffect m_selected_sfx;
        /// <summary>
        /// Played on each focus move. The sound above plays when Done is chosen, and the one below
        /// plays on every value change. Every Play call here uses volume 0.6 with no pitch shift or
        /// pan.
        /// </summary>
        private SoundEffect m_select_sfx;
        private SoundEffect m_select2_sfx;

        // is input blocked?
        public bool IsInputBlocked()
        {
            // Stays true while the panel and rows are still animating in.
            return m_input_blocked;
        }

        // disposed?
        public bool Disposed()
        {
            // Only becomes true after Dispose has run.
            return m_disposed;
        }

        // add options
        private void AddOption( string title, string item, UIMenuEvent dec, UIMenuEvent inc, int index, bool down, bool up )
        {
            // Row layout: scrim column at x 48, text inset to 56, first row at y 24, rows 56
            // apart, value column 640 to the right. For example, index 2 puts the scrim at y 136,
            // its text at y 132, and its value text at x 696.
            float x = 48.0f;
            float tx = 56.0f;
            float y = 24;
            float ty = 56.0f;
            float w = 640.0f;
            // Counted before the elements are created, so the cleanup loops cover this row once
            // the method returns.
            m_num_options++;

            // scrims
            m_se_mgr.CreateSpriteElement( "options" + index.ToString() + "t", "white", new Vector2( x, y + ty * index ), 0.798f - index * 0.002f );
            m_se_mgr.GetSpriteElement( "options" + index.ToString() + "t" ).SetScale( new Vector2( 1, 1.5f ) );
            // Scrim starts fully transparent; ScrolledOn later animates its alpha up.
            m_se_mgr.GetSpriteElement( "options" + index.ToString() + "t" ).SetColor( new Color(0,0,0,0) );
            // Title text starts with zero alpha and is faded in by ScrimsFaded.
            m_se_mgr.CreateTextElement( "options" + index.ToString() + "t", "contm48", title, new Vector2( tx, y - 4 + ty * index ), new Vector2( 0.65f ), new Vector2(0,0), 0, new Color(192,192,192,0), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.797f - index * 0.002f, true );
            m_se_mgr.GetSpriteElement( "options" + index.ToString() + "t" ).Update( new GameTime() );
            // A null item (the Done row) creates no value column, so no "options{index}i" sprite
            // or text exists for that row.
            if ( item != null )
            {
                m_se_mgr.CreateSpriteElement( "options" + index.ToString() + "i", "white", new Vector2( x + w, y + ty * index ), 0.798f - index * 0.002f );
                m_se_mgr.GetSpriteElement( "options" + index.ToString() + "i" ).SetScale( new Vector2( 1, 1.5f ) );
                m_se_mgr.GetSpriteElement( "options" + index.ToString() + "i" ).SetColor( new Color(0,0,0,0) );
                m_se_mgr.CreateTextElement( "options" + index.ToString() + "i", "contm48", item, new Vector2( tx + w, y - 4 + ty * index ), new Vector2( 0.65f ), new Vector2(0,0), 0, new Color(192,192,192,0), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.797f - index * 0.002f, true );
                m_se_mgr.GetSpriteElement( "options" + index.ToString() + "i" ).Update( new GameTime() );
            }
            // Registers the row under "options{index}", pairing it with its title and value ids.
            m_options_menu.AddItem( "options" + index.ToString(), "options" + index.ToString() + "t", "options" + index.ToString() + "i", 1.0f, 0.8f, 0.65f, 0.65f, 0 );
            if ( up )
            {
                // Links go by id string to the neighbouring row index: up goes to index-1, and
                // down goes to index+1, which is added by the next AddOption call.
                m_options_menu.LinkItems( "options" + index.ToString(), "options" + (index-1).ToString(), UIMenu.EMenuEventType.DIR_UP );
            }
            if ( down )
            {
                m_options_menu.LinkItems( "options" + index.ToString(), "options" + (index+1).ToString(), UIMenu.EMenuEventType.DIR_DOWN );
            }
            // The left and right handlers are optional; the Done row passes null for both, so left
            // and right do nothing there.
            if ( dec != null )
            {
                m_options_menu.GetItem( "options" + index.ToString() ).RegisterEvent( UIMenu.EMenuEventType.DIR_LEFT, dec );
            }
            if ( inc != null )
            {
                m_options_menu.GetItem( "options" + index.ToString() ).RegisterEvent( UIMenu.EMenuEventType.DIR_RIGHT, inc );
            }
        }

        // constructor
        public OptionsScreen( ref ScreenElementMgr se, ref ContentManager content, ref InputManager input, ref OptionsData options )
        {
            // Input stays blocked through the entry animation; TextFaded clears it.
            m_input_blocked = true;

            // access to options data
            m_options = options;

            m_return = EReturnCode.WAITING;
            m_state = EOptionsScreenState.INITIALIZING;
            m_se_mgr = se;
            m_content = content;
            m_input = input;
            // All three sounds are loaded up front, so the handlers can play them without loading.
            m_selected_sfx = content.Load<SoundEffect>( "Selection" );
            m_select_sfx = content.Load<SoundEffect>( "Select" );
            m_select2_sfx = content.Load<SoundEffect>( "Select2" );

            // options menu
            m_options_menu = new UIMenu( ref input, ref se );

            // dimmer
            se.CreateSpriteElement( "dimmer", "white", new Vector2( 0, 0 ), new Vector2( 1280, 720 ) / new Vector2( 32, 32 ), new Vector2( 0, 0 ), 0, new Color( 0, 0, 0, 0 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.7999f );
            se.GetSpriteElement( "dimmer" ).SetColorAnim( new ColorAnimParam( new Color( 0, 0, 0, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 0, 0, 0, 128 ), 0.15f ) );
            // Called with a fresh GameTime, whose elapsed time is zero, so this call advances no
            // animation time.
            se.GetSpriteElement( "dimmer" ).Update( new GameTime() );

            // bg
            se.CreateSpriteElement( "optionsbg", "brushed_square_bevel", new Vector2( 1280, 0 ), new Vector2( 640, 720 ) / new Vector2( 512, 512 ), new Vector2( 0, 0 ), 0, new Color( 255, 255, 255, 0 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.799f );
            // This is the only animation in the constructor with a completion callback, so
            // ScrolledOn starts the next entry stage once this slide ends.
            se.GetSpriteElement( "optionsbg" ).SetPositionAnim( new Vector2AnimParam( new Vector2( 1280, 0 ), new Vector2( 0.0f, 0.0f), new Vector2( 640, 0 ), 0.150f ), new ScreenAnimCallback( ScrolledOn ) );
            se.GetSpriteElement( "optionsbg" ).SetColorAnim( new ColorAnimParam( new Color( 255, 255, 255, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 255, 255, 255, 255 ), 0.150f ) );
            se.GetSpriteElement( "optionsbg" ).Update( new GameTime() );

            // Left panel mirrors the right one, sliding from x -640 to 0 over the same 0.15
            // seconds, so both halves arrive together; it has no callback.
            se.CreateSpriteElement( "optionsbg2", "brushed_square_bevel", new Vector2( -640, 0 ), new Vector2( 640, 720 ) / new Vector2( 512, 512 ), new Vector2( 0, 0 ), 0, new Color( 255, 255, 255, 0 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.799f );
            se.GetSpriteElement( "optionsbg2" ).SetPositionAnim( new Vector2AnimParam( new Vector2( -640, 0 ), new Vector2( 0.0f, 0.0f), new Vector2( 0.0f, 0.0f), 0.150f ) );
            se.GetSpriteElement( "optionsbg2" ).SetColorAnim( new ColorAnimParam( new Color( 255, 255, 255, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 255, 255, 255, 255 ), 0.150f ) );
            se.GetSpriteElement( "optionsbg2" ).Update( new GameTime() );

            // the options items
            float x = 48.0f;
            float y = 24.0f;
            // Highlight bar starts at the first row's position (48, 24) with zero alpha; TextFaded
            // gives it colour and FocusChanged moves it.
            se.CreateSpriteElement( "item_highlight", "title_highlight", new Vector2( x, y ), 0.7f );
            se.GetSpriteElement( "item_highlight" ).SetColor( new Color( 255, 255, 255, 0 ) );
            se.GetSpriteElement( "item_highlight" ).SetScale( new Vector2( 1.0625f, 0.75f ) );
            se.GetSpriteElement( "item_highlight" ).Update( new GameTime() );

            // add the options
            AddOption( "Block Texture Set", m_options.GetBlockTexture().m_visible_name, new UIMenuEvent( TextureDec ), new UIMenuEvent( TextureInc ), 0, true, false );
            AddOption( "Well Tint Set", m_options.GetBlockTint().m_visible_name, new UIMenuEvent( TintDec ), new UIMenuEvent( TintInc ), 1, true, true );
            AddOption( "Well Width", m_options.GetInfWidth().ToString(), new UIMenuEvent( InfWidthDec ), new UIMenuEvent( InfWidthInc ), 2, true, true );
            AddOption( "Well Height", m_options.GetInfHeight().ToString(), new UIMenuEvent( InfHeightDec ), new UIMenuEvent( InfHeightInc ), 3, true, true );
            AddOption( "Well Depth", m_options.GetInfDepth().ToString(), new UIMenuEvent( InfDepthDec ), new UIMenuEvent( InfDepthInc ), 4, true, true );
            AddOption( "Block Set", m_options.GetInfSetName(), new UIMenuEvent( InfSetDec ), new UIMenuEvent( InfSetInc ), 5, true, true );
            AddOption( "Theme Set", m_options.GetInfThemeName(), new UIMenuEvent( InfThemeDec ), new UIMenuEvent( InfThemeInc ), 6, true, true );
            AddOption( "HUD Set", m_options.GetInfHudName(), new UIMenuEvent( InfHudDec ), new UIMenuEvent( InfHudInc ), 7, true, true );
            // The drop rate is shown to one decimal by truncation. For example, 1.5 gives whole 1
            // and frac (int)15 % 10 = 5, which is displayed as "1.5 seconds".
            int whole = (int)m_options.GetInfDropRate();
            int frac = (int)( m_options.GetInfDropRate() * 10 ) % 10;
            AddOption( "Drop Rate", whole.ToString() + "." + frac.ToString() + " seconds", new UIMenuEvent( InfDropDec ), new UIMenuEvent( InfDropInc ), 8, true, true );
            // One handler serves both directions because left and right both simply toggle the
            // flag.
            AddOption( "Special Blocks", m_options.GetInfWeighted() ? "On" : "Off", new UIMenuEvent( InfWeightedSwitch ), new UIMenuEvent( InfWeightedSwitch ), 9, true, true );
            // Done has no value column and no down link; its down and up links wrap to the top in
            // the next two lines.
            AddOption( "Done", null, null, null, 10, false, true );
            // Down from Done and up from row 0 complete the loop, so vertical navigation wraps
            // around all eleven rows.
            m_options_menu.LinkItems( "options10", "options0", UIMenu.EMenuEventType.DIR_DOWN );
            m_options_menu.LinkItems( "options0", "options10", UIMenu.EMenuEventType.DIR_UP );
            // Selecting Done is the only way the screen reports DONE.
            m_options_menu.GetItem( "options10" ).RegisterEvent( UIMenu.EMenuEventType.BTN_SELECT, new UIMenuEvent( DoneSelected ) );
            m_options_menu.SetFocusChangedCallback( new UIFocusCallback( FocusChanged ) );
            // Focus begins on the first row, where the highlight bar was already placed.
            m_options_menu.FocusItem( "options0", true );
            // The menu stays suspended until TextFaded resumes it after the text has faded in.
            m_options_menu.Suspend();
        }


        // scrolled on
        public void ScrolledOn( string id )
        {
            // Loops over every row index added by AddOption. The null checks skip missing
            // elements, such as the value scrim on the Done row.
            for ( int i = 0; i < m_num_options; i++ )
            {
                SpriteElement temp = m_se_mgr.GetSpriteElement( "options" + i.ToString() + "t" );
                if ( temp != null )
                {
                    // Only row 0's scrim fade carries a callback, so ScrimsFaded runs once, when
                    // that 0.3-second fade ends; the other rows use the same duration and finish
                    // with it.
                    if ( i == 0 )
                    {
                        temp.SetColorAnim( new ColorAnimParam( new Color( 0, 0, 0, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 0, 0, 0, 192 ),0.30f ), new ScreenAnimCallback( ScrimsFaded ) );
                        temp.Update( new GameTime() );
                    }
                    else
                    {
                        // Each scrim fades to black at alpha 192.
                        temp.SetColorAnim( new ColorAnimParam( new Color( 0, 0, 0, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 0, 0, 0, 192 ), 0.30f ) );
                        temp.Update( new GameTime() );
                    }
                    // Scrim scale grows from 1 to 17 horizontally over the same 0.3 seconds, while
                    // height stays at 1.5.
                    temp.SetScaleAnim( new Vector2AnimParam( new Vector2( 1.0f, 1.5f ), new Vector2( 0, 0 ), new Vector2( 17.0f, 1.5f ), 0.30f ) );
                }
                // Value scrims get the same fade and widening but never carry a callback.
                temp = m_se_mgr.GetSpriteElement( "options" + i.ToString() + "i" );
                if ( temp != null )
                {
                    temp.SetColorAnim( new ColorAnimParam( new Color( 0, 0, 0, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 0, 0, 0, 192 ), 0.30f ) );
                    temp.SetScaleAnim( new Vector2AnimParam( new Vector2( 1.0f, 1.5f ), new Vector2( 0, 0 ), new Vector2( 17.0f, 1.5f ), 0.30f ) );
                    temp.Update( new GameTime() );
                }
            }
        }

        // scrims faded
        public void ScrimsFaded( string id )
        {
            // Same row loop as ScrolledOn, but over text elements that reuse the scrim ids.
            for ( int i = 0; i < m_num_options; i++ )
            {
                TextElement temp = m_se_mgr.GetTextElement( "options" + i.ToString() + "t" );
                if ( temp != null )
                {
                    // Row 0's title fade carries the TextFaded callback, ending the entry chain
                    // after 0.15 seconds.
                    if ( i == 0 )
                    {
                        temp.SetColorAnim( new ColorAnimParam( new Color( 192, 192, 192, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 192, 192, 192, 255 ), 0.15f ), new ScreenAnimCallback( TextFaded ) );
                        temp.Update( new GameTime() );
                    }
                    else
                    {
                        // Text fades in to opaque light grey (192, 192, 192).
                        temp.SetColorAnim( new ColorAnimParam( new Color( 192, 192, 192, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 192, 192, 192, 255 ), 0.15f ) );
                        temp.Update( new GameTime() );
                    }
                }
                temp = m_se_mgr.GetTextElement( "options" + i.ToString() + "i" );
                if ( temp != null )
                {
                    temp.SetColorAnim( new ColorAnimParam( new Color( 192, 192, 192, 0 ), new Vector4( 0, 0, 0, 0 ), new Color( 192, 192, 192, 255 ), 0.15f ) );
                    temp.Update( new GameTime() );
                }
            }
        }

        // text elements faded in
        public void TextFaded( string id )
        {
            // go to menu
            m_se_mgr.GetSpriteElement( "item_highlight" ).SetColor( new Color( 0, 0, 0, 192 ) );
            // Clearing the block and resuming the menu together is what lets navigation and the
            // left/right handlers start firing.
            m_input_blocked = false;
            m_options_menu.Resume();
        }

        // focus changed
        public void FocusChanged( string focus_id, string unfocus_id )
        {
            // Both ids must name existing menu items, since GetItem's result is dereferenced
            // directly.
            SpriteElement focus_element = m_options_menu.GetItem( focus_id ).GetSprite();
            SpriteElement unfocus_element = m_options_menu.GetItem( unfocus_id ).GetSprite();
            Vector2 loc = unfocus_element.GetPosition();
            Vector2 new_pos = focus_element.GetPosition();

            // play sfx
            m_select_sfx.Play( 0.6f, 0, 0 );

            // move highlight
            SpriteElement highlight = m_se_mgr.GetSpriteElement( "item_highlight" );
            // The highlight jumps straight to the focused item's sprite position, with no
            // animation.
            highlight.SetPosition( new_pos );
        }

        // disposal
        public void Dispose()
        {
            // dispose of menu
            m_options_menu.Dispose();
            m_options_menu = null;

            // screen elements
            m_se_mgr.DestroyScreenElement( "dimmer" );
            m_se_mgr.DestroyScreenElement( "item_highlight" );
            m_se_mgr.DestroyScreenElement( "optionsbg" );
            m_se_mgr.DestroyScreenElement( "optionsbg2" );
            // Each row's sprite and text share an id, so both the screen element and the text
            // element are destroyed for the "i" and "t" ids. The Done row has no "i" elements.
            for ( int i = 0; i < m_num_options; i++ )
            {
                m_se_mgr.DestroyScreenElement( "options" + i.ToString() + "i" );
                m_se_mgr.DestroyScreenElement( "options" + i.ToString() + "t" );
                m_se_mgr.DestroyTextElement( "options" + i.ToString() + "i" );
                m_se_mgr.DestroyTextElement( "options" + i.ToString() + "t" );
            }
            // Marks the screen as finished for callers polling Disposed().
            m_disposed = true;
            m_state = EOptionsScreenState.DISPOSED;
        }

        // inc texture set
        public void TextureInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // inc texture index in data
            int index = m_options.GetBlockTextureIndex();
            index++;
            // Index wraps from the last block texture back to 0.
            if ( index == m_options.GetNumBlockTextures() )
            {
                index = 0;
            }
            m_options.SetBlockTexture( index );

            // update option text
            m_se_mgr.GetTextElement( "options0i" ).SetText( m_options.GetBlockTexture().m_visible_name );
        }

        // dec texture set
        public void TextureDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // dec texture index in data
            int index = m_options.GetBlockTextureIndex();
            index--;
            // Stepping down from 0 wraps to the last block texture.
            if ( index < 0 )
            {
                index = m_options.GetNumBlockTextures() - 1;
            }
            m_options.SetBlockTexture( index );

            // update option text
            m_se_mgr.GetTextElement( "options0i" ).SetText( m_options.GetBlockTexture().m_visible_name );
        }

		
        // inc tint set
        public void TintInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // inc tint index in data
            int index = m_options.GetBlockTintIndex();
            index++;
            // Same wrap as the texture handlers, using the tint count, and the result is written
            // to row 1's value text.
            if ( index == m_options.GetNumBlockTints() )
            {
                index = 0;
            }
            m_options.SetBlockTint( index );

            // update option text
            m_se_mgr.GetTextElement( "options1i" ).SetText( m_options.GetBlockTint().m_visible_name );
        }

        // dec tint set
        public void TintDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // dec tint index in data
            int index = m_options.GetBlockTintIndex();
            index--;
            if ( index < 0 )
            {
                // Stepping below 0 wraps to the last tint.
                index = m_options.GetNumBlockTints() - 1;
            }
            m_options.SetBlockTint( index );

            // update option text
            m_se_mgr.GetTextElement( "options1i" ).SetText( m_options.GetBlockTint().m_visible_name );
        }
	
        // inc inf width
        public void InfWidthInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Width cycles through 3 to 7: stepping up from 7 gives 8, which wraps to 3. The new
            // value is written to row 2.
            int width = m_options.GetInfWidth();
            ++width;
            if ( width == 8 )
            {
                width = 3;
            }
            m_options.SetInfWidth( width );
            m_se_mgr.GetTextElement( "options2i" ).SetText( width.ToString() );
        }

        // dec inf width
        public void InfWidthDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            int width = m_options.GetInfWidth();
            --width;
            // Stepping down from 3 gives 2, which wraps to 7.
            if ( width < 3 )
            {
                width = 7;
            }
            m_options.SetInfWidth( width );
            m_se_mgr.GetTextElement( "options2i" ).SetText( width.ToString() );
        }

        // inc inf height
        public void InfHeightInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Height uses the same 3-to-7 cycle as width, and the result is written to row 3.
            int height = m_options.GetInfHeight();
            ++height;
            if ( height == 8 )
            {
                height = 3;
            }
            m_options.SetInfHeight( height );
            m_se_mgr.GetTextElement( "options3i" ).SetText( height.ToString() );
        }

        // dec inf height
        public void InfHeightDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            int height = m_options.GetInfHeight();
            --height;
            // Stepping below 3 wraps to 7.
            if ( height < 3 )
            {
                height = 7;
            }
            m_options.SetInfHeight( height );
            m_se_mgr.GetTextElement( "options3i" ).SetText( height.ToString() );
        }
	
        // inc inf depth
        public void InfDepthInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Depth cycles through 8 to 20: 20 steps to 21, which wraps to 8. The new value is
            // written to row 4.
            int depth = m_options.GetInfDepth();
            ++depth;
            if ( depth == 21 )
            {
                depth = 8;
            }
            m_options.SetInfDepth( depth );
            m_se_mgr.GetTextElement( "options4i" ).SetText( depth.ToString() );
        }

        // dec inf depth
        public void InfDepthDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            int depth = m_options.GetInfDepth();
            --depth;
            // Stepping below 8 wraps to 20.
            if ( depth < 8 )
            {
                depth = 20;
            }
            m_options.SetInfDepth( depth );
            m_se_mgr.GetTextElement( "options4i" ).SetText( depth.ToString() );
        }

        // inc inf set
        public void InfSetInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Block set index cycles through 0 to 4, and the row 5 text is the name the options
            // data gives for the new index.
            int setval = m_options.GetInfSet();
            ++setval;
            if ( setval == 5 )
            {
                setval = 0;
            }
            m_options.SetInfSet( setval );
            m_se_mgr.GetTextElement( "options5i" ).SetText( m_options.GetInfSetName() );
        }

        // dec inf set
        public void InfSetDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            int setval = m_options.GetInfSet();
            --setval;
            // Stepping below 0 wraps to 4.
            if ( setval < 0 )
            {
                setval = 4;
            }
            m_options.SetInfSet( setval );
            m_se_mgr.GetTextElement( "options5i" ).SetText( m_options.GetInfSetName() );
        }
		
        // inc inf theme
        public void InfThemeInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            int themenum = m_options.GetInfTheme();
            ++themenum;
            // Themes 2 and 4 are skipped, so stepping up cycles 0, 1, 3, 5, 0. For example, 1
            // steps to 2 and becomes 3; 5 steps to 6 and wraps to 0. The wrap check comes first,
            // so the skips also apply after a wrap.
            if ( themenum == 6 )
            {
                themenum = 0;
            }
            if ( themenum == 2 )
            {
                themenum = 3;
            }
            if ( themenum == 4 )
            {
                themenum = 5;
            }
            m_options.SetInfTheme( themenum );
            m_se_mgr.GetTextElement( "options6i" ).SetText( m_options.GetInfThemeName() );
        }

        // dec inf theme
        public void InfThemeDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Stepping down visits the same four themes in reverse: 0 wraps to 5, 5 steps to 4 and
            // becomes 3, 3 steps to 2 and becomes 1, and 1 steps to 0. Writes the new name to row
            // 6.
            int themenum = m_options.GetInfTheme();
            --themenum;
            if ( themenum < 0 )
            {
                themenum = 5;
            }
            if ( themenum == 2 )
            {
                themenum = 1;
            }
            if ( themenum == 4 )
            {
                themenum = 3;
            }
            m_options.SetInfTheme( themenum );
            m_se_mgr.GetTextElement( "options6i" ).SetText( m_options.GetInfThemeName() );
        }

        // inc inf hud
        public void InfHudInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // HUD index cycles through 0 to 2 and the name goes into row 7.
            int hudval = m_options.GetInfHud();
            ++hudval;
            if ( hudval == 3 )
            {
                hudval = 0;
            }
            m_options.SetInfHud( hudval );
            m_se_mgr.GetTextElement( "options7i" ).SetText( m_options.GetInfHudName() );
        }

        // dec inf hud
        public void InfHudDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            int hudval = m_options.GetInfHud();
            --hudval;
            // Stepping below 0 wraps to 2.
            if ( hudval < 0 )
            {
                hudval = 2;
            }
            m_options.SetInfHud( hudval );
            m_se_mgr.GetTextElement( "options7i" ).SetText( m_options.GetInfHudName() );
        }

        // inc inf drop rate
        public void InfDropInc( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Drop rate steps by 0.1 within 0.4 to 2.0 seconds. For example, 2.0 + 0.1 = 2.1
            // passes the 2.01 check and wraps to 0.4. The 0.01 margin above 2.0 absorbs small
            // float error from repeated 0.1 steps.
            float drop = m_options.GetInfDropRate();
            drop += 0.1f;
            if ( drop >= 2.01f )
            {
                drop = 0.4f;
            }
            m_options.SetInfDropRate( drop );
            // The text is formatted from the stored value, read back after the set, using the same
            // truncating one-decimal scheme as the constructor.
            int whole = (int)m_options.GetInfDropRate();
            int frac = (int)( m_options.GetInfDropRate() * 10 ) % 10;
            m_se_mgr.GetTextElement( "options8i" ).SetText( whole.ToString() + "." + frac.ToString() + " seconds" );
        }

        // dec inf drop rate
        public void InfDropDec( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            float drop = m_options.GetInfDropRate();
            drop -= 0.1f;
            // For example, 0.4 - 0.1 = 0.3 falls below 0.399 and wraps to 2.0. The margin below
            // 0.4 keeps a value that drifted just under 0.4 from wrapping early.
            if ( drop < 0.399f )
            {
                drop = 2.0f;
            }
            m_options.SetInfDropRate( drop );
            int whole = (int)m_options.GetInfDropRate();
            int frac = (int)( m_options.GetInfDropRate() * 10 ) % 10;
            m_se_mgr.GetTextElement( "options8i" ).SetText( whole.ToString() + "." + frac.ToString() + " seconds" );
        }

        // weighted switch
        public void InfWeightedSwitch( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_select2_sfx.Play( 0.6f, 0, 0 );

            // Flips the flag in place, then reads it back to write "On" or "Off" into row 9.
            m_options.SetInfWeighted( !m_options.GetInfWeighted() );
            m_se_mgr.GetTextElement( "options9i" ).SetText( m_options.GetInfWeighted() ? "On" : "Off" );
        }
	
        // done selected
        public void DoneSelected( UIMenu.EMenuEventType type, string id )
        {
            // play sfx
            m_selected_sfx.Play( 0.6f, 0, 0 );

            // return new state
            m_return = EReturnCode.DONE;
        }

        // update
        public EReturnCode Update( GameTime time )
        {
            // return selected result
            return m_return;
        }

    }
}
