/*
 * Represents one menu entry made of an optional sprite, optional text and a table of callbacks
 * keyed by menu event type. HandleEvent handles focus changes itself. It sets brightness at once
 * and, when the focus state actually changes, starts short colour, scale and slide animations on
 * the text. Every other event goes to the callback registered for it, which receives the event and
 * the item's id. Dispose drops the sprite and text, after which focus events only flip the flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using EvmeRo;

namespace EvmeRo
{
	public class MenuItem
	{
		private string m_id;
		private SpriteElement m_sprite;
		private TextElement m_text;
		private Dictionary<UIMenu.EMenuEventType, UIMenuEvent> m_event_handlers;
		public bool m_disposed;
		public bool m_focused;

		private float m_focus_brightness;
		private float m_unfocus_brightness;

		private float m_hack_center_x;
		private float m_focus_scale;
		private float m_unfocus_scale;

		public string GetID() { return m_id; }

		public SpriteElement GetSprite(){ return m_sprite;}
		public TextElement GetText(){ return m_text;}

		public void Dispose() {m_disposed = true; m_sprite = null; m_text = null;}

		/// <summary>
		/// fb and ufb are the focused and unfocused brightness, fs and ufs the focused and
		/// unfocused text scale, and h_cx the horizontal distance the text slides on a focus
		/// change.
		/// </summary>
		public MenuItem(string id, SpriteElement sprite, TextElement text,
			float fb, float ufb, float fs, float ufs, float h_cx)
		{
			m_id = id;
			m_sprite = sprite;
			m_text = text;
			m_event_handlers = new Dictionary<UIMenu.EMenuEventType,UIMenuEvent>(16);
			m_disposed = false;
			m_focus_brightness = fb;
			m_unfocus_brightness = ufb;
			m_hack_center_x = h_cx;
			m_focus_scale = fs;
			m_unfocus_scale = ufs;
			// Starting as focused means the first FOCUS event starts no animations, while the
			// first UNFOCUS does.
			m_focused = true;
		}

		public void RegisterEvent(UIMenu.EMenuEventType type, UIMenuEvent callback)
		{
			// Dictionary.Add throws on a second registration for the same event type, so each type
			// holds at most one callback.
			m_event_handlers.Add(type, callback);
		}

		public bool HandleEvent(UIMenu.EMenuEventType menu_event)
		{
			switch(menu_event)
			{
				case UIMenu.EMenuEventType.FOCUS:
				{
					if(m_sprite != null)
					{
						m_sprite.SetBrightness(m_focus_brightness);
					}
					if(m_text != null)
					{
						m_text.SetBrightness(m_focus_brightness);
						if(!m_focused)
						{
							m_text.SetColorAnim(
							new ColorAnimParam(
							new Color(192, 192, 192, (int)m_text.GetColor().A),
							new Vector4(0.0f),
							new Color(0, 255, 0, (int)m_text.GetColor().A),
							0.2f));
						
							m_text.SetScaleAnim(new Vector2AnimParam(
								new Vector2(m_unfocus_scale),
								new Vector2(0.0f),
								new Vector2(m_focus_scale),
								0.2f));

							// A slide still running is snapped to its destination and stopped
							// first, so the new slide starts where the previous one would have
							// ended and focus and unfocus shifts stay symmetric.
							if(m_text.GetPositionAnim().IsUpdating())
							{
								m_text.GetPositionAnim().OverrideCurr(m_text.GetPositionAnim().GetDest());
								m_text.GetPositionAnim().SetActive(false);
							}
							Vector2 m_current = m_text.GetPosition();
							// With h_cx of 20 and text resting at (100, 50), focusing slides it to
							// (80, 50); the matching UNFOCUS branch slides it back to (100, 50).
							Vector2 m_final = m_current - new Vector2(m_hack_center_x, 0.0f);
							m_text.SetPositionAnim(new Vector2AnimParam(m_current, new Vector2(0.0f), m_final, 0.2f));
						}
					}
					m_focused = true;
				} return true;
				case UIMenu.EMenuEventType.UNFOCUS:
				{
					if(m_sprite != null)
					{
						m_sprite.SetBrightness(m_unfocus_brightness);
					}
					if(m_text != null)
					{
						m_text.SetBrightness(m_unfocus_brightness);
						if(m_focused)
						{
							m_text.SetColorAnim(
							new ColorAnimParam(
							new Color(0, 255, 0, (int)m_text.GetColor().A),
							new Vector4(0.0f),
							new Color(192, 192, 192, (int)m_text.GetColor().A),
							0.2f));
						
							m_text.SetScaleAnim(new Vector2AnimParam(
								new Vector2(m_focus_scale),
								new Vector2(0.0f),
								new Vector2(m_unfocus_scale),
								0.2f));

							if(m_text.GetPositionAnim().IsUpdating())
							{
								m_text.GetPositionAnim().OverrideCurr(m_text.GetPositionAnim().GetDest());
								m_text.GetPositionAnim().SetActive(false);
							}
							Vector2 m_current = m_text.GetPosition();
							Vector2 m_final = m_current + new Vector2(m_hack_center_x, 0.0f);
							m_text.SetPositionAnim(new Vector2AnimParam(m_current, new Vector2(0.0f), m_final, 0.2f));
						}
					}
					m_focused = false;
				} return true;
				default:
				{
					// FOCUS and UNFOCUS never reach here, so callbacks registered for them are not
					// called; an event type with no callback returns false.
					if(m_event_handlers.ContainsKey(menu_event))
					{
						UIMenuEvent f_handler = m_event_handlers[menu_event];
						f_handler(menu_event, m_id);
						return true;
					}
				}break;
			}

			return false;
		}
	}
}
