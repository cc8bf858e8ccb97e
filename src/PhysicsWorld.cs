/*
 * Runs the game's top-level screen flow: an intro bumper, a Press Start screen, the title menu, a
 * help screen that leads into a quick game, demo or options-configured gameplay, a win or lose
 * splash, and then back to the title. Update calls one handler for each live screen object, so the
 * non-null fields m_bumper, m_title, m_gameplay, m_info_splash and m_options act as the current
 * state, and a handler moves on by disposing one object and creating the next. Storage selection,
 * loading and saving run asynchronously and are polled each frame through an 18-byte buffer. Draw
 * renders three block animations into ping-pong render targets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace EvmeRo
{
    /// <summary>
    /// Update returns true once QUIT has been chosen on the title. By then the title, its
    /// animators, its three sprites and the fader have been removed, so the caller only has to stop
    /// calling Update and Draw.
    /// </summary>
    public class PhysicsWorld
    {
        /// <summary>
        /// Records which Guide interaction a suspended title is waiting on. STORAGE is used while
        /// the device selector is pending, MARKETPLACE while the purchase screen is being opened,
        /// and MARKETPLACE_RETURN while waiting for the Guide to close afterwards. NONE lets the
        /// SUSPENDED branch of HandleTitleScreen run the options screen or check for a failed card.
        /// </summary>
        enum EGuideMode
        {
            NONE,
            STORAGE,
            MARKETPLACE,
            MARKETPLACE_RETURN,
            MODE_COUNT
        }

        /// <summary>
        /// Stores the shared managers and subscribes HandleInput. It then builds everything the
        /// opening sequence needs: three OptionsData presets, the intro bumper, eight render
        /// targets and the three title sprites. No title, gameplay or options object exists yet, so
        /// the first frames of Update only drive the bumper.
        /// </summary>
        public PhysicsWorld(ref ScreenElementMgr se, ref InputManager input,
                            ref GraphicsDeviceManager gfx, ref ContentManager content)
        {
            m_gfx = gfx;
            m_content = content;
            m_screen_element_mgr = se;
            m_input = input;
            // HandleInput can receive events from now on, but it ignores every press until
            // HandleBumper has cleared m_bumper.
            input.RegisterListener(HandleInput);
            // HandleGameplay applies the same 0.25 delay again as soon as gameplay starts
            // disposing, so menus always get this value back after play.
            m_input.SetAnalogDelay(.25f);
            m_gameplay = null;
            m_disposed = false;
            // Preset for the quick game that follows the help screen: a 4x4x16 field, drop rate
            // 2.0 and weighting on. HandleHelp forces the drop rate back to 2.0 before each quick
            // game, and nothing in this class loads it from storage.
            m_quick_options_data = new OptionsData();
            m_quick_options_data.SetInfWidth(4);
            m_quick_options_data.SetInfHeight(4);
            m_quick_options_data.SetInfDepth(16);
            m_quick_options_data.SetInfSet(0);
            m_quick_options_data.SetInfHud(0);
            m_quick_options_data.SetInfTheme(0);
            m_quick_options_data.SetInfDropRate(2.0f);
            m_quick_options_data.SetInfWeighted(true);

            // The demo preset matches the quick preset except that weighting is off. Only the DEMO
            // choice in HandleTitleScreen uses it.
            m_demo_options_data = new OptionsData();
            m_demo_options_data.SetInfWidth(4);
            m_demo_options_data.SetInfHeight(4);
            m_demo_options_data.SetInfDepth(16);
            m_demo_options_data.SetInfSet(0);
            m_demo_options_data.SetInfHud(0);
            m_demo_options_data.SetInfTheme(0);
            m_demo_options_data.SetInfDropRate(2.0f);
            m_demo_options_data.SetInfWeighted(false);


            // Preset that the options screen edits and that the save buffer persists. Its starting
            // values equal the defaults that HandlePotentialDeviceResult writes into m_save_bytes,
            // where a drop rate of 2.0 is stored as 20 tenths and weighting as 1.
            m_advanced_options_data = new OptionsData();
            m_advanced_options_data.SetInfWidth(4);
            m_advanced_options_data.SetInfHeight(4);
            m_advanced_options_data.SetInfDepth(16);
            m_advanced_options_data.SetInfSet(0);
            m_advanced_options_data.SetInfHud(0);
            m_advanced_options_data.SetInfTheme(0);
            m_advanced_options_data.SetInfDropRate(2.0f);
            m_advanced_options_data.SetInfWeighted(true);

            // m_no_save becomes true when the selector returns no device, and it keeps storage off
            // for the session. m_save_obtained becomes true once a selector result or stored data
            // has been dealt with, which lets later INFINITE or OPTIONS choices skip the selector.
            // Both are reset when a card turns out invalid.
            m_no_save = false;
            m_save_obtained = false;
            // Separate high scores for quick games and options games. A load replaces them with
            // the values stored in bytes 14–17 and 0–3 of the buffer.
            m_quick_score = 10000;
            m_advanced_score = 10000;
            m_start_pressed = false;

            m_bumper = new IntroBumper(ref se, ref content);

            m_wipe = null;
            m_active = true;
          
            // Help-screen progress used by HandleHelp. m_help_count is the number of block sprites
            // already placed, and m_helping makes Update call HandleHelp.
            m_help_time = 0.0f;
            m_helping = false;
            m_help_state = EHelpState.FADE_IN;
            m_help_count = 0;

            // Each animation gets a pair of render targets of equal size: title 1024, alpha 256,
            // batty 512 and save 256. One target of a pair is drawn into while the other is
            // sampled by a sprite. Each sprite's scale divides its on-screen size by this size, so
            // the two must change together.
            m_title_target0 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                1024, 1024,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_title_target1 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                1024, 1024,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_alpha_target0 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                256, 256,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_alpha_target1 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                256, 256,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_batty_target0 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                512, 512,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_batty_target1 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                512, 512,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_save_gfx = null;

            m_save_target0 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                256, 256,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            m_save_target1 = new RenderTarget2D(m_gfx.GraphicsDevice,
                                                256, 256,
                                                false,
                                                SurfaceFormat.Color,
                                                DepthFormat.Depth24);

            // With m_target_swap false, target0 of each pair is rendered into and target1 is
            // sampled. Draw flips this assignment after every frame.
            m_target_swap = false;
            m_active_title_target = m_target_swap ? m_title_target1 : m_title_target0;
            m_sprite_title_target = m_target_swap ? m_title_target0 : m_title_target1;

            m_active_alpha_target = m_target_swap ? m_alpha_target1 : m_alpha_target0;
            m_sprite_alpha_target = m_target_swap ? m_alpha_target0 : m_alpha_target1;

            m_active_batty_target = m_target_swap ? m_batty_target1 : m_batty_target0;
            m_sprite_batty_target = m_target_swap ? m_batty_target0 : m_batty_target1;

            m_active_save_target = m_target_swap ? m_save_target1 : m_save_target0;
            m_sprite_save_target = m_target_swap ? m_save_target0 : m_save_target1;

            m_title_edge_effect = m_content.Load<Effect>("titleedge");

            // The title sprite samples the title target at scale 1330/1024 ≈ 1.30, so it is drawn
            // as a 1330-pixel square whose top sits 240 pixels above the screen and which is
            // clipped to 1280x720.
            se.CreateSpriteElement("titleblox", m_sprite_title_target, new Vector2(0, -240),
                               new Vector2(1330, 1330) / new Vector2(1024, 1024), new Vector2(0, 0), 0.0f,
                               new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                               SpriteEffects.None, 0.8f);

            // Diffuse starts as the target that is sampled first. Draw sets it again every frame
            // because the sampled target alternates.
            se.GetSpriteElement("titleblox").SetEffect(m_title_edge_effect);
            se.GetSpriteElement("titleblox").AddFXParam(new SpriteElement.SSpriteFXParam("Diffuse",
                                                                           SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                                             m_sprite_title_target));
            se.GetSpriteElement("titleblox").AddFXParam(new SpriteElement.SSpriteFXParam("DiffuseColor",
                                                            SpriteElement.ESpriteFXParamType.FLOAT4, new Color(255, 255, 255, 255).ToVector4()));

            // Scale 360/256 = 1.40625, so the 256-pixel alpha target covers a 360-pixel square
            // whose corner is at (854, 256).
            se.CreateSpriteElement("alphablox", m_sprite_alpha_target, new Vector2(854, 256),
                   new Vector2(360, 360) / new Vector2(256, 256), new Vector2(0, 0), 0.0f,
                   new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                   SpriteEffects.None, 0.81f);

            se.GetSpriteElement("alphablox").SetEffect(m_title_edge_effect);
            se.GetSpriteElement("alphablox").AddFXParam(new SpriteElement.SSpriteFXParam("Diffuse",
                                                           SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                             m_sprite_alpha_target));
            se.GetSpriteElement("alphablox").AddFXParam(new SpriteElement.SSpriteFXParam("DiffuseColor",
                                            SpriteElement.ESpriteFXParamType.FLOAT4, new Color(255, 255, 255, 255).ToVector4()));

            // Scale 640/512 = 1.25 at (80, 104). When the title is rebuilt later, this sprite is
            // recreated at (56, 76) with scale 720/512 = 1.40625 instead.
            se.CreateSpriteElement("battyblox", m_sprite_batty_target, new Vector2(80, 104),
                   new Vector2(640, 640) / new Vector2(512, 512), new Vector2(0, 0), 0.0f,
                   new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                   SpriteEffects.None, 0.82f);

            se.GetSpriteElement("battyblox").SetEffect(m_title_edge_effect);
            se.GetSpriteElement("battyblox").AddFXParam(new SpriteElement.SSpriteFXParam("Diffuse",
                                                           SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                             m_sprite_batty_target));
            se.GetSpriteElement("battyblox").AddFXParam(new SpriteElement.SSpriteFXParam("DiffuseColor",
                                            SpriteElement.ESpriteFXParamType.FLOAT4, new Color(255, 255, 255, 255).ToVector4()));

            // Storage state is empty until the title asks for a device. m_device_result and
            // m_io_result are the pending asynchronous calls, and Update polls them whenever they
            // are non-null.
            m_device_result = null;
            m_io_result = null;
            m_storage_device = null;
            m_storage_container = null;
            m_io_state = EIOState.IDLE;
            m_save_type = ESaveType.NONE;
            // Buffer layout: 0–3 hold the options-game score big-endian, 4 the block texture, 5
            // the tint, 6–8 width, height and depth, 9 the set, 10 the theme, 11 the HUD, 12 the
            // drop rate in tenths, 13 the weighted flag, and 14–17 the quick score big-endian.
            m_save_bytes = new byte[18];
            m_guide_mode = EGuideMode.NONE;
            // Once an options game has started, HandleOptions copies the drop rate here and sets
            // m_hack_initialized. From then on, saves write this cached value instead of the one
            // currently in m_advanced_options_data.
            m_hack_cached_drop_rate = 0.0f;
            m_hack_initialized = false;
            m_card_valid = ECardSelectValid.CARD_NO_ATTEMPT;
        }
        /// <summary>
        /// Storage event handler that suppresses the selector's own response and clears
        /// m_save_obtained. If saving is still enabled and the controller is signed in, the next
        /// INFINITE or OPTIONS choice then opens the selector again.
        /// </summary>
        void DeviceDisconnected(Object sender, StorageDeviceEventArgs e)
        {
            e.EventResponse = StorageDeviceSelectorEventResponse.None;
            m_save_obtained = false;
        }
        /// <summary>
        /// Responds to a cancelled selector exactly as DeviceDisconnected does.
        /// </summary>
        void DeviceSelectorCanceled(Object sender, StorageDeviceEventArgs e)
        {
            e.EventResponse = StorageDeviceSelectorEventResponse.None;
            m_save_obtained = false;
        }
        /// <summary>
        /// Finishes the device selector if it has completed. When a device was chosen, it starts
        /// opening the container and returns true; HandleSaveLoad then completes the open. When the
        /// selector gave no device, storage is switched off for the session and the path picked on
        /// the title carries on at once without saved data. Returns false if nothing was pending,
        /// the selector is still running, or no device was chosen.
        /// </summary>
        private bool HandlePotentialDeviceResult()
        {
            if ((null != m_device_result) && m_device_result.IsCompleted)
            {
                // A null device is handled in the else branch below as playing without saving.
                m_storage_device = StorageDevice.EndShowSelector(m_device_result);
                if (null != m_storage_device)
                {
                    m_card_valid = ECardSelectValid.CARD_VALID;
                    m_save_obtained = true;
                    m_device_result = null;
                    // m_title_code is the menu item that opened the selector, and it decides what
                    // follows the load: the help screen for INFINITE or the options screen for
                    // OPTIONS, both chosen in SaveStep.
                    switch (m_title_code)
                    {
                        case TitleScreen.EReturnCode.INFINITE:
                            m_guide_mode = EGuideMode.NONE;
                            m_save_type = ESaveType.LOADING;
                            m_io_state = EIOState.BEGINNING;
                            // Only the open is begun here. Update calls HandleSaveLoad every frame
                            // while m_io_result is set. A null result marks the card invalid, and
                            // the SUSPENDED branch of HandleTitleScreen then resets the storage
                            // flags and rebuilds the title.
                            m_io_result = m_storage_device.BeginOpenContainer("AardBloxX Game Data", null, null);
                            if (null == m_io_result)
                                m_card_valid = ECardSelectValid.CARD_INVALID;
                            break;
                        case TitleScreen.EReturnCode.OPTIONS:
                            m_quick_game = false;
                            m_guide_mode = EGuideMode.NONE;
                            m_save_type = ESaveType.LOADING;
                            m_io_state = EIOState.BEGINNING;
                            m_io_result = m_storage_device.BeginOpenContainer("AardBloxX Game Data", null, null);
                            if (null == m_io_result)
                                m_card_valid = ECardSelectValid.CARD_INVALID;
                            break;
                    }
                    return true;
                }
                else
                {
                    // The card state is set valid even though no device exists, so that the
                    // SUSPENDED checks do not reset the title. m_no_save then keeps
                    // HandleInfoSplash from trying to save.
                    m_card_valid = ECardSelectValid.CARD_VALID;
                    m_no_save = true;
                    m_device_result = null;
                    m_guide_mode = EGuideMode.NONE;
                    switch (m_title_code)
                    {
                        // INFINITE without a device goes straight to the help screen. HandleHelp
                        // counts through it and then starts the quick game.
                        case TitleScreen.EReturnCode.INFINITE:
                            m_save_obtained = true;
                            // Full-screen help image, scaled from its 1024x512 source to 1280x720
                            // (1.25 by 1.40625), with a loading line near the bottom. HandleHelp
                            // later moves this text and changes it to a continue prompt.
                            SpriteElement help1 = m_screen_element_mgr.CreateSpriteElement("pause_bg", "Help_controls",
                                                       new Vector2(0, 0), .01f);
                            help1.SetScale(new Vector2(1280, 720) / new Vector2(1024, 512));
                            m_screen_element_mgr.CreateTextElement("pause_text", "Tsbb48",
                           "Loading the AardBloxX-O-Matic Dispenser...", new Vector2(152, 624),
                           new Vector2(.4f, .4f), new Vector2(0, 0), 0.0f,
                           new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                           SpriteEffects.None, 0.0095f, true);
                            m_helping = true;
                            m_help_state = EHelpState.FADE_IN;
                            m_help_time = 0.0f;
                            m_title.Dispose();

                            // The title animators and sprites are removed because the help overlay
                            // replaces the title. HandleGameplay or HandleInfoSplash recreates
                            // them when play ends.
                            m_title_gfx.Dispose();
                            m_title_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("titleblox");
                            m_alpha_gfx.Dispose();
                            m_alpha_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("alphablox");
                            m_batty_gfx.Dispose();
                            m_batty_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("battyblox");
                            break;
                        case TitleScreen.EReturnCode.OPTIONS:
                            // If no save data has been taken in this session, the buffer is reset
                            // to defaults. That means a high score of 100 in both score slots,
                            // stored as bytes 0, 0, 0, 100, a 4x4x16 field, a drop rate of 20
                            // tenths (2.0) and weighting on. The buffer is not applied to the
                            // options on this path.
                            if (m_save_obtained == false)
                            {
			                    int default_hi_score = 100;
				                m_save_bytes[0] = (byte)((default_hi_score >> 24) & 0xFF);
				                m_save_bytes[1] = (byte)((default_hi_score >> 16) & 0xFF);
				                m_save_bytes[2] = (byte)((default_hi_score >> 8) & 0xFF);
				                m_save_bytes[3] = (byte)((default_hi_score >> 0) & 0xFF);
				                m_save_bytes[4] = 0;
				                m_save_bytes[5] = 0;
				                m_save_bytes[6] = 4;
				                m_save_bytes[7] = 4;
				                m_save_bytes[8] = 16;
				                m_save_bytes[9] = 0;
				                m_save_bytes[10] = 0;
				                m_save_bytes[11] = 0;
                                m_save_bytes[12] = 20;
                                m_save_bytes[13] = 1;
                                m_save_bytes[14] = (byte)((default_hi_score >> 24) & 0xFF);
                                m_save_bytes[15] = (byte)((default_hi_score >> 16) & 0xFF);
                                m_save_bytes[16] = (byte)((default_hi_score >> 8) & 0xFF);
                                m_save_bytes[17] = (byte)((default_hi_score >> 0) & 0xFF);
                            }
                            m_save_obtained = true;

                            // The title stays suspended on OPTIONS, so the SUSPENDED branch in
                            // HandleTitleScreen drives this screen through HandleOptions.
                            m_options = new OptionsScreen(ref m_screen_element_mgr, ref m_content, ref m_input,
                                                          ref m_advanced_options_data);
                            m_title_gfx.Dispose();
                            m_title_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("titleblox");
                            m_alpha_gfx.Dispose();
                            m_alpha_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("alphablox");
                            m_batty_gfx.Dispose();
                            m_batty_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("battyblox");
                            break;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Updates the options screen while the title is suspended on OPTIONS. On DONE it disposes
        /// the options screen and the title, removes the fader, stops the title music and starts
        /// gameplay with the advanced preset and its high score. The drop rate at that moment is
        /// cached, and later saves write that cached value.
        /// </summary>
        private void HandleOptions(GameTime time)
        {
            if (null != m_options)
            {
                OptionsScreen.EReturnCode oe = m_options.Update(time);
                switch (oe)
                {
                    case OptionsScreen.EReturnCode.WAITING:
                        break;
                    case OptionsScreen.EReturnCode.DONE:
                        m_options.Dispose();
                        m_options = null;
                        m_title.Dispose();
                        m_title = null;
                        m_screen_element_mgr.DestroyScreenElement("fader");
                        MediaPlayer.Stop();
                        // Each mode passes different flags: demo uses (true, true, false), the
                        // quick game from HandleHelp uses (true, false, true), and this options
                        // game uses (true, false, false).
                        m_gameplay = new MainGameplay(ref m_screen_element_mgr, ref m_input,
                                                        ref m_gfx, ref m_content, ref m_advanced_options_data,
                                                        true, false, false);
                        m_gameplay.SetHiScore(m_advanced_score);
                        m_hack_cached_drop_rate = m_advanced_options_data.GetInfDropRate();
                        m_hack_initialized = true;
                        break;
                }
            }
        }
        /// <summary>
        /// Opens the marketplace when the title asked to BUY, the game is in trial mode and the
        /// Guide is closed. It opens for the first signed-in gamer who is on Live and may purchase
        /// content, using the active controller's index. If no such gamer exists, m_guide_mode
        /// stays MARKETPLACE, and HandleTitleScreen calls this again every frame while the Guide is
        /// closed.
        /// </summary>
        private void TryHandleBuy()
        {
            if (false == Guide.IsVisible)
            {
                if ((TitleScreen.EReturnCode.BUY == m_title_code) && Guide.IsTrialMode)
                {
                    // The index comes from the active controller, not from the gamer found in the
                    // loop below.
                    PlayerIndex player_index = (PlayerIndex)m_input.GetActiveController();
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        if (gamer.IsSignedInToLive && gamer.Privileges.AllowPurchaseContent)
                        {
                            try
                            {
                                Guide.ShowMarketplace(player_index);
                            }
                            catch (GuideAlreadyVisibleException)
                            {
                            }
                            finally
                            {
                                // This runs in finally, so a GuideAlreadyVisibleException still
                                // moves the flow to MARKETPLACE_RETURN. That state waits for the
                                // Guide to close and then rebuilds the title.
                                m_guide_mode = EGuideMode.MARKETPLACE_RETURN;

                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Updates gameplay and, once it reports that it is disposing, acts on its dispose code.
        /// WAIT does nothing. WORLD_LOSE stores the high score of a non-demo game and opens a lose
        /// splash. WORLD_WIN opens a win splash. Any other code tears gameplay down and rebuilds
        /// either the title or the Press Start screen, along with the block animators and sprites.
        /// </summary>
        private void HandleGameplay(GameTime time, bool active)
        {
            m_gameplay.Update(time);
            if(m_gameplay.Disposing())
            {
                m_input.SetAnalogDelay(.25f);
                switch(m_gameplay.GetDisposeCode())
                {
                    case MainGameplay.EDisposeCode.WAIT:
                        break;
                    case MainGameplay.EDisposeCode.WORLD_LOSE:
                        if (false == m_gameplay.GetDemoMode())
                        {
                            // m_quick_game is true only for games started by HandleHelp. The score
                            // goes into the slot for that mode, and the next save writes it to
                            // bytes 14–17 for a quick game or 0–3 for an options game.
                            int hi_score = m_gameplay.GetHiScore();
                            if (m_quick_game)
                                m_quick_score = hi_score;
                            else
                                m_advanced_score = hi_score;
                        }
                        // Gameplay keeps reporting that it is disposing on later frames while the
                        // splash is up. This check stops a new splash from being created on each
                        // of those frames.
                        if (null == m_info_splash)
                            m_info_splash = new InfoSplashScreen(ref m_screen_element_mgr, ref m_content, ref m_input,
                                                                        InfoSplashScreen.ESplashType.LOSE);
                        break;
                    case MainGameplay.EDisposeCode.WORLD_WIN:
                        if (null == m_info_splash)
                            m_info_splash = new InfoSplashScreen(ref m_screen_element_mgr, ref m_content, ref m_input,
                                                                        InfoSplashScreen.ESplashType.WIN);
                        break;
                    default:
                        {
                            // A demo that ends before Start has been pressed returns to the Press
                            // Start screen and restarts the title music. Every other ending
                            // rebuilds the title menu directly.
                            if ((m_gameplay.GetDemoMode() == false) || (m_start_pressed == true))
                                m_title = new TitleScreen(ref m_screen_element_mgr, ref m_content, ref m_input);
                            else
                            {
                                m_screen_element_mgr.CreateTextElement("press_start", "contm48",
                                "Press Start", new Vector2(480, 520),
                                new Vector2(1, 1), new Vector2(0, 0), 0.0f,
                                new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                SpriteEffects.None, 0.3f, true);
                                m_screen_element_mgr.CreateSpriteElement("startbg", "brushed2", new Vector2(0, 0),
                                                new Vector2(1280, 720) / new Vector2(1024, 512), new Vector2(0, 0), 0.0f,
                                                new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                                SpriteEffects.None, 0.99f);

                                MediaPlayer.Play(m_content.Load<Song>("Title"));

                            }
                                 // After Dispose, the loop spins until Disposing() reports false,
                                 // so gameplay has finished shutting down before the field is
                                 // cleared.
                                 m_gameplay.Dispose();
                            do {}while(m_gameplay.Disposing());
                            m_gameplay = null;
                        

                           // New animators replace the ones disposed when the title was left. The
                           // second argument is 0.0001 times a zero vector, which is still (0, 0).
                           m_title_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "titleblox2",
                                              0.0001f * new Vector2(0, 0));

                           m_alpha_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "alphablox",
                                                     0.0001f * new Vector2(0, 0));

                           m_batty_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "battyblox",
                                                   0.0001f * new Vector2(0, 0));

                    m_title_edge_effect = m_content.Load<Effect>("titleedge");

                    // The three title sprites are created again because every path that left the
                    // title destroyed them. Their sizes and positions follow the same target-size
                    // scaling as in the constructor.
                    m_screen_element_mgr.CreateSpriteElement("titleblox", m_sprite_title_target,
                                      new Vector2(0, -240), new Vector2(1330, 1330) / new Vector2(1024, 1024),
                                      new Vector2(0, 0), 0.0f,
                                      new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                      SpriteEffects.None, 0.8f);

                    m_screen_element_mgr.GetSpriteElement("titleblox").SetEffect(m_title_edge_effect);
                    m_screen_element_mgr.GetSpriteElement("titleblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("Diffuse",
                                                              SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                              m_sprite_title_target));
                    m_screen_element_mgr.GetSpriteElement("titleblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("DiffuseColor",
                                      SpriteElement.ESpriteFXParamType.FLOAT4, 
                                      new Color(255, 255, 255, 255).ToVector4()));

                    m_screen_element_mgr.CreateSpriteElement("alphablox", m_sprite_alpha_target,
                                                 new Vector2(854, 256), new Vector2(360, 360) / new Vector2(256, 256),
                                                 new Vector2(0, 0), 0.0f,
                                                 new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                                 SpriteEffects.None, 0.81f);

                    m_screen_element_mgr.GetSpriteElement("alphablox").SetEffect(m_title_edge_effect);
                    m_screen_element_mgr.GetSpriteElement("alphablox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_alpha_target));
                    m_screen_element_mgr.GetSpriteElement("alphablox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("DiffuseColor",
                                      SpriteElement.ESpriteFXParamType.FLOAT4, 
                                      new Color(255, 255, 255, 255).ToVector4()));

                    m_screen_element_mgr.CreateSpriteElement("battyblox", m_sprite_batty_target,
                                                 new Vector2(56, 76), new Vector2(720, 720) / new Vector2(512, 512),
                                                 new Vector2(0, 0), 0.0f,
                                                 new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                                 SpriteEffects.None, 0.82f);

                    m_screen_element_mgr.GetSpriteElement("battyblox").SetEffect(m_title_edge_effect);
                    m_screen_element_mgr.GetSpriteElement("battyblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_batty_target));

                    m_screen_element_mgr.GetSpriteElement("battyblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("DiffuseColor",
                                      SpriteElement.ESpriteFXParamType.FLOAT4, 
                                      new Color(255, 255, 255, 255).ToVector4()));

                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Waits for the splash to finish. It then disposes the splash and the ended gameplay,
        /// starts a save if a device is available and the active controller is signed in, and
        /// rebuilds the title with its animators and sprites. A splash type other than LOSE or WIN
        /// returns before any cleanup, leaving the splash and gameplay in place.
        /// </summary>
        private void HandleInfoSplash(GameTime time)
        {
            m_info_splash.Update(time);
            if (m_info_splash.Disposing())
            {
                switch (m_info_splash.Type())
                {
                    case InfoSplashScreen.ESplashType.LOSE:
                        break;
                    case InfoSplashScreen.ESplashType.WIN:
                        break;
                    default:
                        return;
                }
                m_info_splash.Dispose();
                // Each loop spins until the object reports Disposed(), so both are fully gone
                // before the fields are cleared and the title is built.
                do{} while(!m_info_splash.Disposed());
                m_info_splash = null;
                m_gameplay.Dispose();
                do { } while (!m_gameplay.Disposed());
                m_gameplay = null;

                // Saving needs a device chosen earlier in the session: m_save_obtained must be set
                // and m_no_save clear. The write then runs through HandleSaveLoad on later frames
                // while the title is already showing, and SaveStep makes no screen change for a
                // save.
                if ((m_save_obtained == true)&&(m_no_save == false)&&(m_input.ActiveControllerIsSignedIn()))
                {
                    m_io_state = EIOState.BEGINNING;
                    m_save_type = ESaveType.SAVING;
                    m_io_result = m_storage_device.BeginOpenContainer("AardBloxX Game Data", null, null);
                }

                // This path always returns to the title menu, never to Press Start. All three
                // sprites are recreated with layer 0.9 rather than 0.8, 0.81 and 0.82.
                m_title = new TitleScreen(ref m_screen_element_mgr, ref m_content, ref m_input);

                 m_title_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "titleblox2",
                                                      0.0001f * new Vector2(0, 0));

                m_alpha_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "alphablox",
                                                     0.0001f * new Vector2(0, 0));

                 m_batty_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "battyblox",
                                                   0.0001f * new Vector2(0, 0));

                    m_title_edge_effect = m_content.Load<Effect>("titleedge");

                    m_screen_element_mgr.CreateSpriteElement("titleblox", m_sprite_title_target,
                                      new Vector2(0, -240), new Vector2(1330, 1330) / new Vector2(1024, 1024),
                                      new Vector2(0, 0), 0.0f,
                                      new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                      SpriteEffects.None, 0.9f);

                    m_screen_element_mgr.GetSpriteElement("titleblox").SetEffect(m_title_edge_effect);
                    m_screen_element_mgr.GetSpriteElement("titleblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("Diffuse",
                                                              SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                              m_sprite_title_target));
                    m_screen_element_mgr.GetSpriteElement("titleblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("DiffuseColor",
                                      SpriteElement.ESpriteFXParamType.FLOAT4, 
                                      new Color(255, 255, 255, 255).ToVector4()));

                    m_screen_element_mgr.CreateSpriteElement("alphablox", m_sprite_alpha_target,
                                                 new Vector2(854, 256), new Vector2(360, 360) / new Vector2(256, 256),
                                                 new Vector2(0, 0), 0.0f,
                                                 new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                                 SpriteEffects.None, 0.9f);

                    m_screen_element_mgr.GetSpriteElement("alphablox").SetEffect(m_title_edge_effect);
                    m_screen_element_mgr.GetSpriteElement("alphablox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_alpha_target));
                    m_screen_element_mgr.GetSpriteElement("alphablox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("DiffuseColor",
                                      SpriteElement.ESpriteFXParamType.FLOAT4, 
                                      new Color(255, 255, 255, 255).ToVector4()));

                    m_screen_element_mgr.CreateSpriteElement("battyblox", m_sprite_batty_target,
                                                 new Vector2(56, 76), new Vector2(720, 720) / new Vector2(512, 512),
                                                 new Vector2(0, 0), 0.0f,
                                                 new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                                 SpriteEffects.None, 0.9f);

                    m_screen_element_mgr.GetSpriteElement("battyblox").SetEffect(m_title_edge_effect);
                    m_screen_element_mgr.GetSpriteElement("battyblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_batty_target));

                    m_screen_element_mgr.GetSpriteElement("battyblox").AddFXParam(
                                                          new SpriteElement.SSpriteFXParam("DiffuseColor",
                                      SpriteElement.ESpriteFXParamType.FLOAT4, 
                                      new Color(255, 255, 255, 255).ToVector4()));

                
            }
        }
        /// <summary>
        /// Keeps the wipe and block animators moving on the Press Start screen. Update calls this
        /// only until Start has been pressed; after that, HandleTitleScreen updates them whenever a
        /// title exists. Before the bumper is done, the animators are null and nothing happens.
        /// </summary>
        private void HandlePressStart(GameTime time)
        {                                                           
            if(null != m_wipe)
                    m_wipe.Update(time);
                if (null != m_title_gfx)
                    m_title_gfx.Update(time);
                if (null != m_alpha_gfx)
                    m_alpha_gfx.Update(time);
                if (null != m_batty_gfx)
                    m_batty_gfx.Update(time);
                            
        }

        /// <summary>
        /// Advances the title animations and the menu, then acts on the menu's return code. DEMO
        /// and QUIT leave the title at once. INFINITE and OPTIONS suspend the title, and either
        /// open the storage selector or go on to help or options. SUSPENDED services those waits
        /// according to m_guide_mode. BUY is reached through HandleInput and TryHandleBuy.
        /// </summary>
        private void HandleTitleScreen(GameTime time)
        {                                                           
           
                if (null != m_wipe)
                    m_wipe.Update(time);
                if (null != m_title_gfx)
                    m_title_gfx.Update(time);
                if (null != m_alpha_gfx)
                    m_alpha_gfx.Update(time);
                if (null != m_batty_gfx)
                    m_batty_gfx.Update(time);

                TitleScreen.EReturnCode tc = m_title.Update(time);
                switch (tc)
                {
                    // The demo uses its own unweighted preset but is shown the quick-game high
                    // score.
                    case TitleScreen.EReturnCode.DEMO:
                        m_title.Dispose();
                        m_title = null;
                        m_title_gfx.Dispose();
                        m_title_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("titleblox");
                        m_alpha_gfx.Dispose();
                        m_alpha_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("alphablox");
                        m_batty_gfx.Dispose();
                        m_batty_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("battyblox");

                        // The fader is removed whenever the title is left for gameplay through
                        // DEMO or HandleOptions, and on QUIT.
                        m_screen_element_mgr.DestroyScreenElement("fader");

                        m_gameplay = new MainGameplay(ref m_screen_element_mgr, ref m_input, 
                                                      ref m_gfx, ref m_content, ref m_demo_options_data,
                                                      true, true, false);
                        m_gameplay.SetHiScore(m_quick_score);
                        break;
                    // Suspending keeps the title alive behind the selector or the help screen.
                    // m_title_code records the choice for HandlePotentialDeviceResult, SaveStep
                    // and the SUSPENDED checks.
                    case TitleScreen.EReturnCode.INFINITE:
                        m_title.Suspend();
                        m_title_code = tc;
                        if (m_save_obtained == false)
                        {
                            // The selector opens only if storage has not been refused and the
                            // active controller is signed in. m_guide_pad restarts the one-second
                            // grace period that the STORAGE state counts before it polls.
                            if ((m_no_save == false)&&(m_input.ActiveControllerIsSignedIn()))
                            {
                                m_guide_pad = 0;
                                m_guide_mode = EGuideMode.STORAGE;
                                m_device_result = StorageDevice.BeginShowSelector(
                                                     (PlayerIndex)m_input.GetActiveController(),
                                                     null, null);
                            }
                            else
                            {
                                // Without storage, the title goes straight to the help screen, and
                                // HandleHelp then starts the quick game.
                                m_title_gfx.Dispose();
                                m_title_gfx = null;
                                m_screen_element_mgr.DestroyScreenElement("titleblox");
                                m_alpha_gfx.Dispose();
                                m_alpha_gfx = null;
                                m_screen_element_mgr.DestroyScreenElement("alphablox");
                                m_batty_gfx.Dispose();
                                m_batty_gfx = null;
                                m_screen_element_mgr.DestroyScreenElement("battyblox");

                                SpriteElement help1 = m_screen_element_mgr.CreateSpriteElement("pause_bg", "Help_controls",
                                                       new Vector2(0, 0), .01f);
                                help1.SetScale(new Vector2(1280, 720) / new Vector2(1024, 512));
                                m_screen_element_mgr.CreateTextElement("pause_text", "Tsbb48",
                               "Loading the AardBloxX-O-Matic Dispenser...", new Vector2(152, 624),
                               new Vector2(.4f, .4f), new Vector2(0, 0), 0.0f,
                               new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                               SpriteEffects.None, 0.0095f, true);

                                m_helping = true;
                                m_help_state = EHelpState.FADE_IN;
                                m_help_time = 0.0f;

                                m_title.Dispose();
                            }
                        }
                        else
                        {
                            // Save data was already obtained this session, so the selector is
                            // skipped and the help screen is shown at once.
                            m_title_gfx.Dispose();
                            m_title_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("titleblox");
                            m_alpha_gfx.Dispose();
                            m_alpha_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("alphablox");
                            m_batty_gfx.Dispose();
                            m_batty_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("battyblox");

                            SpriteElement help1 = m_screen_element_mgr.CreateSpriteElement("pause_bg", "Help_controls",
                                                       new Vector2(0, 0), .01f);
                            help1.SetScale(new Vector2(1280, 720) / new Vector2(1024, 512));
                            m_screen_element_mgr.CreateTextElement("pause_text", "Tsbb48",
                           "Loading the AardBloxX-O-Matic Dispenser...", new Vector2(152, 624),
                           new Vector2(.4f, .4f), new Vector2(0, 0), 0.0f,
                           new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                           SpriteEffects.None, 0.0095f, true);

                                m_helping = true;
                                m_help_state = EHelpState.FADE_IN;
                                m_help_time = 0.0f;

                                m_title.Dispose();
                        }
                        break;
                    case TitleScreen.EReturnCode.OPTIONS:
                        // With m_quick_game false, the score of the next game goes to
                        // m_advanced_score.
                        m_quick_game = false;
                        m_title.Suspend();
                        m_title_code = tc;
                        if (m_save_obtained == false)
                        {
                            if ((m_no_save == false) && (m_input.ActiveControllerIsSignedIn()))
                            {
                                m_guide_pad = 0;
                                m_guide_mode = EGuideMode.STORAGE;
                                m_device_result = StorageDevice.BeginShowSelector(
                                                     (PlayerIndex)m_input.GetActiveController(),
                                                     null, null);
                            }
                            else
                            {
                                m_title_gfx.Dispose();
                                m_title_gfx = null;
                                m_screen_element_mgr.DestroyScreenElement("titleblox");
                                m_alpha_gfx.Dispose();
                                m_alpha_gfx = null;
                                m_screen_element_mgr.DestroyScreenElement("alphablox");
                                m_batty_gfx.Dispose();
                                m_batty_gfx = null;
                                m_screen_element_mgr.DestroyScreenElement("battyblox");

                                // Inside this else, m_no_save being false means the active
                                // controller is not signed in. A card validated earlier still lets
                                // the last buffer contents seed the options.
                                if ((m_no_save == false) && (m_card_valid == ECardSelectValid.CARD_VALID))
                                {
                                    m_advanced_options_data.SetBlockTexture(m_save_bytes[4]);
                                    m_advanced_options_data.SetBlockTint(m_save_bytes[5]);
                                    m_advanced_options_data.SetInfWidth(m_save_bytes[6]);
                                    m_advanced_options_data.SetInfHeight(m_save_bytes[7]);
                                    m_advanced_options_data.SetInfDepth(m_save_bytes[8]);
                                    m_advanced_options_data.SetInfSet(m_save_bytes[9]);
                                    m_advanced_options_data.SetInfTheme(m_save_bytes[10]);
                                    m_advanced_options_data.SetInfHud(m_save_bytes[11]);
                                    // The drop rate is stored in tenths, so byte 20 reads back as
                                    // 2.0, and the byte range limits it to 0.0–25.5.
                                    m_advanced_options_data.SetInfDropRate(m_save_bytes[12] * 0.1f);
                                    m_advanced_options_data.SetInfWeighted(m_save_bytes[13] == 0 ? false : true);
                    
                                }
                                m_options = new OptionsScreen(ref m_screen_element_mgr, ref m_content, ref m_input,
                                                                 ref m_advanced_options_data);
                            }
                        }
                        else
                        {
                            m_title_gfx.Dispose();
                            m_title_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("titleblox");
                            m_alpha_gfx.Dispose();
                            m_alpha_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("alphablox");
                            m_batty_gfx.Dispose();
                            m_batty_gfx = null;
                            m_screen_element_mgr.DestroyScreenElement("battyblox");

                            // Save data exists, so the buffer loaded earlier seeds the advanced
                            // options before the options screen opens.
                            if (m_no_save == false)
                            {
                                m_advanced_options_data.SetBlockTexture(m_save_bytes[4]);
                                m_advanced_options_data.SetBlockTint(m_save_bytes[5]);
                                m_advanced_options_data.SetInfWidth(m_save_bytes[6]);
                                m_advanced_options_data.SetInfHeight(m_save_bytes[7]);
                                m_advanced_options_data.SetInfDepth(m_save_bytes[8]);
                                m_advanced_options_data.SetInfSet(m_save_bytes[9]);
                                m_advanced_options_data.SetInfTheme(m_save_bytes[10]);
                                m_advanced_options_data.SetInfHud(m_save_bytes[11]);
                                m_advanced_options_data.SetInfDropRate(m_save_bytes[12] * 0.1f);
                                m_advanced_options_data.SetInfWeighted(m_save_bytes[13] == 0 ? false : true);
                    
                            }
                            m_options = new OptionsScreen(ref m_screen_element_mgr, ref m_content, ref m_input,
                                                              ref m_advanced_options_data);
                        }
                        break;
                    // Update returns m_disposed, so setting it here tells the caller that the
                    // session is over once the title resources are released.
                    case TitleScreen.EReturnCode.QUIT:
                        m_title.Dispose();
                        m_title = null;
                        m_title_gfx.Dispose();
                        m_title_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("titleblox");
                        m_alpha_gfx.Dispose();
                        m_alpha_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("alphablox");
                        m_batty_gfx.Dispose();
                        m_batty_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("battyblox");

                        m_screen_element_mgr.DestroyScreenElement("fader");
                        m_disposed = true;
                        break;
                    // The title reports SUSPENDED on every frame after an INFINITE, OPTIONS or BUY
                    // suspension. m_guide_mode picks which wait to service.
                    case TitleScreen.EReturnCode.SUSPENDED:
                        switch (m_guide_mode)
                        {
                            // With no Guide wait, an OPTIONS suspension runs the options screen
                            // unless the card failed. A failed card clears the storage flags and
                            // puts a fresh title in place so the player can choose again. For
                            // INFINITE this reset happens only once help is no longer showing.
                            case EGuideMode.NONE:
                                if (TitleScreen.EReturnCode.OPTIONS == m_title_code)
                                {
                                    if (ECardSelectValid.CARD_INVALID == m_card_valid)
                                    {
                                        m_no_save = false;
                                        m_save_obtained = false;
                                        m_device_result = null;
                                        m_title.Dispose();
                                        m_title = new TitleScreen(ref m_screen_element_mgr, ref m_content, ref m_input);
                                    }
                                    else
                                        HandleOptions(time);
                                }
                                else if (TitleScreen.EReturnCode.INFINITE == m_title_code)
                                {
                                    if ((m_helping == false) && (ECardSelectValid.CARD_INVALID == m_card_valid))
                                    {
                                        m_no_save = false;
                                        m_save_obtained = false;
                                        m_device_result = null;
                                        m_title.Dispose();
                                        m_title = new TitleScreen(ref m_screen_element_mgr, ref m_content, ref m_input);
                                    }
                                }
                                break;
                            // The selector gets at least one second of game time before it is
                            // polled. The card is marked invalid first, so a selector that has not
                            // finished counts as failed until HandlePotentialDeviceResult sees it
                            // complete and marks it valid.
                            case EGuideMode.STORAGE:
                                m_guide_pad += (float)time.ElapsedGameTime.TotalSeconds;
                                if (m_guide_pad >= 1.0f)
                                {
                                    m_card_valid = ECardSelectValid.CARD_INVALID;
                                    HandlePotentialDeviceResult();
                                }
                                break;
                            // While the Guide is closed, the marketplace is requested again each
                            // frame until TryHandleBuy finds an eligible gamer.
                            case EGuideMode.MARKETPLACE:
                                m_guide_pad += (float)time.ElapsedGameTime.TotalSeconds;
                                if (false == Guide.IsVisible)
                                    TryHandleBuy();
                                break;
                            // When the marketplace closes, the suspended title is replaced by a
                            // new TitleScreen.
                            case EGuideMode.MARKETPLACE_RETURN:
                                if (false == Guide.IsVisible)
                                {
                                    m_guide_mode = EGuideMode.NONE;
                                    m_title.Dispose();
                                    m_title = new TitleScreen(ref m_screen_element_mgr, ref m_content, ref m_input);
                                }
                                break;
                        }
                        break;
                    // BUY needs nothing here, because HandleInput suspends the title and starts
                    // the marketplace flow.
                    case TitleScreen.EReturnCode.BUY:
                        break;
                }
            
        }

        /// <summary>
        /// Runs the help screen shown before a quick game. After a fade-in that waits only a
        /// thousandth of a second, it adds one block sprite every fifth of a second. Once the count
        /// passes 12, it turns the loading line into a continue prompt, ends help mode and starts
        /// the quick game.
        /// </summary>
        public void HandleHelp(GameTime time, bool active)
        {
            m_help_time += (float)time.ElapsedGameTime.TotalSeconds;
            switch (m_help_state)
            {
                case EHelpState.FADE_IN:
                    if (m_help_time >= (1.0f / 1000.0f))
                    {
                        m_help_state = EHelpState.WAITING;
                        m_help_time = 0.0f;
                    }
                                                                                
                break;
                case EHelpState.WAITING:
                    {
                        // Example: at 0.2 s, update is 1, which is greater than count 0, so
                        // help_block0 is placed and count becomes 1. At 2.4 s, block 11 is placed
                        // and count becomes 12. At 2.6 s, update 13 ends the wait. If a frame
                        // jumps from update 1 to 3, only the block for the old count is placed, so
                        // some indices are skipped.
                        int update = (int)(m_help_time * (5.0f));
                        if (update > m_help_count)
                        {
                            if (update > 12)
                            {
                                m_help_state = EHelpState.FADE_OUT;
                                m_help_time = 0;
                                m_help_count = 0;
                            }
                            else
                            {
                                // x is 37 + n·100.3, so blocks 0 to 11 run from 37 to about 1140
                                // at y 584. Each 128-pixel texture is scaled by 100.3/128 ≈ 0.78,
                                // so neighbouring blocks just touch. They are drawn grey at half
                                // alpha.
                                m_screen_element_mgr.CreateSpriteElement("help_block"+m_help_count.ToString(), "blockface_new_brushed", new Vector2(37 + (m_help_count * (38.3f + 62)), 584),
                                             new Vector2(38.3f+62, 38.3f+62) / new Vector2(128, 128), new Vector2(0, 0), 0.0f,
                                             new Color(128, 128, 128, 128), new Rectangle(0, 0, 1280, 720),
                                             SpriteEffects.None, 0.009f);
                                m_help_count = update;
                            }
                        }
                    }
                break;
                // The quick game gets its drop rate forced back to 2.0 and the quick high score.
                // m_quick_game sends its final score to m_quick_score, and m_helping stops Update
                // from calling this method again.
                case EHelpState.FADE_OUT:
                    if (m_help_time >= (1.0f / 1000.0f))
                    {
                        m_screen_element_mgr.GetTextElement("pause_text").SetPosition(new Vector2(270, 624));
                        m_screen_element_mgr.GetTextElement("pause_text").SetText("Press the A button to continue.");
                        m_help_state = EHelpState.FADE_IN;
                        m_helping = false;
                        m_quick_options_data.SetInfDropRate(2.0f);
                        m_gameplay = new MainGameplay(ref m_screen_element_mgr, ref m_input,
                                                      ref m_gfx, ref m_content, ref m_quick_options_data,
                                                      true, false, true);
                        m_gameplay.SetHiScore(m_quick_score);
                        m_quick_game = true;
                        m_help_time = 0.0f;
                    }
                break;
            }
        }

        /// <summary>
        /// Ends an I/O sequence. It clears m_io_result so Update stops polling, and only in the
        /// ENDING state does it return to IDLE. After a load, it continues into the path chosen on
        /// the title: the help screen for any code other than OPTIONS, or the options screen for
        /// OPTIONS. After a save, or when called from the failure path, it only clears the pending
        /// result.
        /// </summary>
        public void SaveStep(string id)
        {
            m_io_result = null;
            switch (m_io_state)
            {
                case EIOState.ENDING:
                    m_io_state = EIOState.IDLE;
                    if (m_save_type == ESaveType.LOADING)
                    {
                        m_title_gfx.Dispose();
                        m_title_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("titleblox");
                        m_alpha_gfx.Dispose();
                        m_alpha_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("alphablox");
                        m_batty_gfx.Dispose();
                        m_batty_gfx = null;
                        m_screen_element_mgr.DestroyScreenElement("battyblox");
                        if (m_title_code != TitleScreen.EReturnCode.OPTIONS)
                        {
                            SpriteElement help1 = m_screen_element_mgr.CreateSpriteElement("pause_bg", "Help_controls",
                                                       new Vector2(0, 0), .01f);
                            help1.SetScale(new Vector2(1280, 720) / new Vector2(1024, 512));
                            m_screen_element_mgr.CreateTextElement("pause_text", "Tsbb48",
                           "Loading the AardBloxX-O-Matic Dispenser...", new Vector2(152, 624),
                           new Vector2(.4f, .4f), new Vector2(0, 0), 0.0f,
                           new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                           SpriteEffects.None, 0.0095f, true);

                            m_helping = true;
                            m_help_state = EHelpState.FADE_IN;
                            m_help_time = 0.0f;

                            m_title.Dispose();
                        }
                        else
                        {
                                // HandleSaveLoad has already decoded these bytes into the options.
                                // They are applied once more here, just before the options screen
                                // reads them.
                                m_advanced_options_data.SetBlockTexture(m_save_bytes[4]);
                                m_advanced_options_data.SetBlockTint(m_save_bytes[5]);
                                m_advanced_options_data.SetInfWidth(m_save_bytes[6]);
                                m_advanced_options_data.SetInfHeight(m_save_bytes[7]);
                                m_advanced_options_data.SetInfDepth(m_save_bytes[8]);
                                m_advanced_options_data.SetInfSet(m_save_bytes[9]);
                                m_advanced_options_data.SetInfTheme(m_save_bytes[10]);
                                m_advanced_options_data.SetInfHud(m_save_bytes[11]);
                                m_advanced_options_data.SetInfDropRate(m_save_bytes[12] * 0.1f);
                                m_advanced_options_data.SetInfWeighted(m_save_bytes[13] == 0 ? false : true);

                            m_options = new OptionsScreen(ref m_screen_element_mgr, ref m_content, ref m_input,
                                                          ref m_advanced_options_data);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Update calls this while an asynchronous storage call is pending, and it advances one
        /// step each time that call completes. BEGINNING finishes the container open, then reads
        /// the file or encodes and writes the buffer. WAITING decodes a completed load, closes the
        /// file and container, and finishes through SaveStep. Any exception drops the stream and
        /// container, marks the card invalid and ends the sequence.
        /// </summary>
        private void HandleSaveLoad(GameTime time)
        {
            try 
            {
                if (m_io_result.IsCompleted)
                {

                    switch(m_io_state)
                    {
                        case EIOState.BEGINNING:
                            m_storage_container = m_storage_device.EndOpenContainer(m_io_result);
                            m_io_state = EIOState.WAITING;
                            switch (m_save_type)
                            {
                                case ESaveType.LOADING:

                                    // When a load finds no file, the file is created from the
                                    // current scores and options. The next WAITING step then
                                    // decodes the same bytes it just wrote, so the values
                                    // round-trip through the byte encoding.
                                    if (m_storage_container.FileExists("AardBloxX Game Data"))
                                    {
                                        m_game_data = m_storage_container.OpenFile("AardBloxX Game Data", FileMode.Open);
                                        // The read fills m_save_bytes in place, and the WAITING
                                        // step decodes it once this new result completes.
                                        m_io_result = m_game_data.BeginRead(m_save_bytes, 0, 18, null, null);
                                    
                                    }
                                    else
                                    {
                    
                                        m_game_data = m_storage_container.OpenFile("AardBloxX Game Data", FileMode.Create);
                                        // Big-endian: a score of 10000 (0x2710) becomes the bytes
                                        // 0, 0, 39, 16.
                                        m_save_bytes[0] = (byte)(m_advanced_score >> 24);
                                        m_save_bytes[1] = (byte)(m_advanced_score >> 16);
                                        m_save_bytes[2] = (byte)(m_advanced_score >> 8);
                                        m_save_bytes[3] = (byte)(m_advanced_score);
                                        m_save_bytes[4] = (byte)(m_advanced_options_data.GetBlockTextureIndex());
                                        m_save_bytes[5] = (byte)(m_advanced_options_data.GetBlockTintIndex());
                                        m_save_bytes[6] = (byte)(m_advanced_options_data.GetInfWidth());
                                        m_save_bytes[7] = (byte)(m_advanced_options_data.GetInfHeight());
                                        m_save_bytes[8] = (byte)(m_advanced_options_data.GetInfDepth());
                                        m_save_bytes[9] = (byte)(m_advanced_options_data.GetInfSet());
                                        m_save_bytes[10] = (byte)(m_advanced_options_data.GetInfTheme());
                                        m_save_bytes[11] = (byte)(m_advanced_options_data.GetInfHud());
                                        // Once an options game has been played, the drop rate
                                        // cached by HandleOptions is written; 2.0 becomes 20.
                                        if (m_hack_initialized)
                                            m_save_bytes[12] = (byte)(m_hack_cached_drop_rate*10.0f);
                                        else
                                            m_save_bytes[12] = (byte)(m_advanced_options_data.GetInfDropRate() * 10.0f);
                                        m_save_bytes[13] = (byte)(m_advanced_options_data.GetInfWeighted() ? 1 : 0);
                    
                                        m_save_bytes[14] = (byte)(m_quick_score >> 24);
                                        m_save_bytes[15] = (byte)(m_quick_score >> 16);
                                        m_save_bytes[16] = (byte)(m_quick_score >> 8);
                                        m_save_bytes[17] = (byte)(m_quick_score);
                                        m_io_result = m_game_data.BeginWrite(m_save_bytes, 0, 18, null, null);
                                        m_quick_game = false;
                                    }
                                    break;
                                case ESaveType.SAVING:
                                    // OpenOrCreate with an 18-byte write replaces the first 18
                                    // bytes of an existing file in place.
                                    m_game_data = m_storage_container.OpenFile("AardBloxX Game Data", FileMode.OpenOrCreate);
                                    m_save_bytes[0] = (byte)(m_advanced_score >> 24);
                                    m_save_bytes[1] = (byte)(m_advanced_score >> 16);
                                    m_save_bytes[2] = (byte)(m_advanced_score >> 8);
                                    m_save_bytes[3] = (byte)(m_advanced_score);
                                    m_save_bytes[4] = (byte)(m_advanced_options_data.GetBlockTextureIndex());
                                    m_save_bytes[5] = (byte)(m_advanced_options_data.GetBlockTintIndex());
                                    m_save_bytes[6] = (byte)(m_advanced_options_data.GetInfWidth());
                                    m_save_bytes[7] = (byte)(m_advanced_options_data.GetInfHeight());
                                    m_save_bytes[8] = (byte)(m_advanced_options_data.GetInfDepth());
                                    m_save_bytes[9] = (byte)(m_advanced_options_data.GetInfSet());
                                    m_save_bytes[10] = (byte)(m_advanced_options_data.GetInfTheme());
                                    m_save_bytes[11] = (byte)(m_advanced_options_data.GetInfHud());
                                    if (m_hack_initialized)
                                        m_save_bytes[12] = (byte)(m_hack_cached_drop_rate * 10.0f);
                                    else
                                        m_save_bytes[12] = (byte)(m_advanced_options_data.GetInfDropRate() * 10.0f);
                                    m_save_bytes[13] = (byte)(m_advanced_options_data.GetInfWeighted() ? 1 : 0);
                    
                                    m_save_bytes[14] = (byte)(m_quick_score >> 24);
                                    m_save_bytes[15] = (byte)(m_quick_score >> 16);
                                    m_save_bytes[16] = (byte)(m_quick_score >> 8);
                                    m_save_bytes[17] = (byte)(m_quick_score);
                                    m_io_result = m_game_data.BeginWrite(m_save_bytes, 0, 18, null, null);
                                    break;

                            }
                            break;
                        case EIOState.WAITING:
                            switch (m_save_type)
                            {
                                case ESaveType.LOADING:
                                    // Rebuilds the score from big-endian bytes: 0, 0, 39, 16 gives
                                    // (39 << 8) | 16 = 10000.
                                    m_advanced_score = (m_save_bytes[0] << 24)
                                              | (m_save_bytes[1] << 16)
                                              | (m_save_bytes[2] << 8)
                                              | (m_save_bytes[3]);
                                    m_advanced_options_data.SetBlockTexture(m_save_bytes[4]);
                                    m_advanced_options_data.SetBlockTint(m_save_bytes[5]);
                                    m_advanced_options_data.SetInfWidth(m_save_bytes[6]);
                                    m_advanced_options_data.SetInfHeight(m_save_bytes[7]);
                                    m_advanced_options_data.SetInfDepth(m_save_bytes[8]);
                                    m_advanced_options_data.SetInfSet(m_save_bytes[9]);
                                    m_advanced_options_data.SetInfTheme(m_save_bytes[10]);
                                    m_advanced_options_data.SetInfHud(m_save_bytes[11]);
                                    m_advanced_options_data.SetInfDropRate(m_save_bytes[12] * 0.1f);
                                    m_advanced_options_data.SetInfWeighted(m_save_bytes[13] == 0 ? false : true);

                                    // The quick-game score is decoded from bytes 14–17 in the same
                                    // way.
                                    m_quick_score = (m_save_bytes[14] << 24)
                                              | (m_save_bytes[15] << 16)
                                              | (m_save_bytes[16] << 8)
                                              | (m_save_bytes[17]);

                                    break;
                                case ESaveType.SAVING:
                                    break;
                            }

                            // The file stream is closed before its container is disposed, and both
                            // references are cleared so a later open starts from nothing.
                            m_game_data.Close();
                            m_game_data.Dispose();
                            m_game_data = null;
                            m_storage_container.Dispose();
                            m_storage_container = null;
                            // Setting ENDING before calling SaveStep makes the after-load screen
                            // change happen in this same frame.
                            m_io_state = EIOState.ENDING;
                            SaveStep("");
                            break;
                    }
                }
            }
            catch
            {
                // The failure path leaves m_io_state as it was. SaveStep only clears m_io_result,
                // and the invalid card makes the suspended title reset its storage flags and
                // rebuild.
                m_game_data = null;
                m_storage_container = null;
                m_card_valid = ECardSelectValid.CARD_INVALID;
                SaveStep("");
            }
        }

        /// <summary>
        /// Advances the intro bumper every frame until it reports DONE. It then builds the Press
        /// Start screen: a black fader scaled by (0.025/0.8)·(1280, 720) = (40, 22.5) that animates
        /// to transparent, the prompt text, the background, the title music and the three block
        /// animators. Releasing the bumper stops Update from calling this again and lets
        /// HandleInput accept presses.
        /// </summary>
        public void HandleBumper(GameTime time, bool active)
        {
            m_guide_pad += (float)time.ElapsedGameTime.TotalSeconds;
            IntroBumper.EBumperStatus status = m_bumper.Update(time, active);
            if (status == IntroBumper.EBumperStatus.DONE)
            {
                m_screen_element_mgr.CreateSpriteElement("fader", "white", new Vector2(0, 0),
                                                                          (0.025f / 0.8f) * new Vector2(1280, 720),
                                                                           new Vector2(0, 0), 0.0f,
                                                                           new Color(0, 0, 0, 255),
                                                                           new Rectangle(0, 0, 1280, 720),
                                                                           SpriteEffects.None, 0.1f);
                m_screen_element_mgr.GetSpriteElement("fader").SetColorAnim(
                      new ColorAnimParam(new Color(0, 0, 0, 255), new Vector4(0),
                      new Color(0, 0, 0, 0), 1.0f));

                m_screen_element_mgr.CreateTextElement("press_start", "contm48",
                    "Press Start", new Vector2(480, 520),
                    new Vector2(1, 1), new Vector2(0, 0), 0.0f,
                    new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                    SpriteEffects.None, 0.3f, true);
                m_screen_element_mgr.CreateSpriteElement("startbg", "brushed2", new Vector2(0, 0),
                                new Vector2(1280, 720) / new Vector2(1024, 512), new Vector2(0, 0), 0.0f,
                                new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720),
                                SpriteEffects.None, 0.999999f);

                MediaPlayer.Play(m_content.Load<Song>("Title"));
                m_title_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "titleblox2",
                                                              0.0001f * new Vector2(0, 0));

                m_alpha_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "alphablox",
                                                     0.0001f * new Vector2(0, 0));

                m_batty_gfx = new Tex2DBlockAnimator(ref m_content, ref m_gfx, "battyblox",
                                                     0.0001f * new Vector2(0, 0));

                m_bumper.Dispose();
                m_bumper = null;
            }
        }
        /// <summary>
        /// Per-frame entry point that returns true once QUIT has been chosen. Storage I/O and the
        /// bumper run even when inactive. Everything else is skipped while inactive unless a
        /// selector is pending, so its result is still collected. The order matters: a splash
        /// created by HandleGameplay, or a title created by HandleInfoSplash, is updated later in
        /// the same frame.
        /// </summary>
        public bool Update(GameTime time, bool active)
        {
            if(null != m_io_result)
                HandleSaveLoad(time);
            if (null != m_bumper)
                HandleBumper(time, active);
            if ((false == active) || (false == m_active))
            {
                if (null == m_device_result)
                    return m_disposed;
            }
            if (m_helping)
                HandleHelp(time, active);
            if (null != m_gameplay)
                HandleGameplay(time, active);
            if (null != m_info_splash)
                HandleInfoSplash(time);
            if (null != m_title)
                HandleTitleScreen(time);
            // Before Start is pressed, this keeps the animators running. After that,
            // HandleTitleScreen updates them, so they are never updated twice in one frame.
            if (!m_start_pressed)
                HandlePressStart(time);

            return m_disposed;
        }
        /// <summary>
        /// The listener registered in the constructor, which returns true when it consumes an
        /// event. Presses are ignored while the bumper runs. The first Start press swaps the Press
        /// Start screen for the title menu, and later Start presses fall through. LB in trial mode,
        /// on a title that allows buying and is not suspended, suspends it and starts the
        /// marketplace flow.
        /// </summary>
        public bool HandleInput(InputEvent input_event)
        {
            switch (input_event.m_motion)
            {
                case InputEvent.Motion.PRESS:
                    if (null != m_bumper)
                        return false;
                    if (input_event.m_type == InputEvent.Type.BUTTON_START)
                    {
                        if (!m_start_pressed)
                        {
                            m_start_pressed = true;
                            m_screen_element_mgr.DestroyTextElement("press_start");
                            m_screen_element_mgr.DestroyScreenElement("startbg");
                            m_title = new TitleScreen(ref m_screen_element_mgr, ref m_content, ref m_input);
                            return true;
                        }
                    }
                    else if ((input_event.m_type == InputEvent.Type.BUTTON_LB) &&
                             (m_start_pressed) &&
                             (true == Guide.IsTrialMode) &&
                             (null != m_title) &&
                             (m_title.GetBuyAllowed()) &&
                             (false == m_title.Suspended()))
                    {
                        m_title.Suspend();
                        m_title_code = TitleScreen.EReturnCode.BUY;
                        m_guide_pad = 0;
                        m_guide_mode = EGuideMode.MARKETPLACE;
                        TryHandleBuy();
                        return true;
                    }
                    break;
                case InputEvent.Motion.RELEASE:
                    break;
            }
            return false;
        }
        /// <summary>
        /// Draws gameplay, then renders each live animator into its active target and points that
        /// sprite's Diffuse at the other target of the pair. It then swaps every pair, clears the
        /// back buffer and draws all screen elements. Because the swap comes after Diffuse is set,
        /// each sprite shows the target filled on the previous frame; on the first frame that
        /// target is still empty.
        /// </summary>
        public void Draw()
        {
            if (null != m_gameplay)
                m_gameplay.Draw();
            if (null != m_wipe)
            {
                // When a wipe exists, it is drawn into the title target in place of the title
                // animator.
                m_gfx.GraphicsDevice.SetRenderTarget(m_active_title_target);
                 m_gfx.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
                       new Vector4(0, 0, 0, 0), 1000, 0);
                 m_wipe.Draw();
                 m_gfx.GraphicsDevice.SetRenderTarget(null);

                 m_screen_element_mgr.GetSpriteElement("titleblox").SetFXParam(
                                 new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_title_target));
            }
            else if (null != m_title_gfx)
            {
                 m_gfx.GraphicsDevice.SetRenderTarget(m_active_title_target);
                 m_gfx.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
                       new Vector4(0, 0, 0, 0), 10, 0);
                 m_title_gfx.Draw();
                 m_gfx.GraphicsDevice.SetRenderTarget(null);

                 m_screen_element_mgr.GetSpriteElement("titleblox").SetFXParam(
                                 new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_title_target));
            }
            if (null != m_alpha_gfx)
            {
                m_gfx.GraphicsDevice.SetRenderTarget(m_active_alpha_target);
                m_gfx.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
                       new Vector4(0, 0, 0, 0), 10, 0);
                m_alpha_gfx.Draw();
                m_gfx.GraphicsDevice.SetRenderTarget(null);

                m_screen_element_mgr.GetSpriteElement("alphablox").SetFXParam(
                                new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_alpha_target));
            }
            if (null != m_batty_gfx)
            {
                m_gfx.GraphicsDevice.SetRenderTarget(m_active_batty_target);
                m_gfx.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
                       new Vector4(0, 0, 0, 0), 10, 0);
                m_batty_gfx.Draw();
                m_gfx.GraphicsDevice.SetRenderTarget(null);

                m_screen_element_mgr.GetSpriteElement("battyblox").SetFXParam(
                                new SpriteElement.SSpriteFXParam("Diffuse",
                                                          SpriteElement.ESpriteFXParamType.TEXTURE2D,
                                                          m_sprite_batty_target));
            }
            if (null != m_save_gfx)
            {
                m_gfx.GraphicsDevice.SetRenderTarget(m_active_save_target);
                m_gfx.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
                       new Vector4(0, 0, 0, 0), 10, 0);
                m_save_gfx.Draw();
                m_gfx.GraphicsDevice.SetRenderTarget(null);
            }

            // The swap comes after all rendering, so the next frame writes into the target that
            // was just sampled. The two members of each pair are always different targets.
            m_target_swap = !m_target_swap;
            m_active_title_target = m_target_swap ? m_title_target1 : m_title_target0;
            m_sprite_title_target = m_target_swap ? m_title_target0 : m_title_target1;

            m_active_alpha_target = m_target_swap ? m_alpha_target1 : m_alpha_target0;
            m_sprite_alpha_target = m_target_swap ? m_alpha_target0 : m_alpha_target1;

            m_active_batty_target = m_target_swap ? m_batty_target1 : m_batty_target0;
            m_sprite_batty_target = m_target_swap ? m_batty_target0 : m_batty_target1;

            m_active_save_target = m_target_swap ? m_save_target1 : m_save_target0;
            m_sprite_save_target = m_target_swap ? m_save_target0 : m_save_target1;

            m_gfx.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target,
                       new Vector4(0, 0, 0, 0), 1000000, 0);
            m_screen_element_mgr.Draw();

        }

        /// <summary>
        /// Outcome of the latest storage attempt. CARD_VALID is set when a selector returns, with
        /// or without a device. CARD_INVALID is set when a selector is overdue, a container open
        /// returns null, or I/O throws, and it makes a suspended title reset its storage flags.
        /// </summary>
        enum ECardSelectValid
        {
            CARD_NO_ATTEMPT,
            CARD_VALID,
            CARD_INVALID,
            CARD_COUNT
        }
        /// <summary>
        /// FADE_IN and FADE_OUT wait only a thousandth of a second, so at normal frame rates each
        /// lasts a single frame. WAITING spans the block countdown.
        /// </summary>
        enum EHelpState
        {
            FADE_IN,
            WAITING,
            FADE_OUT,
            HELP_STATE_COUNT
        }
        /// <summary>
        /// An I/O sequence goes BEGINNING (open the container, start the transfer), then WAITING
        /// (the transfer is done, decode and close), then ENDING, which SaveStep turns back into
        /// IDLE.
        /// </summary>
        enum EIOState
        {
            IDLE,
            BEGINNING,
            WAITING,
            ENDING,
            STATE_COUNT
        }
        /// <summary>
        /// Chooses what the BEGINNING and WAITING steps do. LOADING reads or creates the file and
        /// decodes it, while SAVING encodes and writes the buffer.
        /// </summary>
        enum ESaveType
        {
            NONE,
            LOADING,
            SAVING,
            TYPE_COUNT
        }
        private GraphicsDeviceManager m_gfx;
        private ScreenElementMgr m_screen_element_mgr;
        private InputManager m_input;
        private ContentManager m_content;
        private OptionsData m_demo_options_data;
        private OptionsData m_quick_options_data;
        private OptionsData m_advanced_options_data;
        private IntroBumper m_bumper;
        private MainGameplay m_gameplay;
        private TitleScreen m_title;
        /// <summary>
        /// The title return code that started the current suspension: INFINITE, OPTIONS or BUY.
        /// </summary>
        private TitleScreen.EReturnCode m_title_code;
        private OptionsScreen m_options;
        private bool m_disposed;
        private bool m_start_pressed;
        private InfoSplashScreen m_info_splash;

        private bool m_target_swap;
        private RenderTarget2D m_title_target0;
        private RenderTarget2D m_title_target1;
        private RenderTarget2D m_alpha_target0;
        private RenderTarget2D m_alpha_target1;
        private RenderTarget2D m_batty_target0;
        private RenderTarget2D m_batty_target1;
        private RenderTarget2D m_save_target0;
        private RenderTarget2D m_save_target1;
        /// <summary>
        /// The active field of each pair is the target being drawn into this frame, and the sprite
        /// field is the one bound to the sprite. Draw reassigns both after every frame.
        /// </summary>
        private RenderTarget2D m_active_title_target;
        private RenderTarget2D m_sprite_title_target;
        private RenderTarget2D m_active_alpha_target;
        private RenderTarget2D m_sprite_alpha_target;
        private RenderTarget2D m_active_batty_target;
        private RenderTarget2D m_sprite_batty_target;
        private RenderTarget2D m_active_save_target;
        private RenderTarget2D m_sprite_save_target;
        private Tex2DBlockAnimator m_title_gfx;
        private Tex2DBlockAnimator m_alpha_gfx;
        private Tex2DBlockAnimator m_batty_gfx;
        private Tex2DBlockAnimator m_save_gfx;
        private Effect m_title_edge_effect;

        private StorageDevice m_storage_device; 
        private int m_advanced_score;
        private int m_quick_score;
        /// <summary>
        /// True only for the quick game started by HandleHelp. It decides which high-score slot a
        /// lost game updates.
        /// </summary>
        private bool m_quick_game;
       
        private Stream m_game_data;
        private bool m_active;
      

        /// <summary>
        /// Pending device selector. The STORAGE state polls it after the one-second grace period,
        /// and Update keeps running its handlers while it is set, even when inactive.
        /// </summary>
        IAsyncResult m_device_result;
        /// <summary>
        /// Pending container open, read or write. Any non-null value makes Update call
        /// HandleSaveLoad, and SaveStep clears it.
        /// </summary>
        IAsyncResult m_io_result;
        StorageContainer m_storage_container;
        bool m_no_save;
        bool m_save_obtained;
        ECardSelectValid m_card_valid;

        EGuideMode m_guide_mode;
        EIOState m_io_state;
        ESaveType m_save_type;
        byte[] m_save_bytes;
        /// <summary>
        /// Seconds counted since a Guide wait began. STORAGE compares it with 1.0 before polling
        /// the selector.
        /// </summary>
        float m_guide_pad;

        float m_help_time;
        bool m_helping;
        int m_help_count;
        EHelpState m_help_state;

        Song m_song;
        /// <summary>
        /// Set by HandleOptions when an options game starts, and read by both encode paths in
        /// HandleSaveLoad.
        /// </summary>
        float m_hack_cached_drop_rate;
        bool m_hack_initialized;
    

        StorageDeviceManager m_storage;
        /// <summary>
        /// When set, Draw renders this into the title target instead of the title animator.
        /// HandlePressStart and HandleTitleScreen update it.
        /// </summary>
        BlockWiper m_wipe;
    }
}
