/*
 * Plays the startup logo sequence as a timed state machine driven by Update, and preloads the
 * game's content partway through. Update adds each frame's elapsed seconds to m_time. Each state
 * waits for its own threshold, resets the timer to 0 and moves to the next state, so every
 * threshold is a per-state duration. The logo video loaded in the constructor starts when
 * DORRAVIK_WAIT ends. Its current frame is copied onto the "video" sprite every frame during
 * CROSSFADE and BAT_WAIT, and the sprite is removed on the step into DONE. Callers read the
 * returned status to see when the sequence has finished.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

using EvmeRo;



namespace EvmeRo {
public class IntroBumper {
	/// <summary>
	/// Update moves through these states in the order listed. STATUS_COUNT is never assigned.
	/// </summary>
	public enum EBumperStatus {
		INIT,
		DORRAVIK_ANIM_IN,
		DORRAVIK_WAIT,
		CROSSFADE,
		BAT_WAIT,
		BAT_ANIM_OUT,
		DONE,
		STATUS_COUNT
	};

	private ScreenElementMgr m_se_mgr;
	private ContentManager m_content;
	private EBumperStatus m_status;
	/// <summary>
	/// Seconds spent in the current state. Every transition in Update resets it to 0.
	/// </summary>
	private float m_time;

	private bool m_disposed;

	/// <summary>
	/// The video is loaded once in the constructor, and the single player created there plays it
	/// when DORRAVIK_WAIT ends.
	/// </summary>
	private Video m_video;
	private VideoPlayer m_player;


	// methods
	public void Dispose() {
		// Sets the flag and asks the manager to remove two elements by id. The "video" sprite is
		// not among them, because Update removes it on reaching DONE.
		m_disposed = true;
		m_se_mgr.DestroyScreenElement( "background" );
		m_se_mgr.DestroyScreenElement( "ralvato" );
	}

	public IntroBumper( ref ScreenElementMgr se, ref ContentManager content ) {
		m_se_mgr = se;
		m_content = content;
		m_status = EBumperStatus.INIT;
		m_time = 0.0f;
		m_disposed = false;

		// Loading the video up front means it is ready the moment Update starts playback.
		m_video = m_content.Load<Video>( "logo" );
		m_player = new VideoPlayer();
	}

	/// <summary>
	/// Loads every listed song, sound, texture, volume texture, effect, model and font through the
	/// shared ContentManager and discards the returned objects. ContentManager caches assets by
	/// name, so later Load calls with the same names return the cached object instead of reading it
	/// again. The method runs synchronously inside one Update call, so that frame does not return
	/// until every asset is loaded.
	/// </summary>
	private void PreloadAllGameAssets() {
		m_content.Load<Song>( "tunnel_music" );
		m_content.Load<Song>( "title" );

		m_content.Load<SoundEffect>( "Win" );
		m_content.Load<SoundEffect>( "WellDrop" );
		m_content.Load<SoundEffect>( "Thud" );
		m_content.Load<SoundEffect>( "Rotate_a" );
		m_content.Load<SoundEffect>( "Rotate_b" );
		m_content.Load<SoundEffect>( "Select" );
		m_content.Load<SoundEffect>( "Select2" );
		m_content.Load<SoundEffect>( "Selection" );
		m_content.Load<SoundEffect>( "PieceDrop" );
		m_content.Load<SoundEffect>( "LevelDone" );
		m_content.Load<SoundEffect>( "fail" );

		m_content.Load<Texture2D>( "alphablox" );
		m_content.Load<Texture2D>( "battyblox" );
		m_content.Load<Texture2D>( "bclogo2" );
		m_content.Load<Texture2D>( "big-gear_normal" );
		m_content.Load<Texture2D>( "big-gear_spec" );
		m_content.Load<Texture2D>( "big-gear_texture" );
		m_content.Load<Texture2D>( "blockface" );
		m_content.Load<Texture2D>( "blockface_edge" );
		m_content.Load<Texture2D>( "blockface_new_brushed" );
		m_content.Load<Texture2D>( "blockface_new_brushedN" );
		m_content.Load<Texture2D>( "blockface_vector" );
		m_content.Load<Texture2D>( "blocknormal_vector" );
		m_content.Load<Texture2D>( "blockface_wipe" );
		m_content.Load<Texture2D>( "blockfaceN" );
		m_content.Load<Texture2D>( "blocktoonenv" );
		m_content.Load<Texture2D>( "blur_atten" );
		m_content.Load<Texture2D>( "box_diffuse01" );
		m_content.Load<Texture2D>( "box_diffuse01_shdw" );
		m_content.Load<Texture2D>( "box_diffuse02" );
		m_content.Load<Texture2D>( "box_diffuse02_shdw" );
		m_content.Load<Texture2D>( "box_diffuse03" );
		m_content.Load<Texture2D>( "box_diffuse03_shdw" );
		m_content.Load<Texture2D>( "box_diffuse04" );
		m_content.Load<Texture2D>( "box_diffuse04_shdw" );
		m_content.Load<Texture2D>( "brushed" );
		m_content.Load<Texture2D>( "brushed_square_bevel" );
		m_content.Load<Texture2D>( "brushed_square_scrim" );
		m_content.Load<Texture2D>( "brushed2" );
		m_content.Load<Texture2D>( "bubble" );
		m_content.Load<Texture2D>( "cycle0" );
		m_content.Load<Texture2D>( "cycle1" );
		m_content.Load<Texture2D>( "desert_sky" );
		m_content.Load<Texture2D>( "gb_geo_hud_bg" );
		m_content.Load<Texture2D>( "gb_geo_wellwall0" );
		m_content.Load<Texture2D>( "gb_ms_blockface" );
		m_content.Load<Texture2D>( "gb_ms_blockface_shdw" );
		m_content.Load<Texture2D>( "gb_ms_hudbg" );
		m_content.Load<Texture2D>( "gb_ms_wall_wipe" );
		m_content.Load<Texture2D>( "gb_ms_wellbottom" );
		m_content.Load<Texture2D>( "gb_ms_wellwall0" );
		m_content.Load<Texture2D>( "gear_enviroment" );
		m_content.Load<Texture2D>( "help_controls" );
		m_content.Load<Texture2D>( "HorizonAtten" );
		m_content.Load<Texture2D>( "ingame_ui_steam_background" );
		m_content.Load<Texture2D>( "ingame_ui_steam_complete" );
		m_content.Load<Texture2D>( "ingame_ui_steam_top" );
		m_content.Load<Texture2D>( "ingame_ui_steam_tubebacks" );
		m_content.Load<Texture2D>( "little-gear_normal" );
		m_content.Load<Texture2D>( "little-gear_spec" );
		m_content.Load<Texture2D>( "little-gear_texture" );
		m_content.Load<Texture2D>( "ms02_well_edge" );
		m_content.Load<Texture2D>( "noise_atten" );
		// NoiseVolume is the only asset loaded as Texture3D. ContentManager requires the requested
		// type to match the built asset.
		m_content.Load<Texture3D>( "NoiseVolume" );
		m_content.Load<Texture2D>( "purchase" );
		m_content.Load<Texture2D>( "sky" );
		m_content.Load<Texture2D>( "title_highlight" );
		m_content.Load<Texture2D>( "titleblox" );
		m_content.Load<Texture2D>( "titleblox2" );
		m_content.Load<Texture2D>( "titleface" );
		m_content.Load<Texture2D>( "visualizer0" );
		m_content.Load<Texture2D>( "visualizer1" );
		m_content.Load<Texture2D>( "wall_wipe" );
		m_content.Load<Texture2D>( "weight_diffuse" );
		m_content.Load<Texture2D>( "white" );

		m_content.Load<Effect>( "blender" );
		m_content.Load<Effect>( "dirt" );
		m_content.Load<Effect>( "gbmspiece" );
		m_content.Load<Effect>( "gbmswellblock" );
		m_content.Load<Effect>( "hblur" );
		m_content.Load<Effect>( "vblur" );
		m_content.Load<Effect>( "noisysprite" );
		m_content.Load<Effect>( "pieceedge" );
		m_content.Load<Effect>( "rotozoom" );
		m_content.Load<Effect>( "sprite" );
		m_content.Load<Effect>( "tilemap" );
		m_content.Load<Effect>( "titleedge" );
		m_content.Load<Effect>( "tunnel" );
		m_content.Load<Effect>( "uberpiece" );
		m_content.Load<Effect>( "ubertitleblock" );
		m_content.Load<Effect>( "ubertitlez" );
		m_content.Load<Effect>( "ubertorus" );
		m_content.Load<Effect>( "uberwellblock" );
		m_content.Load<Effect>( "visualizer" );
		m_content.Load<Effect>( "wellblock" );
		m_content.Load<Effect>( "wellpiece" );
		m_content.Load<Effect>( "wirewell" );
		m_content.Load<Effect>( "wobbly" );
		m_content.Load<Effect>( "zclear" );
		m_content.Load<Effect>( "zset" );

		m_content.Load<Model>( "plus_medium" );
		m_content.Load<Model>( "dot" );
		m_content.Load<Model>( "dot_round" );
		m_content.Load<Model>( "i_huge" );
		m_content.Load<Model>( "i_large" );
		m_content.Load<Model>( "i_medium" );
		m_content.Load<Model>( "i_small" );
		m_content.Load<Model>( "i_small_round" );
		m_content.Load<Model>( "l_extend" );
		m_content.Load<Model>( "l_huge" );
		m_content.Load<Model>( "l_large" );
		m_content.Load<Model>( "l_medium" );
		m_content.Load<Model>( "l_small" );
		m_content.Load<Model>( "l_triplet" );
		m_content.Load<Model>( "l_ttriplet_long" );
		m_content.Load<Model>( "o_extend" );
		m_content.Load<Model>( "o_extend_double" );
		m_content.Load<Model>( "o_medium" );
		m_content.Load<Model>( "plus_medium" );
		m_content.Load<Model>( "s_huge" );
		m_content.Load<Model>( "s_large" );
		m_content.Load<Model>( "s_medium" );
		m_content.Load<Model>( "t_huge" );
		m_content.Load<Model>( "t_medium" );
		m_content.Load<Model>( "t_offset" );

		m_content.Load<SpriteFont>( "contm48" );
		m_content.Load<SpriteFont>( "Florence48" );
		m_content.Load<SpriteFont>( "Miramonte58" );
		m_content.Load<SpriteFont>( "OldSansBlack48" );
		m_content.Load<SpriteFont>( "Transuranium48" );
		m_content.Load<SpriteFont>( "tsbb48" );

	}

	public EBumperStatus Update( GameTime time, bool active ) {
		// While inactive, the status is returned without adding elapsed time, so pauses do not
		// count against the state timers.
		if ( !active ) {
			return m_status;
		}

		// Time is added before the switch. In the INIT case this frame's time is thrown away by
		// the reset below.
		m_time += (float)time.ElapsedGameTime.TotalSeconds;

		// The thresholds add up to 0.05 + 0.05 + 1.0 + 5.5 + 0.75 = 7.35 seconds of active time,
		// plus the single INIT call, before DONE is returned.
		switch( m_status ) {
			// INIT lasts exactly one active Update call, whatever the elapsed time.
			case EBumperStatus.INIT:
			{
				m_status = EBumperStatus.DORRAVIK_ANIM_IN;
				m_time = 0.0f;

			} break;
			case EBumperStatus.DORRAVIK_ANIM_IN:
			{
				// The preload runs right after the timer is reset, so DORRAVIK_WAIT's 0.05 seconds
				// are counted from the elapsed times of later calls.
				if ( m_time >= 0.05f ) {
					m_status = EBumperStatus.DORRAVIK_WAIT;
					m_time = 0.0f;
					PreloadAllGameAssets();
				}
			} break;
			case EBumperStatus.DORRAVIK_WAIT:
			{
				if ( m_time >= 0.05f ) {
					m_status = EBumperStatus.CROSSFADE;
					m_time = 0.0f;
					m_player.Play( m_video );
					// The sprite gets the player's texture at the moment playback starts, with a
					// 1280x720 source rectangle at layer depth 0.5.
					m_se_mgr.CreateSpriteElement( "video", m_player.GetTexture(), new Vector2( 0.0f ), new Vector2( 1.0f ), new Vector2( 0.0f ), 0.0f, new Color( 255, 255, 255, 255 ), new Rectangle( 0, 0, 1280, 720 ), SpriteEffects.None, 0.5f );
				}
			} break;
			case EBumperStatus.CROSSFADE:
			{
				// The player's texture is fetched again every frame and set on the sprite, so the
				// sprite shows the video's current frame.
				m_se_mgr.GetSpriteElement( "video" ).SetTexture( m_player.GetTexture() );
				// CROSSFADE and BAT_WAIT do the same per-frame copy and differ only in duration.
				// Together the video shows for about 1.0 + 5.5 = 6.5 seconds before it stops.
				if ( m_time >= 1.0f ) {
					m_time = 0.0f;
					m_status = EBumperStatus.BAT_WAIT;
				}
			} break;
			case EBumperStatus.BAT_WAIT:
			{
				m_se_mgr.GetSpriteElement( "video" ).SetTexture( m_player.GetTexture() );
				if ( m_time >= 5.5f ) {
					m_status = EBumperStatus.BAT_ANIM_OUT;
					m_time = 0.0f;
					// After Stop, no further frames are copied, so the sprite holds the last
					// texture set for the 0.75 seconds of BAT_ANIM_OUT.
					m_player.Stop();
				}
			} break;
			case EBumperStatus.BAT_ANIM_OUT:
			{
				if ( m_time >= 0.75f ) {
					m_status = EBumperStatus.DONE;
					m_time = 0.0f;
					// Once the status is DONE no case matches, so later calls only add time and
					// return DONE again.
					m_se_mgr.DestroyScreenElement( "video" );
				}
			} break;
		}

		// The status is returned after any transition made in this call, so the caller sees the
		// new state on the same frame.
		return m_status;
	}

}  // class IntroBumper



}  // namespace EvmeRo
