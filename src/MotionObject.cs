/*
 * Base for objects that pair an id with an attached sprite element and a screen element manager.
 * The constructor is protected, so only subclasses create instances, and the default Update does
 * nothing until a subclass overrides it.
 */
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
	public class MotionObject
	{
		protected string m_id; // sprite unique identifier for lookup
		protected SpriteElement m_element; // pointer to an attached element
		protected ScreenElementMgr m_screen_element_mgr;

		protected MotionObject(){ m_id = "null";}
		public virtual void SetScreenElementManager(ref ScreenElementMgr mgr) { m_screen_element_mgr = mgr; }

		public string GetID() {return m_id;}
		public SpriteElement GetElement() {return m_element;}
		
		public virtual void Update(GameTime time) {}
	}
}
