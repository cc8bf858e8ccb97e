/*
 * Describes one input occurrence as three public fields: the gamepad index, whether a control was
 * pressed, released or neither, and which control. The constructor copies its arguments straight
 * into those fields.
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

using EvmeRo;

namespace EvmeRo
{
	public class InputEvent
	{
		public enum Motion
		{
			PRESS,
			RELEASE,
			NONE,
		}
		
		// all the possible input types
		public enum Type
		{
			/// <summary>
			/// Starting at zero keeps the values contiguous, from BUTTON_A as 0 up to BUTTON_CUSTOM
			/// as 19.
			/// </summary>
			BUTTON_A = 0,
			BUTTON_B,
			BUTTON_X,
			BUTTON_Y,
			BUTTON_LB,
			BUTTON_RB,
			BUTTON_LS,
			BUTTON_RS,
			BUTTON_BACK,
			BUTTON_START,
			BUTTON_UP,
			BUTTON_DOWN,
			BUTTON_LEFT,
			BUTTON_RIGHT,
			BUTTON_NONE,
			DPAD_UP,
			DPAD_DOWN,
			DPAD_LEFT,
			DPAD_RIGHT,
			BUTTON_CUSTOM,
		};
		
		public int m_pad; // gamepad index
		public Motion m_motion; // press, release, etc
		public Type m_type;

		public InputEvent(int pad, Motion motion, Type type)
		{
			m_pad = pad;
			m_motion = motion;
			m_type = type;
		}
	}
}
