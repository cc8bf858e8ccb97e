/*
 * Runs one play session of a 3D falling-piece well game: it builds the board, pieces, cameras,
 * HUD, music and sound, then moves play through a small state machine of play, pause and level
 * outro until it ends in a win, a loss or a finished demo. The owner must call the constructor,
 * then call Update and Draw once per frame, and watch Disposing/GetDisposeCode to learn when and
 * how the session ended before it calls Dispose. LevelData, Well and Piece report back through
 * callbacks (LevelDone, GameDone, FaceDropped, PieceRotated, IncreaseScore), and those callbacks
 * change the shared score, state and timer fields. Rendering renders into paired render targets
 * whose roles swap on each Draw, and named screen elements display those targets. Demo mode
 * replays a fixed timed list of button presses against a fixed-seed random piece sequence.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace EvmeRo
{
	/// <summary>
	/// Owns one gameplay session. Many members are looked up by string name in the shared
	/// ScreenElementMgr, so the names used in NewLevel, Draw, CleanUp and Dispose must stay in
	/// step: an element created under one name has to be destroyed under the same name.
	/// </summary>
	public class MainGameplay
	{
		/// <summary>
		/// True when the session was built with demo=true. In that mode the HUD value boxes are
		/// skipped and pieces are driven by the scripted input list.
		/// </summary>
		public bool GetDemoMode() { return m_demo_mode; }

		/// <summary>
		/// Becomes true when the session starts to end: a loss, a final win, the end of the demo
		/// script, a demo skip, or a quit from the pause screen. Update keeps running in this state
		/// only to settle m_dispose_code.
		/// </summary>
		public bool Disposing() { return m_disposing; }
		/// <summary>
		/// Holds the end reason. Update may change it over several frames while Disposing is true,
		/// so the caller should read it after the end sound has had time to finish.
		/// </summary>
		public EDisposeCode GetDisposeCode() { return m_dispose_code; }

		/// <summary>
		/// True only after Dispose has run. Update, Draw, NewLevel and LevelDone all return at once
		/// when it is set.
		/// </summary>
		public bool Disposed() { return m_disposed; }

		/// <summary>
		/// Tears down everything the session made. Every object that LevelDone can null is checked
		/// for null first, because Dispose may run after a level outro has already released them.
		/// Unregistering HandleInput stops the input manager from calling back into a dead session.
		/// The last step moves the flags from disposing to disposed.
		/// </summary>
		public void Dispose()
		{
			// CleanUp goes first. It removes the per-level elements (HUD art, well sprites, gears,
			// bubbles), and the lines below then remove the elements that the constructor and the
			// pause screen create.
			CleanUp();
			MediaPlayer.Stop();
			m_song = null;
			if (m_piece != null)
			{
				m_piece.Dispose();
			}
			if (m_next_piece != null)
			{
				m_next_piece.Dispose();
			}
			if (m_well != null)
			{
				m_well.Dispose();
			}
			if (m_camera != null)
			{
				m_camera.Dispose();
			}
			if (m_mini_camera != null)
			{
				m_mini_camera.Dispose();
			}
			if (m_next_camera != null)
			{
				m_next_camera.Dispose();
			}
			m_se_mgr.DestroyScreenElement("pause_bg");
			m_se_mgr.DestroyTextElement("pause_text");
			m_se_mgr.DestroyTextElement("stagetext");
			m_se_mgr.DestroyTextElement("settext");
			m_se_mgr.DestroyTextElement("slabtext");
			m_se_mgr.DestroyTextElement("sscoretext");
			m_se_mgr.DestroyTextElement("tscoretext");
			m_se_mgr.DestroyTextElement("stagedtext");
			m_se_mgr.DestroyTextElement("setdtext");
			m_se_mgr.DestroyTextElement("slabdtext");
			m_se_mgr.DestroyTextElement("sscoredtext");
			m_se_mgr.DestroyTextElement("tscoredtext");
			m_se_mgr.DestroyScreenElement("stagebg");
			m_se_mgr.DestroyScreenElement("setbg");
			m_se_mgr.DestroyScreenElement("slabbg");
			m_se_mgr.DestroyScreenElement("sscorebg");
			m_se_mgr.DestroyScreenElement("tscorebg");
			m_se_mgr.DestroyScreenElement("stagedbg");
			m_se_mgr.DestroyScreenElement("setdbg");
			m_se_mgr.DestroyScreenElement("slabdbg");
			m_se_mgr.DestroyScreenElement("sscoredbg");
			m_se_mgr.DestroyScreenElement("tscoredbg");
			m_se_mgr.DestroyScreenElement("nexttext");
			m_se_mgr.DestroyScreenElement("welltext");
			m_se_mgr.DestroyScreenElement("welldrop");
			m_se_mgr.DestroyScreenElement("nextdrop");
			m_se_mgr.DestroyScreenElement("mini_well");
			m_se_mgr.DestroyScreenElement("next_piece");
			m_se_mgr.DestroyScreenElement("hud");
			m_se_mgr.DestroyScreenElement("pause_bg");
			// This must pair with the RegisterListener call in the constructor, or the input
			// manager would keep calling HandleInput after disposal.
			m_input.UnregisterListener(HandleInput);
			m_disposing = false;
			m_disposed = true;
		}


		/// <summary>
		/// Builds the session in dependency order: flags and the demo script, options and LevelData
		/// with its callbacks, render targets, content effects, HUD boxes from the layout, the
		/// input listener, audio, and last the first level through NewLevel. The render-target and
		/// audio fields must be set before NewLevel runs, because NewLevel reads them. start_paused
		/// makes the session open in PAUSED and keeps the music silent until the player presses A.
		/// </summary>
		public MainGameplay(ref ScreenElementMgr se, ref InputManager input, ref GraphicsDeviceManager gfx, ref ContentManager content, ref OptionsData options, bool infinite, bool demo, bool start_paused)
		{
			m_unpausing = false;
			m_simul_slab_count = 0;
			m_quit = 0;
			m_demo_mode = demo;

			// In demo mode the listener ignores real presses. Only START gets through, and it ends
			// the demo, so scripted events are the only thing that moves pieces.
			m_block_input = demo;
			
			m_started_paused = start_paused;

			// The "Demo Mode" label is created here, but its alpha is flipped every 5 seconds in
			// Update and it is destroyed by CleanUp.
			if (demo)
			{
                se.CreateTextElement("demowarn", "tsbb48", "Demo Mode", new Vector2(355.0f, 312.0f), new Vector2(0.94f), new Vector2(0.0f, 0.0f), 0.0f,
									new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.101f, true);


				// Each entry is a button and the number of seconds since the session began at
				// which it fires. Update fires at most one entry per frame, once m_time passes
				// that entry's time, so the times must rise from entry to entry.
				m_demo_input = new List<SDemoInput>(16);

				m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 0.5f));
				m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 1.0f));
				m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 1.5f));
				m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_Y, 2.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 2.5f));

                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 3.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 4.0f));
				m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_B, 4.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 5.0f));
				m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 5.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 6.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 7.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 8.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_Y, 8.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 9.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 10.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_B, 10.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 11.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 11.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 12.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 12.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 13.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RB, 14.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 14.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 15.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 15.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 16.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_LB, 17.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 17.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 18.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 18.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_A, 19.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 20.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 21.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_Y, 21.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 22.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 22.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 23.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 24.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_Y, 24.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_B, 25.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_B, 25.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 26.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 26.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 27.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RB, 27.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 28.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 28.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 29.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 29.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 30.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 30.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RB, 31.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 32.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 32.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_RIGHT, 33.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 33.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 34.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 34.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 35.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 36.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 36.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_A, 37.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_UP, 38.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 38.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RB, 39.5f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.DPAD_LEFT, 40.0f));
                m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_RS, 41.0f));

				// These two entries end the script. The BUTTON_NONE at 45 s gives a pause after
				// the last real press. The entry with a negative time is the marker that Update
				// checks to end the demo. For example, once m_time passes 45, m_demo_index moves
				// onto the -1 entry, and that same frame Update sets DEMO_DONE and starts
				// disposal.
				m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_NONE, 45.0f));
				m_demo_input.Add(new SDemoInput(InputEvent.Type.BUTTON_NONE, -1.0f));
				
				m_demo_index = 0;
			}
			
                    // These are the animated width and wavelength for the wobble shader. Both
                    // start out fixed at 64 and 16, FaceDropped replaces them with moving
                    // animations, GameplayUpdate advances them, and Draw copies their current
                    // values into the wellwobble element.
                    m_cos_width = new FloatAnimParam(64.0f, 0.0f, 64.0f, 0.0f);
                    m_cos_wavelength = new FloatAnimParam(16.0f, 0.0f, 16.0f, 0.0f);

			m_song = null;

			m_win = false;

			m_options = options;
			// The infinite flag is stored in the shared options before LevelData is built from
			// those options. NewLevel then reads it back to choose the HUD style.
			m_options.SetInfinite(infinite);

			m_state = EGameplayState.GAMEPLAY;

			m_gfx = gfx;
			// LevelData is created with 20 and starts at stage 0. Its level-done and game-done
			// callbacks drive the outro state machine and the m_win flag.
			m_level_data = new LevelData(20, ref options);
			m_level_data.SelectStage(0);
			m_level_data.SetLevelDoneCallback(LevelDone);
			m_level_data.SetGameDoneCallback(GameDone);
			// There are pairs of targets for the piece, well, mini well, next piece and two tunnel
			// layers. On each frame one target of a pair is drawn into (active) while the other is
			// shown by a sprite. The sizes are 256 or 512 square. The four blur targets are not
			// paired.
			m_piece_target0 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_piece_target1 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_well_target0 = new RenderTarget2D(m_gfx.GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_well_target1 = new RenderTarget2D(m_gfx.GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_mini_well_target0 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_mini_well_target1 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_next_piece_target0 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_next_piece_target1 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth16);
			m_blur_target0 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_blur_target1 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_blur_target2 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_blur_target3 = new RenderTarget2D(m_gfx.GraphicsDevice, 256, 256, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_tunnel_target0 = new RenderTarget2D(m_gfx.GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_tunnel_target1 = new RenderTarget2D(m_gfx.GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_tunnel_target2 = new RenderTarget2D(m_gfx.GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_tunnel_target3 = new RenderTarget2D(m_gfx.GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24);
			m_content = content;
			m_se_mgr = se;
			m_input = input;


			// This matches the first frame to the roles that Draw re-derives after every flip.
			// With swap false, target0 of each pair is active and target1 is shown.
			m_target_swap = false;
			m_active_well_target = (m_target_swap ? m_well_target1 : m_well_target0);
			m_sprite_well_target = (m_target_swap ? m_well_target0 : m_well_target1);
			m_active_mini_well_target = (m_target_swap ? m_mini_well_target1 : m_mini_well_target0);
			m_sprite_mini_well_target = (m_target_swap ? m_mini_well_target0 : m_mini_well_target1);
			m_active_next_target = (m_target_swap ? m_next_piece_target1 : m_next_piece_target0);
			m_sprite_next_target = (m_target_swap ? m_next_piece_target0 : m_next_piece_target1);
			m_active_piece_target = (m_target_swap ? m_piece_target1 : m_piece_target0);
			m_sprite_piece_target = (m_target_swap ? m_piece_target0 : m_piece_target1);
			m_active_tunnel0_target = (m_target_swap ? m_tunnel_target1 : m_tunnel_target0);
			m_sprite_tunnel0_target = (m_target_swap ? m_tunnel_target0 : m_tunnel_target1);
			// The second tunnel layer uses targets 2 and 3, so the two tunnel layers never share a
			// texture.
			m_active_tunnel1_target = (m_target_swap ? m_tunnel_target3 : m_tunnel_target2);
			m_sprite_tunnel1_target = (m_target_swap ? m_tunnel_target2 : m_tunnel_target3);

			m_hblur_effect = m_content.Load<Effect>("hblur");
			m_vblur_effect = m_content.Load<Effect>("vblur");
			m_piece_effect = m_content.Load<Effect>("pieceedge");
			m_sprite_effect = m_content.Load<Effect>("sprite");

			// The layout supplies position, scale, colour and font for each HUD box. Every box
			// below follows one pattern: a value background and value text are created outside
			// demo mode, and an optional label background and label text are created when
			// m_use_desc is set.
			SGameplayHUDLayout layout = m_level_data.GetHUDLayout();

			SHudItem stage = layout.m_stage;
			SHudItem set = layout.m_set;
			SHudItem slab = layout.m_slab;
			SHudItem sscore = layout.m_sscore;
			SHudItem tscore = layout.m_tscore;

// The value boxes exist only outside demo mode. GameplayUpdate refreshes their text under the same
// condition, so both places have to agree on the demo check.
if (!m_demo_mode) {
			m_se_mgr.CreateSpriteElement("stagebg", "white", stage.m_bg.m_pos, stage.m_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											stage.m_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			// The final flag passed here is false only when the layout's HUD index is 0. This same
			// expression is repeated on every HUD text element.
			m_se_mgr.CreateTextElement("stagetext", stage.m_font, m_level_data.GetStageNum().ToString(), stage.m_item.m_pos, stage.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											stage.m_item.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
}
			if(stage.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("stagedbg", "white", stage.m_desc_bg.m_pos, stage.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												stage.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
				m_se_mgr.CreateTextElement("stagedtext", stage.m_label_font, "Stage:", stage.m_desc_text.m_pos, stage.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												stage.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			}

if (!m_demo_mode) {
			m_se_mgr.CreateSpriteElement("setbg", "white", set.m_bg.m_pos, set.m_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											set.m_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			m_se_mgr.CreateTextElement("settext", set.m_font, m_level_data.GetSetName(), set.m_item.m_pos, set.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											set.m_item.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
}
			if(set.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("setdbg", "white", set.m_desc_bg.m_pos, slab.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												slab.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
				m_se_mgr.CreateTextElement("setdtext", set.m_label_font, "Set:", set.m_desc_text.m_pos, set.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												slab.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			}

if (!m_demo_mode) {
			m_se_mgr.CreateSpriteElement("slabbg", "white", slab.m_bg.m_pos, slab.m_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											slab.m_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			m_se_mgr.CreateTextElement("slabtext", set.m_font, m_level_data.GetRemainingSlabs().ToString(), slab.m_item.m_pos, slab.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											slab.m_item.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
}
			if(slab.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("slabdbg", "white", slab.m_desc_bg.m_pos, slab.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												slab.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
				m_se_mgr.CreateTextElement("slabdtext", slab.m_label_font, "Slab Count:", slab.m_desc_text.m_pos, slab.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												slab.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			}

if (!m_demo_mode) {
			m_se_mgr.CreateSpriteElement("sscorebg", "white", sscore.m_bg.m_pos, sscore.m_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											sscore.m_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			m_se_mgr.CreateTextElement("sscoretext", sscore.m_font, m_level_data.GetStageScore().ToString(), sscore.m_item.m_pos, sscore.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											sscore.m_item.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
}
			if(sscore.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("sscoredbg", "white", sscore.m_desc_bg.m_pos, sscore.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												sscore.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
				m_se_mgr.CreateTextElement("sscoredtext", sscore.m_label_font, "Stage Score:", sscore.m_desc_text.m_pos, sscore.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												sscore.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			}

if (!m_demo_mode) {
			m_se_mgr.CreateSpriteElement("tscorebg", "white", tscore.m_bg.m_pos, tscore.m_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											tscore.m_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			m_se_mgr.CreateTextElement("tscoretext", tscore.m_font, m_level_data.GetHiScore().ToString(), tscore.m_item.m_pos, tscore.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											tscore.m_item.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
}
			if(tscore.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("tscoredbg", "white", tscore.m_desc_bg.m_pos, tscore.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												tscore.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
				m_se_mgr.CreateTextElement("tscoredtext", tscore.m_label_font, "Hi Score:", tscore.m_desc_text.m_pos, tscore.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f, 
												tscore.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			}
			
			// Input registration happens before NewLevel, so a press can arrive during the first
			// frames. HandleInput treats m_block_input and m_started_paused as its guards for
			// that.
			m_input.RegisterListener(HandleInput);

			m_elapsed_time = 0.0f;
			// Each sound that is later played by name is loaded here, and PlaySoundEffect and
			// IsPlaying use these same keys.
			m_audio = new AudioManager(ref m_content);
			m_audio.LoadSoundEffect("Fail");
			m_audio.LoadSoundEffect("BlockedRotate");
			m_audio.LoadSoundEffect("PieceDrop");
			m_audio.LoadSoundEffect("WellDrop");
			m_audio.LoadSoundEffect("LevelDone");
			m_audio.LoadSoundEffect("Rotate_a");
			m_audio.LoadSoundEffect("Rotate_b");
			m_audio.LoadSoundEffect("Selection");
			m_audio.LoadSoundEffect("Thud");

			NewLevel();

			// The analog delay is set to a tenth of a second. It is passed to the shared input
			// manager.
			m_input.SetAnalogDelay(1.0f / 10.0f);
		}

		/// <summary>
		/// Builds one level on top of the current LevelData stage. It swaps the music when the
		/// effect type changes, creates the three cameras and the well, rolls the current and next
		/// pieces, then creates the screen elements for the stage's well effect, the mini well, the
		/// next-piece preview and the HUD art. The caller must run CleanUp before calling this
		/// again, because every named element here is created afresh.
		/// </summary>
		private void NewLevel()
		{
			if (m_disposed || m_disposing)
			{
				return;
			}

			Vector3 pos;
			Vector3 tar;

			// Music is changed only when LevelData reports that the effect changed. That keeps a
			// song playing without a restart across stages that share an effect.
			if (m_level_data.GetEffectChanged())
			{
				MediaPlayer.Stop();
				if (m_song != null)
				{
					m_song.Dispose();
					m_song = null;
				}
				MediaPlayer.IsRepeating = true;

				LevelData.EWellEffect effect = m_level_data.GetEffectType();
				switch (effect)
				{
				case LevelData.EWellEffect.NORMAL:
				case LevelData.EWellEffect.RETRO:
					m_song = m_content.Load<Song>("tunnel_music");
					break;
				case LevelData.EWellEffect.BLUR:
					m_song = m_content.Load<Song>("tunnel_music");
					break;
				case LevelData.EWellEffect.RADIOACTIVE:
					m_song = m_content.Load<Song>("tunnel_music");
					break;
				case LevelData.EWellEffect.TUNNEL:
					m_song = m_content.Load<Song>("tunnel_music");
					break;
				case LevelData.EWellEffect.UNDERWATER:
					m_song = m_content.Load<Song>("tunnel_music");
					break;
				case LevelData.EWellEffect.DESERT:
					m_song = m_content.Load<Song>("tunnel_music");
					break;
				}

				// A session that starts paused loads the song but does not play it. HandleInput
				// starts it when the player presses A to leave that first pause.
				if(m_song != null && !m_song.IsDisposed && !m_started_paused)
				{
					MediaPlayer.Volume = 0.5f;
					MediaPlayer.Play(m_song);
				}
			}

			// The main camera sits in front of the well and below it, and looks up along +Y across
			// the larger of the two face sizes. For example, with a 5 by 5 well the position is
			// (5.02, -8.65, 5) and the target is (5.02, 5, 5).
			pos = new Vector3((float)m_level_data.GetWellWidth() + 0.02f, -(float)(Math.Max(m_level_data.GetWellWidth(), m_level_data.GetWellHeight())) * 1.73f, (float)m_level_data.GetWellHeight());
			tar = new Vector3((float)m_level_data.GetWellWidth() + 0.02f, (float)(Math.Max(m_level_data.GetWellWidth(), m_level_data.GetWellHeight())), (float)m_level_data.GetWellHeight());
			m_camera = new Camera(pos, tar);

			// The mini camera's start position depends on the well depth. For example, with depth
			// 10 the position is (0, -19, 22.5) and the target is (0, -20, 0). GameplayUpdate
			// moves it again on every frame with LookAt, and it spins at 18 around Y.
			pos = new Vector3(0.0f, -2.0f * m_level_data.GetWellDepth() + 1.0f, (2.25f) * m_level_data.GetWellDepth());
			tar = new Vector3(0.0f, -2.0f * m_level_data.GetWellDepth(), 0.0f);
			m_mini_camera = new Camera(pos, tar);
			m_mini_camera.SetRotVelocity(new Vector3(0.0f, 18.0f, 0.0f));
			m_mini_camera.Axes = new Vector3(180.0f, 0.0f, 0.0f);

			// The preview camera stays at a fixed distance from the origin and tumbles on all
			// three axes at different rates, so the next piece is seen from changing angles.
			pos = new Vector3(0.0f, 2.0f, 12.0f);
			tar = new Vector3(0.0f, 0.0f, 0.0f);
			m_next_camera = new Camera(pos, tar);
			m_next_camera.SetRotVelocity(new Vector3(23.0f, 37.0f, 11.0f));

			// A new well is built for each level, with this level's width, height and depth.
			// FaceDropped is its drop callback, and scoring for cleared slabs comes through that
			// callback.
			m_well = new Well(ref m_gfx, ref m_content, ref m_options, ref m_level_data, m_level_data.GetWellWidth(), m_level_data.GetWellHeight(), m_level_data.GetWellDepth(), m_demo_mode);
			m_well.SetDropCallback(FaceDropped);

			// The demo uses a fixed seed, so the demo sees the same piece order on every run and
			// the scripted inputs act on the same pieces.
			m_random = m_demo_mode ? new Random(1) : new Random();

			// The current piece is rolled repeatedly until both the well and LevelData accept it,
			// and each rejected piece is disposed. The type is Next() % PIECE_COUNT. The special
			// roll is 0-99: with the weighted option on, 99 gives IMMOBILE (1 in 100), 96-98 give
			// WEIGHT (3 in 100), and every other roll gives NORMAL.
			bool invalid;
			do {
				Piece.EPieceType type = (Piece.EPieceType)(m_random.Next() % (int)Piece.EPieceType.PIECE_COUNT);
				Piece.ESpecialType special = Piece.ESpecialType.NORMAL;
				int special_roll = m_random.Next() % 100;
				if (special_roll > 95 && m_options.GetInfWeighted()) {
					if (special_roll > 98) {
						special = Piece.ESpecialType.IMMOBILE;
					} else {
						special = Piece.ESpecialType.WEIGHT;
					}
				}
				m_piece = new Piece(ref m_content, ref m_input, ref m_well, ref m_options, ref m_level_data, type, m_level_data.GetDropRate(), special, m_demo_mode, m_started_paused);
				m_piece.SetRotationCallback(PieceRotated);
				m_piece.SetScoreCallback(IncreaseScore);
				// The well impact is calculated before validation because PieceValid may depend on
				// it. The piece is registered with the well only after it has passed.
				m_piece.CalculateWellImpact();

				invalid = !m_well.PieceValid(m_piece) || !m_level_data.PieceValid(m_piece);

				if (invalid)
				{
					m_piece.Dispose();
				}
			} while (invalid);
			m_well.RegisterPiece(m_piece);

			// The next piece uses the same rolling rules, but it is neither given a well impact
			// nor registered here. Both happen only when GameplayUpdate promotes it to current.
			do {
				Piece.EPieceType type = (Piece.EPieceType)(m_random.Next() % (int)Piece.EPieceType.PIECE_COUNT);
				Piece.ESpecialType special = Piece.ESpecialType.NORMAL;
				int special_roll = m_random.Next() % 100;
				if (special_roll > 95) { 
					if (m_options.GetInfWeighted()) {
						if (special_roll > 98) {
							special = Piece.ESpecialType.IMMOBILE;
						} else {
							special = Piece.ESpecialType.WEIGHT;
						}
					}
				}
				m_next_piece = new Piece(ref m_content, ref m_input, ref m_well, ref m_options, ref m_level_data, type, m_level_data.GetDropRate(), special, m_demo_mode, m_started_paused);
				m_next_piece.SetRotationCallback(PieceRotated);
				m_next_piece.SetScoreCallback(IncreaseScore);

				invalid = !m_well.PieceValid(m_next_piece) || !m_level_data.PieceValid(m_next_piece);

				if (invalid)
				{
					m_next_piece.Dispose();
				}
			} while (invalid);

			// Each well effect sets its own clear colour and well tints, and creates its own named
			// sprites on top of the shared set. Draw has a matching switch that feeds those same
			// sprites on every frame, so a new effect needs a case in both places. Only DESERT,
			// NORMAL/default, RETRO and TUNNEL create a "piece" element, and only those cases in
			// Draw set its target.
			SGameplayHUDLayout layout = m_level_data.GetHUDLayout();
			Color well_tint = new Color(255, 255, 255, 255);
			LevelData.EWellEffect effect_type = m_level_data.GetEffectType();
			switch (effect_type)
			{
			// BLUR shows the well through "wellbase" and adds a hidden "hblur" pass that reads
			// from blur target 0 with 256 by 256 dimensions.
			case LevelData.EWellEffect.BLUR:
				m_well_clear_color = new Color(0, 0, 0, 0);
				m_well.SetTint(new Color(128, 255, 128, 255));
				m_well.SetWireTint(new Color(128, 192, 255, 255));
				m_se_mgr.CreateSpriteElement("wellbase", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 224, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.51f);
				m_se_mgr.CreateSpriteElement("hblur", m_blur_target0, new Vector2(0.0f, 0.0f), 0.05f);
				m_se_mgr.GetSpriteElement("hblur").SetEffect(m_hblur_effect);
				m_se_mgr.GetSpriteElement("hblur").SetVisible(false);
				m_se_mgr.GetSpriteElement("hblur").SetDestRTDims(new Vector2(256.0f));
				m_se_mgr.GetSpriteElement("hblur").SetTimeScale(0.5f);
				m_se_mgr.GetSpriteElement("hblur").AddFXParam(new SpriteElement.SSpriteFXParam("Dimensions", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(256, 256)));

				break;
			// UNDERWATER uses "wellwobble" with the wobbly shader. The cosine amount is 0 and the
			// noise amount is 1, so only scrolling 3D noise distorts the well. The tint changes
			// below affect only the local well_tint, which nothing later in this case reads.
			case LevelData.EWellEffect.UNDERWATER:
				m_well_clear_color = new Color(0, 64, 128, 255);
				m_well.SetTint(new Color(192, 192, 255, 255));
				m_well.SetWireTint(new Color(192, 192, 255, 255));
				m_se_mgr.CreateSpriteElement("wellwobble", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(128, 128, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.51f);
				m_se_mgr.GetSpriteElement("wellwobble").SetTimeScale(1.0f);
				m_se_mgr.GetSpriteElement("wellwobble").SetEffect(m_content.Load<Effect>("wobbly"));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosAmount", SpriteElement.ESpriteFXParamType.FLOAT, 0.0f));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosWidth", SpriteElement.ESpriteFXParamType.FLOAT, 32.0f));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosWavelength", SpriteElement.ESpriteFXParamType.FLOAT, 0.0f));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseAmount", SpriteElement.ESpriteFXParamType.FLOAT, 1.0f));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseScrollSpeed", SpriteElement.ESpriteFXParamType.FLOAT3, new Vector3(0.03f, 0.05f, 0.02f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseUVTile", SpriteElement.ESpriteFXParamType.FLOAT3, new Vector3(2.0f, 2.0f, 1.0f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseScale", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(0.03f, 0.03f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseBottomTop", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(1.0f, 1.0f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("Noise", SpriteElement.ESpriteFXParamType.TEXTURE3D, m_content.Load<Texture3D>("NoiseVolume")));

				well_tint.G = 128;
				well_tint.R = 128;
				break;
			// RADIOACTIVE is the reverse mix of UNDERWATER: the cosine ripple is on, the noise is
			// off, and the live m_cos values are read. It adds a rotozoom "visualizer", an
			// additive "wellbase" that draws blur target 3, and hidden horizontal and vertical
			// blur passes with 512 by 512 destinations.
			case LevelData.EWellEffect.RADIOACTIVE:
				m_well_clear_color = new Color(0, 0, 0, 204);
				m_well.SetTint(new Color(0, 192, 0, 255));
				m_well.SetWireTint(new Color(192, 255, 192, 255));
				m_se_mgr.CreateSpriteElement("wellwobble", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(0, 255, 0, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.505f);
				m_se_mgr.GetSpriteElement("wellwobble").SetTimeScale(1.0f);
				m_se_mgr.GetSpriteElement("wellwobble").SetEffect(m_content.Load<Effect>("wobbly"));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosAmount", SpriteElement.ESpriteFXParamType.FLOAT, 1.0f));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosWidth", SpriteElement.ESpriteFXParamType.FLOAT, m_cos_width.Get()));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosWavelength", SpriteElement.ESpriteFXParamType.FLOAT, m_cos_wavelength.Get()));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("CosBottomTop", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(0.0f, 1.0f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseAmount", SpriteElement.ESpriteFXParamType.FLOAT, 0.0f));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseScrollSpeed", SpriteElement.ESpriteFXParamType.FLOAT3, new Vector3(0.03f, 0.05f, 0.02f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseUVTile", SpriteElement.ESpriteFXParamType.FLOAT3, new Vector3(4.0f, 4.0f, 4.0f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseScale", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(0.05f, 0.05f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("NoiseBottomTop", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(1.0f, 1.0f)));
				m_se_mgr.GetSpriteElement("wellwobble").AddFXParam(new SpriteElement.SSpriteFXParam("Noise", SpriteElement.ESpriteFXParamType.TEXTURE3D, m_content.Load<Texture3D>("NoiseVolume")));


				// well_tint keeps only its green channel, so the visualizer and the additive base
				// layer below are drawn in pure green.
				well_tint.B = 0;
				well_tint.R = 0;
				m_se_mgr.CreateSpriteElement("visualizer", "radioactive",
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.6f);
				m_se_mgr.GetSpriteElement("visualizer").SetTimeScale(1.0f / 4.0f);

				Effect visualizer_radioactive = m_content.Load<Effect>("rotozoom");
				m_se_mgr.GetSpriteElement("visualizer").SetEffect(visualizer_radioactive);


				m_se_mgr.CreateSpriteElement("wellbase", m_blur_target3,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.49f);
				m_se_mgr.GetSpriteElement("wellbase").SetAdditive(true);
				m_se_mgr.CreateSpriteElement("hblur", m_blur_target0, new Vector2(0.0f, 0.0f), 0.01f);
				m_se_mgr.GetSpriteElement("hblur").SetEffect(m_hblur_effect);
				m_se_mgr.GetSpriteElement("hblur").SetVisible(false);
				m_se_mgr.GetSpriteElement("hblur").SetDestRTDims(new Vector2(512.0f, 512.0f));
				m_se_mgr.GetSpriteElement("hblur").SetTimeScale(0.69f);

				m_se_mgr.CreateSpriteElement("vblur", m_blur_target2, new Vector2(0.0f, 0.0f), 0.01f);
				m_se_mgr.GetSpriteElement("vblur").SetEffect(m_vblur_effect);
				m_se_mgr.GetSpriteElement("vblur").SetVisible(false);
				m_se_mgr.GetSpriteElement("vblur").SetDestRTDims(new Vector2(512.0f, 512.0f));
				m_se_mgr.GetSpriteElement("vblur").SetTimeScale(0.57f);

				m_se_mgr.GetSpriteElement("hblur").AddFXParam(new SpriteElement.SSpriteFXParam("Dimensions", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(256, 256)));
				m_se_mgr.GetSpriteElement("vblur").AddFXParam(new SpriteElement.SSpriteFXParam("Dimensions", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(256, 256)));

				break;
			// DESERT builds a cylinder scroller. Draw renders it into the tunnel0 target each
			// frame, and the noisysprite "visualizer" shows it, scaled by 16 and faded by a
			// horizon texture.
			case LevelData.EWellEffect.DESERT:
				m_desert = new CylinderScroller(ref m_content, 0.25f);
				m_desert.SetDiffuseColor(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));

				m_well_clear_color = new Color(0, 0, 0, 51);
				m_well.SetTint(new Color(255, 255, 128, 255));
				m_well.SetWireTint(new Color(255, 255, 128, 255));
				m_se_mgr.CreateSpriteElement("wellbase", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.51f);
				SpriteElement noisysprite = m_se_mgr.CreateSpriteElement("visualizer", "white",
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale * 16.0f, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.6f);
				noisysprite.SetTimeScale(1.0f);
				noisysprite.SetEffect(m_content.Load<Effect>("noisysprite"));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("Diffuse", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel0_target));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("NoiseScrollSpeed", SpriteElement.ESpriteFXParamType.FLOAT3, new Vector3(0.01f, 0.04f, 0.01f)));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("NoiseUVTile", SpriteElement.ESpriteFXParamType.FLOAT3, new Vector3(2.0f, 2.0f, 2.0f)));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("NoiseScale", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(0.04f, 0.4f)));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("NoiseBottomTop", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(1.0f, 1.0f)));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("NoiseBottomCutoff", SpriteElement.ESpriteFXParamType.FLOAT, 0.6f));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("Noise", SpriteElement.ESpriteFXParamType.TEXTURE3D, m_content.Load<Texture3D>("NoiseVolume")));
				noisysprite.AddFXParam(new SpriteElement.SSpriteFXParam("NoiseAtten", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_content.Load<Texture2D>("HorizonAtten")));

				m_se_mgr.CreateSpriteElement("piece", m_sprite_piece_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale * 2.0f, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.5099f);
				break;
			// NORMAL, and any effect value not listed, uses a plain well sprite and a
			// palette-cycling "visualizer" tiled 8 by 8 behind it at depth 0.6.
			case LevelData.EWellEffect.NORMAL:
			default:
				m_well_clear_color = new Color(0, 0, 0, 0);
				m_well.SetTint(new Color(255, 255, 255, 255));
				m_well.SetWireTint(new Color(255, 255, 255, 255));
				m_se_mgr.CreateSpriteElement("wellbase", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.51f);
				m_se_mgr.CreateSpriteElement("visualizer", "visualizer0",
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale * 2.0f, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.6f);
				m_se_mgr.GetSpriteElement("visualizer").AddFXParam(new SpriteElement.SSpriteFXParam("Palette", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_content.Load<Texture2D>("cycle0")));
				m_se_mgr.GetSpriteElement("visualizer").SetTimeScale(1.0f / 4.0f);

				Effect visualizer = m_content.Load<Effect>("visualizer");
				visualizer.Parameters["Tile"].SetValue(new Vector2(8.0f, 8.0f));
				m_se_mgr.GetSpriteElement("visualizer").SetEffect(visualizer);

				m_se_mgr.CreateSpriteElement("piece", m_sprite_piece_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale * 2.0f, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.5099f);
				break;
			// RETRO runs the well image through a lookup-table shader. Draw resets its Diffuse
			// parameter on every frame, because the displayed well target changes with each flip.
			case LevelData.EWellEffect.RETRO:
				m_well_clear_color = new Color(0, 0, 0, 0);
				m_well.SetTint(new Color(255, 255, 255, 255));
				m_well.SetWireTint(new Color(255, 255, 255, 255));
				m_se_mgr.CreateSpriteElement("wellbase", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.51f);
				m_se_mgr.GetSpriteElement("wellbase").SetEffect(m_content.Load<Effect>("lutsprite"));
				m_se_mgr.GetSpriteElement("wellbase").AddFXParam(new SpriteElement.SSpriteFXParam("LutMap", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_content.Load<Texture2D>("lut_saturate")));
				m_se_mgr.GetSpriteElement("wellbase").AddFXParam(new SpriteElement.SSpriteFXParam("Diffuse", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_well_target));


				m_se_mgr.CreateSpriteElement("visualizer", "visualizer0",
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.5f);
				m_se_mgr.GetSpriteElement("visualizer").AddFXParam(new SpriteElement.SSpriteFXParam("Palette", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_content.Load<Texture2D>("cycle0")));
				m_se_mgr.GetSpriteElement("visualizer").SetTimeScale(1.0f / 4.0f);

				Effect visualizer2 = m_content.Load<Effect>("visualizer");
				visualizer2.Parameters["Tile"].SetValue(new Vector2(8.0f, 8.0f));
				m_se_mgr.GetSpriteElement("visualizer").SetEffect(visualizer2);

				m_se_mgr.CreateSpriteElement("piece", m_sprite_piece_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.5099f);
				break;
			// TUNNEL builds two tunnel layers with different speeds and colours. Draw renders each
			// into its own target, and the "blender" shader combines them, with only the first
			// layer weighted at 1.
			case LevelData.EWellEffect.TUNNEL:
				m_tunnel0 = new Tunnel(ref m_content, 1.0f / 4.0f);
				m_tunnel0.SetDiffuseColor(new Vector4(0.7f, 0.5f, 2.0f, 1.0f));
				m_tunnel1 = new Tunnel(ref m_content, 0.33f);
				m_tunnel1.SetDiffuseColor(new Vector4(0.25f, 0.25f, 2.0f, 1.0f));

				m_well_clear_color = new Color(0, 0, 0, 102);
				m_well.SetTint(new Color(128, 255, 128, 255));
				m_well.SetWireTint(new Color(255, 0, 255, 255));
				m_se_mgr.CreateSpriteElement("wellbase", m_sprite_well_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.51f);
				SpriteElement blender = m_se_mgr.CreateSpriteElement("visualizer", "white",
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale * 16.0f, new Vector2(0.0f, 0.0f), 0.0f,
												well_tint, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.6f);
				blender.SetEffect(m_content.Load<Effect>("blender"));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("Texture0", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel0_target));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("Texture1", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel1_target));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("EdgeScale", SpriteElement.ESpriteFXParamType.FLOAT, 0.0f));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("InvertScale", SpriteElement.ESpriteFXParamType.FLOAT, 0.0f));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("FirstScale", SpriteElement.ESpriteFXParamType.FLOAT, 1.0f));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("SecondScale", SpriteElement.ESpriteFXParamType.FLOAT, 0.0f));
				blender.AddFXParam(new SpriteElement.SSpriteFXParam("LayerSeparation", SpriteElement.ESpriteFXParamType.FLOAT2, new Vector2(1.0f / 256.0f, 1.0f / 256.0f)));

				m_se_mgr.CreateSpriteElement("piece", m_sprite_piece_target,
												layout.m_well.m_item.m_pos, layout.m_well.m_item.m_scale * 2.0f, new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.5099f);
				break;
			}
			// The mini well sprite is tied to the "pieceedge" effect. Its Diffuse parameter is
			// replaced on every Draw with the mini-well target that was just rendered.
			m_se_mgr.CreateSpriteElement("mini_well", m_sprite_mini_well_target,
											layout.m_mini_well.m_item.m_pos, layout.m_mini_well.m_item.m_scale * 2.0f, new Vector2(0.0f, 0.0f), 0.0f,
											new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.67f);

			m_se_mgr.GetSpriteElement("mini_well").SetEffect(m_piece_effect);
			m_se_mgr.GetSpriteElement("mini_well").AddFXParam(new SpriteElement.SSpriteFXParam("Diffuse", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_piece_target));
			m_se_mgr.GetSpriteElement("mini_well").AddFXParam(new SpriteElement.SSpriteFXParam("DiffuseColor", SpriteElement.ESpriteFXParamType.FLOAT4, new Color(0, 0, 0, 255).ToVector4()));
			
			m_se_mgr.CreateTextElement("welltext", layout.m_mini_well.m_label_font, "3D Render", layout.m_mini_well.m_desc_text.m_pos, layout.m_mini_well.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											layout.m_mini_well.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			if (layout.m_mini_well.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("welldrop", "white", layout.m_mini_well.m_desc_bg.m_pos, layout.m_mini_well.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												layout.m_mini_well.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			}
			// The preview sprite uses a 1..319 source rectangle instead of 0..1280 like the other
			// sprites.
			m_se_mgr.CreateSpriteElement("next_piece", m_sprite_next_target,
											layout.m_next.m_item.m_pos, layout.m_next.m_item.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											new Color(255, 255, 255, 255), new Rectangle(1, 1, 319, 319), SpriteEffects.None, 0.66f);
			m_se_mgr.CreateTextElement("nexttext", layout.m_next.m_label_font, "Next", layout.m_next.m_desc_text.m_pos, layout.m_next.m_desc_text.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
											layout.m_next.m_desc_text.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.698f, m_level_data.GetHUDIndex() == 0 ? false : true);
			if (layout.m_next.m_use_desc)
			{
				m_se_mgr.CreateSpriteElement("nextdrop", "white", layout.m_next.m_desc_bg.m_pos, layout.m_next.m_desc_bg.m_scale, new Vector2(0.0f, 0.0f), 0.0f,
												layout.m_next.m_desc_bg.m_color, new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.699f);
			}

			// In infinite mode the HUD style comes from the options, and otherwise it comes from
			// the stage's HUD index. Style 2 builds the layered steampunk art, gears and bubbles,
			// and any other value uses the layout's single texture.
			int hud_type = m_options.GetInfinite() ? m_options.GetInfHud() : m_level_data.GetHUDIndex();
			if (hud_type == 2) { // Steampunk HUD
				// Each layer is scaled by (1280/1024, 720/512) = (1.25, 1.40625), which stretches
				// 1024 by 512 artwork over the 1280 by 720 screen.
				m_se_mgr.CreateSpriteElement("hud0", "ingame_ui_steam_background",
												new Vector2(0.0f, 0.0f), new Vector2(1280.0f, 720.0f) / new Vector2(1024.0f, 512.0f), new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.71f);
				m_se_mgr.CreateSpriteElement("hud1", "ingame_ui_steam_tubebacks",
												new Vector2(0.0f, 0.0f), new Vector2(1280.0f, 720.0f) / new Vector2(1024.0f, 512.0f), new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.7f);
				m_se_mgr.CreateSpriteElement("hud2", "ingame_ui_steam_top",
												new Vector2(0.0f, 0.0f), new Vector2(1280.0f, 720.0f) / new Vector2(1024.0f, 512.0f), new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.65f);

				m_se_mgr.CreateSpriteElement("gear0", "big-gear_texture", new Vector2(976.0f, 640.0f), 0.705f);
				m_se_mgr.CreateSpriteElement("gear1", "little-gear_texture", new Vector2(1255.0f, 650.0f), 0.705f);
				m_se_mgr.CreateSpriteElement("gear2", "little-gear_texture", new Vector2(1152.0f, 580.0f), 0.705f);

				// Both bubble generators cover the same 144-pixel-wide column and are split at
				// y=320 into a lower and an upper part. GameplayUpdate updates them and CleanUp
				// disposes them.
				m_bubbles0 = new BubbleGenerator("0", ref m_se_mgr, ref m_content, new Rectangle(751, 320, 144, 400), 0.66f, 0.05f, 4.0f, 1.0f, new Color(192, 192, 255, 128));
				m_bubbles1 = new BubbleGenerator("1", ref m_se_mgr, ref m_content, new Rectangle(751, 0, 144, 320), 0.67f, 0.05f, 4.0f, 1.0f, new Color(192, 255, 192, 128));
			} else {
				m_se_mgr.CreateSpriteElement("hud", layout.m_hudtex,
												new Vector2(0.0f, 0.0f), new Vector2(1280.0f, 720.0f) / new Vector2(1024.0f, 512.0f), new Vector2(0.0f, 0.0f), 0.0f,
												new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.7f);
			}
		}

		/// <summary>
		/// Renders the off-screen images for the frame and then points the sprites at the right
		/// textures. It does nothing outside GAMEPLAY and PAUSED, which matters because LevelDone
		/// nulls the well, pieces and cameras during the outro. The well, mini well and preview are
		/// rendered into the active targets. The effect switch runs before the flip, so the well
		/// and tunnel sprites receive the target drawn on the previous Draw. The mini well and
		/// preview are reassigned after the flip, so they show the target drawn this time.
		/// </summary>
		public void Draw()
		{
			if (m_disposed || m_disposing)
			{
				return;
			}

			if (m_state != EGameplayState.GAMEPLAY &&
				m_state != EGameplayState.PAUSED) {
				return;
			}

			m_gfx.GraphicsDevice.SetRenderTarget(m_active_well_target);
			// The colour is cleared to the effect's clear colour, so effects with a non-zero alpha
			// (TUNNEL 102, DESERT 51, RADIOACTIVE 204) leave a partly opaque backdrop behind the
			// well.
			m_gfx.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, m_well_clear_color.ToVector4(), m_level_data.GetWellDepth() + 1.0f, 0);
			m_well.Draw(m_camera.ViewProjection, m_camera.View, m_camera.View, m_camera.View, true);
			if (m_piece != null)
			{
				m_piece.Draw(m_gfx.GraphicsDevice, m_camera.ViewProjection, m_camera.View, Matrix.Identity, true);
			}
			m_gfx.GraphicsDevice.SetRenderTarget(null);

			m_gfx.GraphicsDevice.SetRenderTarget(m_active_mini_well_target);
			m_gfx.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(0.0f, 0.0f, 0.0f, 0.0f), 1000000.0f, 0);
			// While paused, the mini well is drawn in its paused mode and the falling piece is
			// left out.
			m_well.DrawMini(m_mini_camera.ViewProjection, m_mini_camera.View, Matrix.Identity, false, m_state == EGameplayState.PAUSED);
			if (m_piece != null && m_state != EGameplayState.PAUSED)
			{
				m_piece.Draw(m_gfx.GraphicsDevice, m_mini_camera.ViewProjection, m_mini_camera.View, Matrix.Identity, false);
			}
			m_gfx.GraphicsDevice.SetRenderTarget(null);

			// The preview target is rendered only when a next piece exists. Otherwise it keeps its
			// last image.
			if (m_next_piece != null)
			{
				m_gfx.GraphicsDevice.SetRenderTarget(m_active_next_target);
				m_gfx.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(0.0f, 0.0f, 0.0f, 0.0f), 1000000.0f, 0);
				m_next_piece.DrawPreview(m_gfx.GraphicsDevice, m_next_camera.ViewProjection, m_next_camera.View, m_next_camera.View);
				m_gfx.GraphicsDevice.SetRenderTarget(null);
			}

			LevelData.EWellEffect effect_type = m_level_data.GetEffectType();
			switch (effect_type)
			{
			case LevelData.EWellEffect.RETRO:

				SpriteElement base_sprite0 = m_se_mgr.GetSpriteElement("wellbase");
				if (base_sprite0 != null)
				{
					base_sprite0.SetFXParam(new SpriteElement.SSpriteFXParam("Diffuse", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_well_target));
				}
				m_se_mgr.GetSpriteElement("piece").SetTarget(m_sprite_piece_target);
				break;
			case LevelData.EWellEffect.BLUR:
			case LevelData.EWellEffect.UNDERWATER:
			case LevelData.EWellEffect.RADIOACTIVE:

				// The cosine values are copied from the animated fields on every frame, which is
				// how a FaceDropped animation reaches the shader.
				SpriteElement base_sprite1 = m_se_mgr.GetSpriteElement("wellwobble");
				if (base_sprite1 != null)
				{
					base_sprite1.SetFXParam(new SpriteElement.SSpriteFXParam("CosWidth", SpriteElement.ESpriteFXParamType.FLOAT, m_cos_width.Get()));
					base_sprite1.SetFXParam(new SpriteElement.SSpriteFXParam("CosWavelength", SpriteElement.ESpriteFXParamType.FLOAT, m_cos_wavelength.Get()));
					if (m_level_data.GetEffectType() != LevelData.EWellEffect.BLUR)
					{
						base_sprite1.SetTarget(m_sprite_well_target);
					}
					else
					{
						base_sprite1.SetFXParam(new SpriteElement.SSpriteFXParam("Texture0", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_well_target));
						base_sprite1.SetFXParam(new SpriteElement.SSpriteFXParam("Texture1", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_target_swap ? m_blur_target2 : m_blur_target3));
					}
				}
				break;
			// The desert backdrop is rendered into tunnel0's active target, while the visualizer
			// is given tunnel0's displayed target for both of its texture slots.
			case LevelData.EWellEffect.DESERT:
				m_gfx.GraphicsDevice.SetRenderTarget(m_active_tunnel0_target);
				m_desert.Draw(m_gfx.GraphicsDevice);
				m_gfx.GraphicsDevice.SetRenderTarget(null);

				SpriteElement base_sprite5 = m_se_mgr.GetSpriteElement("wellbase");
				if (base_sprite5 != null)
				{
					base_sprite5.SetTarget(m_sprite_well_target);
				}
				SpriteElement visualizer5 = m_se_mgr.GetSpriteElement("visualizer");
				if (visualizer5 != null)
				{
					visualizer5.SetFXParam(new SpriteElement.SSpriteFXParam("Texture0", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel0_target));
					visualizer5.SetFXParam(new SpriteElement.SSpriteFXParam("Texture1", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel0_target));
				}
				m_se_mgr.GetSpriteElement("piece").SetTarget(m_sprite_piece_target);
				break;
			// Both tunnel layers render into their active targets, and the blender reads the
			// displayed targets of the same two pairs.
			case LevelData.EWellEffect.TUNNEL:
				m_gfx.GraphicsDevice.SetRenderTarget(m_active_tunnel0_target);
				m_tunnel0.Draw(m_gfx.GraphicsDevice);
				m_gfx.GraphicsDevice.SetRenderTarget(null);

				m_gfx.GraphicsDevice.SetRenderTarget(m_active_tunnel1_target);
				m_tunnel1.Draw(m_gfx.GraphicsDevice);
				m_gfx.GraphicsDevice.SetRenderTarget(null);

				SpriteElement base_sprite2 = m_se_mgr.GetSpriteElement("wellbase");
				if (base_sprite2 != null)
				{
					base_sprite2.SetTarget(m_sprite_well_target);
				}
				SpriteElement visualizer2 = m_se_mgr.GetSpriteElement("visualizer");
				if (visualizer2 != null)
				{
					visualizer2.SetFXParam(new SpriteElement.SSpriteFXParam("Texture0", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel0_target));
					visualizer2.SetFXParam(new SpriteElement.SSpriteFXParam("Texture1", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_tunnel1_target));
				}
				m_se_mgr.GetSpriteElement("piece").SetTarget(m_sprite_piece_target);
				break;
			case LevelData.EWellEffect.NORMAL:
			default:

				m_se_mgr.GetSpriteElement("piece").SetTarget(m_sprite_piece_target);
				SpriteElement base_sprite4 = m_se_mgr.GetSpriteElement("wellbase");
				if (base_sprite4 != null)
				{
					base_sprite4.SetTarget(m_sprite_well_target);
				}
				break;
			}
			// Flipping the flag swaps the role of every pair together. For example, after the
			// first Draw the flag becomes true, target1 becomes active and target0, which was just
			// drawn, becomes the displayed one.
			m_target_swap = !m_target_swap;
			m_active_well_target = (m_target_swap ? m_well_target1 : m_well_target0);
			m_sprite_well_target = (m_target_swap ? m_well_target0 : m_well_target1);
			m_active_mini_well_target = (m_target_swap ? m_mini_well_target1 : m_mini_well_target0);
			m_sprite_mini_well_target = (m_target_swap ? m_mini_well_target0 : m_mini_well_target1);
			m_active_next_target = (m_target_swap ? m_next_piece_target1 : m_next_piece_target0);
			m_sprite_next_target = (m_target_swap ? m_next_piece_target0 : m_next_piece_target1);
			m_active_piece_target = (m_target_swap ? m_piece_target1 : m_piece_target0);
			m_sprite_piece_target = (m_target_swap ? m_piece_target0 : m_piece_target1);
			m_active_tunnel0_target = (m_target_swap ? m_tunnel_target1 : m_tunnel_target0);
			m_sprite_tunnel0_target = (m_target_swap ? m_tunnel_target0 : m_tunnel_target1);
			m_active_tunnel1_target = (m_target_swap ? m_tunnel_target3 : m_tunnel_target2);
			m_sprite_tunnel1_target = (m_target_swap ? m_tunnel_target2 : m_tunnel_target3);

			m_se_mgr.GetSpriteElement("mini_well").SetFXParam(new SpriteElement.SSpriteFXParam("Diffuse", SpriteElement.ESpriteFXParamType.TEXTURE2D, m_sprite_mini_well_target));
			m_se_mgr.GetSpriteElement("next_piece").SetTarget(m_sprite_next_target);
		}

		/// <summary>
		/// Sets the stored hi score directly through LevelData. It is public so that the owner can
		/// seed it.
		/// </summary>
		public void SetHiScore(int value)
		{
			m_level_data.SetHiScore(value);
		}
		public int GetHiScore() { return m_level_data.GetHiScore(); }

		/// <summary>
		/// Is the score callback for pieces and the scorer for slab drops. A call with drop=false
		/// (piece scoring) resets the consecutive slab counter that FaceDropped multiplies by.
		/// Every call also passes the new stage score to SetHiScore.
		/// </summary>
		public void IncreaseScore(int amount, bool drop)
		{
			if (!drop)
			{
				m_simul_slab_count = 0;
			}

			m_level_data.SetStageScore(m_level_data.GetStageScore() + amount);
			m_level_data.SetHiScore(m_level_data.GetStageScore());
		}

		/// <summary>
		/// Runs as the completion callback of the pause backdrop's fade-out. It returns to
		/// GAMEPLAY, removes the pause art and the help_block0 to help_block11 elements, and clears
		/// m_started_paused so Update stops forcing PAUSED. The id argument is not read.
		/// </summary>
		private void UnPause(string id)
		{
			m_unpausing = false;

			m_state = EGameplayState.GAMEPLAY;
			m_se_mgr.DestroyScreenElement("pause_bg");
			m_se_mgr.DestroyTextElement("pause_text");
			for (int i = 0; i < 12; ++i)
			{
				m_se_mgr.DestroyScreenElement("help_block" + i.ToString());
			}
			m_started_paused = false;
			m_piece.Resume();
			m_next_piece.Resume();
			m_well.Resume();
		}
		/// <summary>
		/// Runs as the callback of the pause backdrop's fade-in, and only clears m_unpausing.
		/// </summary>
		private void Pause(string id)
		{
			m_unpausing = false;
		}

		/// <summary>
		/// Is called by the well when a slab drops. Consecutive drops raise a multiplier: the score
		/// is width × height × 10 × stage number × count. For example, on a 5 by 5 well at stage 2,
		/// the second drop in a row scores 25 × 10 × 2 × 2 = 1000. It also ticks LevelData, plays
		/// the drop sound and restarts the wobble animations with the values 16/64 and 64/16.
		/// </summary>
		public void FaceDropped()
		{
			m_simul_slab_count++;
			IncreaseScore((int)m_well.Width * (int)m_well.Height * 10 * m_level_data.GetStageNum() * m_simul_slab_count, true);
			m_level_data.DropTick();
			m_audio.PlaySoundEffect("WellDrop", 0.75f, 0.0f);
				m_cos_width = new FloatAnimParam(16.0f, 0.0f, 64.0f, 0.5f);
				m_cos_wavelength = new FloatAnimParam(64.0f, 0.0f, 16.0f, 0.5f);
		}

		/// <summary>
		/// Removes the elements and helpers that one level creates, so NewLevel can rebuild them
		/// under the same names. It runs between levels and again from Dispose. The names cover all
		/// the effect variants and HUD styles, so some of them may not exist for the current level.
		/// </summary>
		private void CleanUp() {
			m_se_mgr.DestroyScreenElement("endfader");
			m_se_mgr.DestroyScreenElement("gear0");
			m_se_mgr.DestroyScreenElement("gear1");
			m_se_mgr.DestroyScreenElement("gear2");
			m_se_mgr.DestroyScreenElement("visualizer");
			m_se_mgr.DestroyScreenElement("hud");
			m_se_mgr.DestroyScreenElement("hud0");
			m_se_mgr.DestroyScreenElement("hud1");
			m_se_mgr.DestroyScreenElement("hud2");
			m_se_mgr.DestroyScreenElement("next_piece");
			m_se_mgr.DestroyScreenElement("mini_well");
			m_se_mgr.DestroyScreenElement("piece");
			m_se_mgr.DestroyScreenElement("wellwobble");
			m_se_mgr.DestroyScreenElement("wellbase");
			m_se_mgr.DestroyScreenElement("hblur");
			m_se_mgr.DestroyScreenElement("vblur");
			m_se_mgr.DestroyTextElement("welltext");
			m_se_mgr.DestroyTextElement("nexttext");
			m_se_mgr.DestroyScreenElement("welldrop");
			m_se_mgr.DestroyScreenElement("nextdrop");
			m_se_mgr.DestroyTextElement("demowarn");

			if (m_bubbles0 != null) {
				m_bubbles0.Dispose();
			}
			if (m_bubbles1 != null) {
				m_bubbles1.Dispose();
			}
			
			if(m_tunnel0 != null)
			{
				m_tunnel0 = null;
			}
			if(m_tunnel1 != null)
			{
				m_tunnel1 = null;
			}
		}

		/// <summary>
		/// Is LevelData's game-done callback. It only records the win, and the outro state machine
		/// acts on m_win when it reaches LEVEL_OUTRO_OUT.
		/// </summary>
		public void GameDone(int player, int score)
		{
			m_win = true;
		}

		/// <summary>
		/// Is LevelData's level-done callback. It releases the well, both pieces and all cameras,
		/// and nulls them. It starts the outro by sliding a "winnerbg" panel from (360, 720) to
		/// (360, 360) over 0.3 s, and then WindowDoneIn adds the text. The stage score is reset.
		/// Draw and GameplayUpdate do not run in the outro states, so the nulled objects are not
		/// touched until NewLevel rebuilds them.
		/// </summary>
		public void LevelDone()
		{
			if (m_disposed || m_disposing)
			{
				return;
			}

			m_audio.PlaySoundEffect("LevelDone", 0.75f, 0.0f);

			m_piece.Dispose();
			m_piece = null;
			m_next_piece.Dispose();
			m_next_piece = null;
			m_well.Dispose();
			m_well = null;
			m_camera.Dispose();
			m_camera = null;
			m_mini_camera.Dispose();
			m_mini_camera = null;
			m_next_camera.Dispose();
			m_next_camera = null;
			m_elapsed_time = 0.0f;
			m_state = EGameplayState.LEVEL_OUTRO_IN;
			m_se_mgr.CreateSpriteElement("winnerbg", "brushed_square_bevel",
									new Vector2(32.0f) + new Vector2(656.0f, 1376.0f) / 2.0f,
									   new Vector2(400.0f, 64.0f) / new Vector2(512.0f, 512.0f), new Vector2(0.5f, 0.5f), 0.0f,
									   new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.102f);
			m_se_mgr.GetSpriteElement("winnerbg").SetPositionAnim(new Vector2AnimParam(new Vector2(32.0f) + new Vector2(656.0f, 1376.0f) / 2.0f, new Vector2(0.0f),
																						new Vector2(32.0f) + new Vector2(656.0f) / 2.0f, 0.3f), WindowDoneIn);

			m_level_data.ResetStageScore();
		}

		/// <summary>
		/// Plays one of three rotation sounds, panned to the current piece's position: the blocked
		/// sound, the sound for a positive direction, or the sound for any other direction.
		/// </summary>
		public void PieceRotated(bool blocked, int direction)
		{
			if (blocked)
			{
				m_audio.PlaySoundEffect("BlockedRotate", 0.75f, m_piece.GetPan());
			}
			else if (direction > 0)
			{
				m_audio.PlaySoundEffect("Rotate_a", 0.75f, m_piece.GetPan());
			}
			else
			{
				m_audio.PlaySoundEffect("Rotate_b", 0.75f, m_piece.GetPan());
			}
		}

		/// <summary>
		/// Runs when the winner panel finishes sliding in. It creates "YOU WIN!" in green at zero
		/// alpha and fades it to full alpha over 0.1 s. LEVEL_OUTRO_WAIT later shrinks and fades
		/// both the text and the panel.
		/// </summary>
		public void WindowDoneIn(string id)
		{
			m_se_mgr.CreateTextElement("winnertext", "tsbb48", "YOU WIN!", new Vector2(164.0f, 340.0f),
								  new Vector2(1.0f, 1.0f), new Vector2(0.5f, 0.5f), 0.0f,
								  new Color(0, 128, 0, 0), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.101f, true);
			m_se_mgr.GetTextElement("winnertext").SetColorAnim(new ColorAnimParam(new Color(0, 128, 0, 0), new Vector4(0.0f),
																					new Color(0, 128, 0, 255), 0.1f));
		}

		/// <summary>
		/// Runs once per frame. A session that started paused is held in PAUSED here until UnPause
		/// clears the flag, and no time is counted during that hold. A disposing session only
		/// settles its end code. Otherwise it plays the demo script, spins the steampunk gears, and
		/// moves through the state machine.
		/// </summary>
		public void Update(GameTime time)
		{
			if (m_disposed)
			{
				return;
			}

			if (m_started_paused) {
				m_state = EGameplayState.PAUSED;

				m_piece.Pause();
				m_next_piece.Pause();
				m_well.Pause();

				return;
			}

			// m_time is the session clock that the demo script times are compared against. It is
			// reset to 0 when a loss begins, so the 4-second timeout below is measured from the
			// Fail sound.
			m_time += (float)time.ElapsedGameTime.TotalSeconds;
			if (m_disposing)
			{
				// A demo end keeps DEMO_DONE. A loss becomes WORLD_LOSE once the Fail sound has
				// stopped or 4 s have passed. A win becomes WORLD_WIN once the Win sound has
				// stopped. Until then the code keeps whatever value it had, such as WAIT.
				if (m_dispose_code != EDisposeCode.DEMO_DONE)
				{
					if (!m_win)
					{
						if (!m_audio.IsPlaying("Fail") || m_time > 4.0f)
						{
							m_dispose_code = EDisposeCode.WORLD_LOSE;
						}
					}
					else
					{
						if (!m_audio.IsPlaying("Win"))
						{
							m_dispose_code = EDisposeCode.WORLD_WIN;
						}
					}
				}
				return;
			}

			if (m_demo_mode) {
				// Only one scripted event can fire per frame. The piece's own input blocking is
				// lifted just for this call, so real presses cannot reach the piece during the
				// demo.
				if (m_time > m_demo_input[m_demo_index].m_time) {
					m_piece.SetInputBlocking(false);

					m_piece.HandleInput(new InputEvent(0, InputEvent.Motion.PRESS, m_demo_input[m_demo_index].m_event_type));
					
					m_piece.SetInputBlocking(true);
				
					m_demo_index++;
				}
				// The negative-time marker ends the demo, which disposes both pieces and stops the
				// music. The next Update takes the disposing branch, so m_demo_index is never
				// moved past the marker.
				if (m_demo_input[m_demo_index].m_time < 0.0f) {
					m_disposing = true;
					m_block_input = true;
					m_piece.Dispose();
					m_next_piece.Dispose();
					MediaPlayer.Stop();
					m_dispose_code = EDisposeCode.DEMO_DONE;
				}
				// Every 5 s the warning's alpha is flipped between 255 and 0 with 255 - A.
				m_demo_blink += (float)time.ElapsedGameTime.TotalSeconds;
				if (m_demo_blink >= 5.0f) {
					m_demo_blink = 0.0f;
					m_se_mgr.GetTextElement("demowarn").SetColor(new Color(255, 255, 255, 255 - m_se_mgr.GetTextElement("demowarn").GetColor().A));
				}
			}

			// The gears turn at 45, 90 and -90 degrees per second. The elements exist only in the
			// steampunk HUD, so the null checks make this a no-op for the other styles.
			m_gear0_rot += 45.0f * (float)time.ElapsedGameTime.TotalSeconds;
			SpriteElement gear0 = m_se_mgr.GetSpriteElement("gear0");
			if (gear0 != null) {
				gear0.SetOrigin(new Vector2(0.5f));
				gear0.SetRotation(MathHelper.ToRadians(m_gear0_rot));
			}

			m_gear1_rot += 90.0f * (float)time.ElapsedGameTime.TotalSeconds;
			SpriteElement gear1 = m_se_mgr.GetSpriteElement("gear1");
			if (gear1 != null) {
				gear1.SetOrigin(new Vector2(0.5f));
				gear1.SetRotation(MathHelper.ToRadians(m_gear1_rot));
			}

			m_gear2_rot -= 90.0f * (float)time.ElapsedGameTime.TotalSeconds;
			SpriteElement gear2 = m_se_mgr.GetSpriteElement("gear2");
			if (gear2 != null) {
				gear2.SetOrigin(new Vector2(0.5f));
				gear2.SetRotation(MathHelper.ToRadians(m_gear2_rot));
			}

			// m_elapsed_time times each outro phase and is reset to 0 at each phase change.
			m_elapsed_time += (float)time.ElapsedGameTime.TotalSeconds;
			switch (m_state)
			{
			// No intro animation is built, so any intro state moves straight to GAMEPLAY on the
			// next update.
			case EGameplayState.LEVEL_INTRO_IN:
			case EGameplayState.LEVEL_INTRO_WAIT:
			case EGameplayState.LEVEL_INTRO_OUT:
				m_state = EGameplayState.GAMEPLAY;
				break;
			// The outro takes 0.6 s (the panel slides in, then the text fades in), then 0.25 s of
			// hold, then 0.5 s of shrink and fade.
			case EGameplayState.LEVEL_OUTRO_IN:
				if (m_elapsed_time >= 0.6f)
				{
					m_elapsed_time = 0.0f;
					m_state = EGameplayState.LEVEL_OUTRO_WAIT;
				}
				break;
			case EGameplayState.LEVEL_OUTRO_WAIT:
				if (m_elapsed_time >= 0.25f)
				{
					m_elapsed_time = 0.0f;

					m_se_mgr.GetSpriteElement("winnerbg").SetScaleAnim(new Vector2AnimParam(new Vector2(350.0f, 64.0f) / new Vector2(512.0f, 512.0f), new Vector2(0.0f),
																							new Vector2(350.0f, 64.0f) / new Vector2(512.0f, 512.0f) * 0.1f, 0.5f));
					m_se_mgr.GetTextElement("winnertext").SetScaleAnim(new Vector2AnimParam(new Vector2(1.0f, 1.0f), new Vector2(0.0f),
																							new Vector2(0.1f, 0.1f), 0.5f));
					m_se_mgr.GetSpriteElement("winnerbg").SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 255), new Vector4(0.0f),
																							new Color(255, 255, 255, 0), 0.4f));
					m_se_mgr.GetTextElement("winnertext").SetColorAnim(new ColorAnimParam(new Color(0, 128, 0, 255), new Vector4(0.0f),
																							new Color(0, 128, 0, 0), 0.4f));

					m_state = EGameplayState.LEVEL_OUTRO_OUT;
				}
				break;
			case EGameplayState.LEVEL_OUTRO_OUT:
				if (m_elapsed_time >= 0.5f)
				{
					m_elapsed_time = 0.0f;
					m_se_mgr.DestroyScreenElement("winnerbg");
					m_se_mgr.DestroyTextElement("winnertext");
					// If the game is not finished, the same stage index is selected again from
					// LevelData and rebuilt. If it is finished, the session begins disposal and
					// plays the Win sound, which the disposing branch waits on.
					if (!m_win)
					{
						CleanUp();

						m_level_data.SelectStage(m_level_data.GetStage());
						NewLevel();

						m_state = EGameplayState.GAMEPLAY;
					}
					else
					{
						m_disposing = true;
						m_block_input = true;
						if (m_piece != null)
							m_piece.Dispose();
						if (m_next_piece != null)
							m_next_piece.Dispose();
						MediaPlayer.Stop();
						m_audio.PlaySoundEffect("Win", 1.0f, 0.0f);
					}
				}
				break;
			case EGameplayState.GAMEPLAY:
				GameplayUpdate(time);
				break;
			case EGameplayState.PAUSED:
				PausedUpdate(time);
				break;
			}
		}

		/// <summary>
		/// Is the listener registered with the input manager. When input is blocked, START ends the
		/// session in demo mode, other events are dropped outside demo, and in demo they fall
		/// through to the switch below. START or BACK toggles pause with 0.2 s fades. While paused,
		/// holding both shoulder buttons quits. A press of A leaves the pause that the session
		/// started with. It returns true only on the demo-exit, start-unpause and pause-toggle
		/// paths.
		/// </summary>
		public bool HandleInput(InputEvent input_event) {
			if (m_block_input) {
				if (input_event.m_motion == InputEvent.Motion.PRESS && input_event.m_type == InputEvent.Type.BUTTON_START && m_demo_mode) {
					m_disposing = true;
					m_block_input = true;
					m_piece.Dispose();
					m_next_piece.Dispose();
					MediaPlayer.Stop();
					m_dispose_code = EDisposeCode.DEMO_DONE;
					return true;
				}
				if (!m_demo_mode) {
					return false;
				}
			}

			switch (input_event.m_motion) {
			case InputEvent.Motion.PRESS:
				switch (input_event.m_type) {
				// The stick buttons are accepted but do nothing at this level.
				case InputEvent.Type.BUTTON_LS:
				case InputEvent.Type.BUTTON_RS:
					break;
				case InputEvent.Type.BUTTON_A:
					// This works only for the pause the session started in, and only once, because
					// m_unpausing stops a second fade. The music starts at volume 0.4 here, unlike
					// the 0.5 that NewLevel uses.
					if (m_started_paused && !m_unpausing) {
						m_se_mgr.GetSpriteElement("pause_bg").SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 255), new Vector4(0.0f),
																							new Color(255, 255, 255, 0), 0.2f), UnPause);
						m_se_mgr.GetTextElement("pause_text").SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 255), new Vector4(0.0f),
																							new Color(255, 255, 255, 0), 0.2f));
						m_unpausing = true;
						MediaPlayer.Volume = 0.4f;
						MediaPlayer.Play(m_song);
						return true;
					}
					return false;
				case InputEvent.Type.BUTTON_RB:
					if (m_started_paused) {
						return false;
					}
					// m_quit counts the shoulder buttons held down while paused: a press adds one
					// and a release subtracts one. The session ends when both are down together,
					// so the count reaches 2. The quit is reported as DEMO_DONE.
					if (m_state == EGameplayState.PAUSED) {
						m_quit++;
						if (m_quit == 2) {
							m_disposing = true;
							m_block_input = true;
							m_piece.Dispose();
							m_next_piece.Dispose();
							MediaPlayer.Stop();
							m_dispose_code = EDisposeCode.DEMO_DONE;
						}
					}
					break;
				case InputEvent.Type.BUTTON_LB:
					if (m_started_paused) {
						return false;
					}
					if (m_state == EGameplayState.PAUSED) {
						m_quit++;
						if (m_quit == 2) {
							m_disposing = true;
							m_block_input = true;
							m_piece.Dispose();
							m_next_piece.Dispose();
							MediaPlayer.Stop();
							m_dispose_code = EDisposeCode.DEMO_DONE;
						}
					}
					break;
				case InputEvent.Type.BUTTON_BACK:
				case InputEvent.Type.BUTTON_START:
					if (m_started_paused) {
						return false;
					}
					// Pause toggles are swallowed while the fade-out is running, so a second press
					// cannot restart the fade before UnPause has run.
					if (m_unpausing) {
						return true;
					}
					// Pausing builds the help-controls backdrop and the hint text at zero alpha
					// and fades both in. The pieces and well are paused at once, not after the
					// fade.
					if (m_state == EGameplayState.GAMEPLAY) {
						m_state = EGameplayState.PAUSED;
						SGameplayHUDLayout layout = m_level_data.GetHUDLayout();
						SpriteElement bg = m_se_mgr.CreateSpriteElement("pause_bg", "Help_controls", new Vector2(0.0f, 0.0f), new Vector2(1280.0f, 720.0f) / new Vector2(1024.0f, 512.0f), new Vector2(0.0f, 0.0f), 0.0f,
															new Color(255, 255, 255, 0), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.01f);
						bg.SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 0), new Vector4(0.0f),
															new Color(255, 255, 255, 255), 0.2f), Pause);

						TextElement text = m_se_mgr.CreateTextElement("pause_text", "Tsbb48", "Press X & B to chicken out.", new Vector2(360.0f, 624.0f),
										  new Vector2(0.4f), new Vector2(0.0f, 0.0f), 0.0f,
										  new Color(255, 255, 255, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.0095f, true);
						text.SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 0), new Vector4(0.0f),
																								new Color(255, 255, 255, 255), 0.2f));

						m_piece.Pause();
						m_next_piece.Pause();
						m_well.Pause();
					} else if (m_state == EGameplayState.PAUSED) {
						m_se_mgr.GetSpriteElement("pause_bg").SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 255), new Vector4(0.0f),
																							new Color(255, 255, 255, 0), 0.2f), UnPause);
						m_se_mgr.GetTextElement("pause_text").SetColorAnim(new ColorAnimParam(new Color(255, 255, 255, 255), new Vector4(0.0f),
																							new Color(255, 255, 255, 0), 0.2f));
						m_unpausing = true;
					}
					return true;
				}
				break;
			// Releases only undo the shoulder count, and only while paused, so that count tracks
			// buttons currently held during the pause.
			case InputEvent.Motion.RELEASE:
				switch (input_event.m_type) {
				case InputEvent.Type.BUTTON_RB:
					if (m_started_paused) {
						return false;
					}
					if (m_state == EGameplayState.PAUSED) {
						m_quit--;
					}
					break;
				case InputEvent.Type.BUTTON_LB:
					if (m_started_paused) {
						return false;
					}
					if (m_state == EGameplayState.PAUSED) {
						m_quit--;
					}
					break;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Does nothing, because all pause behaviour is handled by the pause and resume calls and
		/// the fade callbacks.
		/// </summary>
		private void PausedUpdate(GameTime time)
		{
		}

		/// <summary>
		/// Advances everything during active play: the background helpers, the cameras (the mini
		/// camera follows the well), the wobble animations, the HUD text, and then the piece
		/// lifecycle. A landed piece is put into the well or just thuds, and it is disposed. When
		/// the well has finished dropping, either the run ends as a loss or the next piece is
		/// promoted and a new next piece is rolled. The well updates last.
		/// </summary>
		private void GameplayUpdate(GameTime time)
		{
			if (m_bubbles0 != null) {
				m_bubbles0.Update(time);
			}
			if (m_bubbles1 != null) {
				m_bubbles1.Update(time);
			}
			if(m_tunnel0 != null)
			{
				m_tunnel0.Update(time);
			}
			if(m_tunnel1 != null)
			{
				m_tunnel1.Update(time);
			}
			
			if(m_desert != null)
			{
				m_desert.Update(time);
			}

			m_camera.Update(time, m_sprite_well_target);
			if(m_well != null)
			{
				float depth = m_level_data.GetWellDepth();
				// The mini camera keeps a fixed 10-unit offset in Y for depth 10 and moves up by 2
				// for each slab between the well depth and GetMinSlab. For example, with depth 10
				// and a minimum slab of 7, the position y is -10 + 6 = -4 and the target y is -20
				// + 6 = -14.
				Vector3 pos = new Vector3(0.0f, -2.0f * depth + depth + (m_well.Depth - m_well.GetMinSlab()) * 2.0f, (2.25f / 4.0f) * m_level_data.GetWellDepth());
				Vector3 tar = new Vector3(0.0f, -2.0f * depth + (m_well.Depth - m_well.GetMinSlab()) * 2.0f, 0.0f);
				m_mini_camera.LookAt(pos, tar);
			}
			m_mini_camera.Update(time, m_sprite_mini_well_target);
			m_next_camera.Update(time, m_sprite_next_target);

			m_cos_width.Update(time);
			m_cos_wavelength.Update(time);

			if (!m_demo_mode) {
				m_se_mgr.GetTextElement("stagetext").SetText(m_level_data.GetStageNum().ToString());
				m_se_mgr.GetTextElement("settext").SetText(m_level_data.GetSetName());
				m_se_mgr.GetTextElement("slabtext").SetText(m_level_data.GetRemainingSlabs().ToString());
				m_se_mgr.GetTextElement("sscoretext").SetText(m_level_data.GetStageScore().ToString());
				m_se_mgr.GetTextElement("tscoretext").SetText(m_level_data.GetHiScore().ToString());
			}

			m_piece.Update(time);
			if (!m_piece.Disposed() && m_piece.Done())
			{
				// Only NORMAL and INVALID pieces are added to the well with the drop sound. WEIGHT
				// and IMMOBILE pieces play a thud and vanish. In both cases the piece is disposed
				// and the end code is set to WAIT.
				if (m_piece.GetSpecialType() == Piece.ESpecialType.NORMAL || m_piece.GetSpecialType() == Piece.ESpecialType.INVALID) {
					m_piece.SetIntoWell();
					m_audio.PlaySoundEffect("PieceDrop", 0.75f, m_piece.GetPan());
				} else {
					m_audio.PlaySoundEffect("Thud", 0.75f, m_piece.GetPan());
				}
				m_piece.Dispose();
				m_dispose_code = EDisposeCode.WAIT;
			}
			// Promotion waits until the well has stopped its drop animation, so the next piece
			// never enters during a slab drop.
			if (m_piece.Disposed() && !m_well.Dropping())
			{
				// When the next piece's Test returns true the run is lost: both pieces are
				// released, the music stops, Fail plays, and a full-screen black fader fades in
				// over 4 s. m_time restarts so that Update's 4-second fallback counts from here.
				if (m_next_piece.Test())
				{
					m_disposing = true;
					m_block_input = true;
					m_piece.Dispose();
					m_next_piece.Dispose();
					MediaPlayer.Stop();
					m_audio.PlaySoundEffect("Fail", 1.0f, 0.0f);
					m_se_mgr.CreateSpriteElement("endfader", "white", new Vector2(0.0f, 0.0f), new Vector2(1280.0f, 720.0f) / 32.0f, new Vector2(0.0f, 0.0f), 0.0f,
													new Color(0, 0, 0, 0), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.3f);
					m_se_mgr.GetSpriteElement("endfader").SetColorAnim(new ColorAnimParam(new Color(0, 0, 0, 0), new Vector4(0.0f),
													new Color(0, 0, 0, 255), 4.0f));
					m_time = 0.0f;
					return;
				}
				else
				{
					// The old next piece becomes current and only now gets its well impact and
					// registration. A replacement next piece is then rolled with the same
					// validation loop as NewLevel.
					m_piece = m_next_piece;
					m_piece.CalculateWellImpact();
					m_well.RegisterPiece(m_piece);

					bool invalid;	
					do {
						Piece.EPieceType type = (Piece.EPieceType)(m_random.Next() % (int)Piece.EPieceType.PIECE_COUNT);
						Piece.ESpecialType special = Piece.ESpecialType.NORMAL;
						int special_roll = m_random.Next() % 100;
						if (special_roll > 95 && m_options.GetInfWeighted()) {
							if (special_roll > 98) {
								special = Piece.ESpecialType.IMMOBILE;
							} else {
								special = Piece.ESpecialType.WEIGHT;
							}
						}
						m_next_piece = new Piece(ref m_content, ref m_input, ref m_well, ref m_options, ref m_level_data, type, m_level_data.GetDropRate(), special, m_demo_mode, m_started_paused);
						m_next_piece.SetRotationCallback(PieceRotated);
						m_next_piece.SetScoreCallback(IncreaseScore);

						invalid = !m_well.PieceValid(m_next_piece) || !m_level_data.PieceValid(m_next_piece);

						if (invalid)
						{
							m_next_piece.Dispose();
						}

					} while (invalid);
				}
			}
			m_well.Update(time);
		}

		/// <summary>
		/// Is one scripted demo press: the button to send, and the time in seconds, on the m_time
		/// clock, after which it fires. A negative time marks the end of the script.
		/// </summary>
		private struct SDemoInput {
			public InputEvent.Type m_event_type;
			public float m_time;
			public SDemoInput(InputEvent.Type type, float time) {
				m_event_type = type;
				m_time = time;
			}
		};
		private List<SDemoInput> m_demo_input;
		/// <summary>
		/// Index of the next demo entry to fire. It only increases, one step per fired entry.
		/// </summary>
		private int m_demo_index;
		/// <summary>
		/// When set, HandleInput ignores real play input (demo mode, or a session that is ending).
		/// </summary>
		private bool m_block_input;
		/// <summary>
		/// Counts seconds toward the next blink of the demo label. It is reset to 0 at each blink.
		/// </summary>
		private float m_demo_blink;

		/// <summary>
		/// Is the end reason reported through GetDisposeCode. WAIT is also written each time a
		/// piece lands, so it is overwritten during normal play.
		/// </summary>
		public enum EDisposeCode
		{
			WORLD_WIN,
			WORLD_LOSE,
			DEMO_DONE,
			SKIP,
			WAIT,
			CODE_COUNT
		}

		/// <summary>
		/// The three intro states exist, but Update moves them straight to GAMEPLAY. Draw renders
		/// only in GAMEPLAY and PAUSED.
		/// </summary>
		private enum EGameplayState
		{
			LEVEL_INTRO_IN,
			LEVEL_INTRO_WAIT,
			LEVEL_INTRO_OUT,
			GAMEPLAY,
			LEVEL_OUTRO_IN,
			LEVEL_OUTRO_WAIT,
			LEVEL_OUTRO_OUT,
			PAUSED,
			STATE_COUNT
		}

		private GraphicsDeviceManager m_gfx;
		private ScreenElementMgr m_se_mgr;
		private InputManager m_input;
		private AudioManager m_audio;
		private Camera m_camera;
		private Camera m_mini_camera;
		private Camera m_next_camera;
		private LevelData m_level_data;
		private Well m_well;
		private RenderTarget2D m_piece_target0;
		private RenderTarget2D m_piece_target1;
		private RenderTarget2D m_well_target0;
		private RenderTarget2D m_well_target1;
		private RenderTarget2D m_mini_well_target0;
		private RenderTarget2D m_mini_well_target1;
		private RenderTarget2D m_next_piece_target0;
		private RenderTarget2D m_next_piece_target1;
		private RenderTarget2D m_tunnel_target0;
		private RenderTarget2D m_tunnel_target1;
		private RenderTarget2D m_tunnel_target2;
		private RenderTarget2D m_tunnel_target3;
		/// <summary>
		/// The active target of each pair is the one drawn into on this frame, and the sprite
		/// target is the one a screen element shows. Draw swaps every pair together through
		/// m_target_swap.
		/// </summary>
		private RenderTarget2D m_active_piece_target;
		private RenderTarget2D m_sprite_piece_target;
		private RenderTarget2D m_active_well_target;
		private RenderTarget2D m_sprite_well_target;
		private RenderTarget2D m_active_mini_well_target;
		private RenderTarget2D m_sprite_mini_well_target;
		private RenderTarget2D m_active_next_target;
		private RenderTarget2D m_sprite_next_target;
		private RenderTarget2D m_active_tunnel0_target;
		private RenderTarget2D m_sprite_tunnel0_target;
		private RenderTarget2D m_active_tunnel1_target;
		private RenderTarget2D m_sprite_tunnel1_target;
		private RenderTarget2D m_blur_target0;
		private RenderTarget2D m_blur_target1;
		private RenderTarget2D m_blur_target2;
		private RenderTarget2D m_blur_target3;

		/// <summary>
		/// Decides which target of each pair is active, and flips once at the end of every Draw.
		/// </summary>
		private bool m_target_swap;
		/// <summary>
		/// Is chosen per effect in NewLevel and used to clear the well target before the well is
		/// drawn.
		/// </summary>
		private Color m_well_clear_color;

		private OptionsData m_options;

		private ContentManager m_content;

		private Piece m_piece;
		private Piece m_next_piece;

		private Effect m_hblur_effect;
		private Effect m_vblur_effect;
		private Effect m_piece_effect;
		private Effect m_sprite_effect;

		private Tunnel m_tunnel0;
		private Tunnel m_tunnel1;
		private CylinderScroller m_desert;
		private float m_gear0_rot;
		private float m_gear1_rot;
		private float m_gear2_rot;
		private BubbleGenerator m_bubbles0;
		private BubbleGenerator m_bubbles1;

		/// <summary>
		/// Is the phase timer for the outro states, unlike m_time, which is the session and demo
		/// clock.
		/// </summary>
		private float m_elapsed_time;

        /// <summary>
        /// Has the same signature as IncreaseScore, which is the method handed to pieces as their
        /// score callback.
        /// </summary>
        public delegate void ScoreEvent(int amount, bool drop);
		private Song m_song;

		/// <summary>
		/// Is set by GameDone. It decides whether LEVEL_OUTRO_OUT builds the next level or ends the
		/// session, and which end code the disposing branch chooses.
		/// </summary>
		private bool m_win;

		private float m_time;

		private bool m_demo_mode;

		private Random m_random;

		private bool m_disposing;
		private EDisposeCode m_dispose_code;
		private bool m_disposed;

		private EGameplayState m_state;

		/// <summary>
		/// Counts the shoulder buttons held while paused, and reaching 2 quits the session.
		/// </summary>
		private int m_quit;

		private FloatAnimParam m_cos_width;
		private FloatAnimParam m_cos_wavelength;

		/// <summary>
		/// Counts consecutive slab drops for the FaceDropped multiplier. IncreaseScore resets it on
		/// any non-drop score.
		/// </summary>
		private int m_simul_slab_count;

		/// <summary>
		/// Is true while a pause fade-out is running, so extra toggles are ignored until UnPause
		/// clears it.
		/// </summary>
		private bool m_unpausing;
		/// <summary>
		/// Keeps Update forcing PAUSED and keeps the pieces built paused, until the A press and
		/// UnPause clear it.
		/// </summary>
		private bool m_started_paused;
	}
}
