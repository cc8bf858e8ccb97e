/*
 * Keeps menu items and their one-way direction links, each keyed by a string id, and handles input
 * through a listener that it registers with the InputManager when it is built. Only press events
 * count, and only while the menu is neither suspended nor disposed and some item has focus. A
 * d-pad or A press follows the focused item's link for that event type if it has one, moves the
 * focus and calls the focus callback with the new id and then the old one. Dispose unregisters the
 * listener and disposes every item.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using EvmeRo;

namespace EvmeRo
{
	// a menu of MenuItems driven by the InputManager: the d-pad moves the focus along the
	// links between items, or goes to the focused item when there is no link; A selects
	public class UIMenu
	{
		public enum EMenuEventType
		{
			FOCUS,
			UNFOCUS,
			DIR_UP,
			DIR_DOWN,
			DIR_LEFT,
			DIR_RIGHT,
			BTN_SELECT,
		}

		private InputManager m_input;
		private ScreenElementMgr m_se_mgr;
		private HandleInput m_listener;
		private Dictionary<string, MenuItem> m_items;
		/// <summary>
		/// Each source id has at most one target per event type, and LinkItems overwrites an
		/// earlier link of the same type. Links are one-way, so moving back needs a link of its
		/// own.
		/// </summary>
		private Dictionary<string, Dictionary<EMenuEventType, string>> m_links;
		private UIFocusCallback m_focus_cb;
		private string m_focus_id;
		private bool m_suspended;
		private bool m_disposed;

		public UIMenu(ref InputManager input, ref ScreenElementMgr se)
		{
			m_input = input;
			m_se_mgr = se;
			m_items = new Dictionary<string, MenuItem>();
			m_links = new Dictionary<string, Dictionary<EMenuEventType, string>>();
			m_listener = new HandleInput(HandleInput);
			m_input.RegisterListener(m_listener);
		}

		public void AddItem(string id, string sprite_id, string text_id, float fb, float ufb, float fs, float ufs, float h_cx)
		{
			// Both elements are looked up by id in the screen element manager, and adding an id
			// again replaces its item in the table.
			m_items[id] = new MenuItem(id, m_se_mgr.GetSpriteElement(sprite_id), m_se_mgr.GetTextElement(text_id), fb, ufb, fs, ufs, h_cx);
		}

		public MenuItem GetItem(string id)
		{
			return m_items[id];
		}

		public void LinkItems(string from, string to, EMenuEventType type)
		{
			if(!m_links.ContainsKey(from))
			{
				m_links[from] = new Dictionary<EMenuEventType, string>();
			}
			m_links[from][type] = to;
		}

		public void SetFocusChangedCallback(UIFocusCallback callback)
		{
			m_focus_cb = callback;
		}

		/// <summary>
		/// This sets the focus without calling the focus callback. With exclusive false, the other
		/// items keep whatever focus state they had, and an id that was never added throws
		/// KeyNotFoundException.
		/// </summary>
		public void FocusItem(string id, bool exclusive)
		{
			m_focus_id = id;
			m_items[id].HandleEvent(EMenuEventType.FOCUS);
			if(exclusive)
			{
				foreach(MenuItem item in m_items.Values)
				{
					if(item.GetID() != id)
					{
						item.HandleEvent(EMenuEventType.UNFOCUS);
					}
				}
			}
		}

		public void Suspend() { m_suspended = true; }
		public void Resume() { m_suspended = false; }

		public void Dispose()
		{
			m_disposed = true;
			m_input.UnregisterListener(m_listener);
			foreach(MenuItem item in m_items.Values)
			{
				item.Dispose();
			}
		}

		public bool HandleInput(InputEvent input_event)
		{
			// Until the first FocusItem call, m_focus_id is null, so every event returns false
			// here, as do all motions other than a press.
			if(m_suspended || m_disposed || m_focus_id == null || input_event.m_motion != InputEvent.Motion.PRESS)
			{
				return false;
			}

			EMenuEventType type;
			switch(input_event.m_type)
			{
				case InputEvent.Type.DPAD_UP: type = EMenuEventType.DIR_UP; break;
				case InputEvent.Type.DPAD_DOWN: type = EMenuEventType.DIR_DOWN; break;
				case InputEvent.Type.DPAD_LEFT: type = EMenuEventType.DIR_LEFT; break;
				case InputEvent.Type.DPAD_RIGHT: type = EMenuEventType.DIR_RIGHT; break;
				case InputEvent.Type.BUTTON_A: type = EMenuEventType.BTN_SELECT; break;
				default: return false;
			}

			string old_id = m_focus_id;
			if(m_links.ContainsKey(old_id) && m_links[old_id].ContainsKey(type))
			{
				m_focus_id = m_links[old_id][type];
				m_items[old_id].HandleEvent(EMenuEventType.UNFOCUS);
				m_items[m_focus_id].HandleEvent(EMenuEventType.FOCUS);
				if(m_focus_cb != null)
				{
					m_focus_cb(m_focus_id, old_id);
				}
				return true;
			}

			// A linked BTN_SELECT would have moved the focus above, so an A press reaches the item
			// only when it has no A link.
			return m_items[old_id].HandleEvent(type);
		}
	}
}
