/*
 * Loads sound effects through the content manager into a table keyed by asset name and plays a new
 * instance of one at a given volume and pan. It also keeps the latest instance started under each
 * name, so IsPlaying can tell whether that sound is still playing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace EvmeRo
{
	// the gameplay's sound effects, loaded and played by name
	public class AudioManager
	{
		private ContentManager m_content;
		private Dictionary<string, SoundEffect> m_effects;
		private Dictionary<string, SoundEffectInstance> m_playing;

		public AudioManager(ref ContentManager content)
		{
			m_content = content;
			m_effects = new Dictionary<string, SoundEffect>();
			m_playing = new Dictionary<string, SoundEffectInstance>();
		}

		public void LoadSoundEffect(string name)
		{
			m_effects[name] = m_content.Load<SoundEffect>(name);
		}

		// a name that was never loaded plays nothing
		public void PlaySoundEffect(string name, float volume, float pan)
		{
			if (!m_effects.ContainsKey(name))
			{
				return;
			}
			SoundEffectInstance instance = m_effects[name].CreateInstance();
			instance.Volume = volume;
			instance.Pan = pan;
			instance.Play();
			// This replaces any earlier instance kept under the name, so IsPlaying reports only on
			// the most recent play.
			m_playing[name] = instance;
		}

		public bool IsPlaying(string name)
		{
			return m_playing.ContainsKey(name) && m_playing[name].State == SoundState.Playing;
		}
	}
}
