#if WINDOWS
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace EvmeRo
{	
	// InputManager class
	public class InputManager
	{
		private const int MAX_LISTENERS = 10;
		private const int MAX_CONTROLLERS = 4;
		
		private int m_num_listeners;
		private HandleInput[] m_listeners;

		private int[] m_old_state;
		private int[] m_cur_state;
		
		private int[] m_button_up;
		private int[] m_button_down;
	
		private Vector2[] m_old_ls;
		private Vector2[] m_cur_ls;
		
		private Vector2[] m_old_rs;
		private Vector2[] m_cur_rs;
		
		private float[] m_old_lt;
		private float[] m_cur_lt;
		
		private float[] m_old_rt;
		private float[] m_cur_rt;
		
		private float[] m_left_stick_delay;
		private float[] m_right_stick_delay;
		
		private float m_deadzone;
		private float m_analog_delay;
		
		// controllers and motions
		private List<int> m_active_controllers;
		private int m_num_active_controllers;
		private bool m_obtaining_active_controller;
		
		public void SetAnalogDelay(float delay)
		{
			m_analog_delay = delay;
		}
		
		public bool ActiveControllerIsSignedIn()
		{
			foreach(var g in Gamer.SignedInGamers)
			{
				if((Int32)g.PlayerIndex == GetActiveController())
				{
					return true;
				}
			}
			return false;
		}
		
		public int GetActiveController()
		{
			return m_active_controllers[0];
		}
		
		public int GetActiveController(int index)
		{
			return m_active_controllers[index];
		}
		
		public int GetNumActiveControllers()
		{
			return m_num_active_controllers;
		}
		
		public bool ObtainingActiveController()
		{
			return m_obtaining_active_controller;
		}
		
		// constructor
		public InputManager()
		{
			m_num_active_controllers = 0;
			m_active_controllers = new List<int>(MAX_CONTROLLERS);
			m_obtaining_active_controller = true;
			
			m_listeners = new HandleInput[MAX_LISTENERS];
			
			m_old_state = new int[MAX_CONTROLLERS];
			m_cur_state = new int[MAX_CONTROLLERS];
			
			m_button_up = new int[MAX_CONTROLLERS];
			m_button_down = new int[MAX_CONTROLLERS];
		
			m_old_ls = new Vector2[MAX_CONTROLLERS];
			m_cur_ls = new Vector2[MAX_CONTROLLERS];
		
			m_old_rs = new Vector2[MAX_CONTROLLERS];
			m_cur_rs = new Vector2[MAX_CONTROLLERS];
			
			m_old_lt = new float[MAX_CONTROLLERS];
			m_cur_lt = new float[MAX_CONTROLLERS];
		
			m_old_rt = new float[MAX_CONTROLLERS];
			m_cur_rt = new float[MAX_CONTROLLERS];
			
			m_left_stick_delay = new float[MAX_CONTROLLERS];
			m_right_stick_delay = new float[MAX_CONTROLLERS];
			
			m_left_stick_delay[0] = m_left_stick_delay[1] = m_left_stick_delay[2] = m_left_stick_delay[3] = 0.0f;
			m_right_stick_delay[0] = m_right_stick_delay[1] = m_right_stick_delay[2] = m_right_stick_delay[3] = 0.0f;
			
			m_num_listeners = 0;
			
			m_deadzone = 0.5f;
		}
		
		// called to search for an input to use for all input
		public void ObtainActiveController()
		{
			m_obtaining_active_controller = true;
		}
		
		// method to register listeners
		public void RegisterListener(HandleInput listener)
		{
			if(m_num_listeners < MAX_LISTENERS)
			{
				m_listeners[m_num_listeners] = listener;
				m_num_listeners++;
			}
		}
	
		// method to unregister listeners
		public void UnregisterListener(HandleInput listener)
		{
			for(int i = 0; i < m_num_listeners; i++)
			{
				if(m_listeners[i] == listener)
				{
					for(int j = i; j < m_num_listeners - 1; j++)
					{
						m_listeners[j] = m_listeners[j + 1];
					}
					
					m_num_listeners -= 1;
					m_listeners[m_num_listeners] = null;
				}
			}
		}
		
		// dispatch event
		private void DispatchEvent(PlayerIndex player, InputEvent.Motion motion, InputEvent.Type type)
		{
			InputEvent e = new InputEvent(Convert.ToInt32(player), motion, type);
			
			for(int i = 0; i < m_num_listeners; i++)
			{
				// if script intercepts this input event
				if(m_listeners[i](e) == true)
				{
					return;
				}
			}
		}
		
		// converts a button state in an int
		private int ButtonStateToInt(GamePadDPad dpad, GamePadButtons buttons, GamePadDPad pad)
		{
			int state = 0;
			
			if(buttons.A == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_A);
			}
			
			if(buttons.B == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_RB);
			}
			
			if(buttons.X == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_LB);
			}
			
			if(buttons.Y == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_Y);
			}
			
			if(buttons.LeftShoulder == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_X);
			}
			
			if(buttons.RightShoulder == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_B);
			}
			
			if(buttons.Back == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_BACK);
			}
			
			if(buttons.Start == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_START);
			}
			
			if(buttons.RightStick == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_RS);
			}
			
			if(buttons.LeftStick == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_LS);
			}
			
			// d pad
			if(dpad.Up == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_UP);
			}
			
			if(dpad.Down == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_DOWN);
			}
			
			if(dpad.Left == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_LEFT);
			}
			
			if(dpad.Right == ButtonState.Pressed)
			{
				state |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_RIGHT);
			}
			
			return state;
		}
		
		// converts a keyboard state to an integer
		public int KeyboardStateToInt(KeyboardState state, int index)
		{
			int istate = 0;
			
			switch(index)
			{
				case 0:
				{
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.A))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_A);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.E))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_B);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.D))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_X);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Q))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_Y);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.W))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_LB);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_RB);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.OemQuotes))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_BACK);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_START);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Space))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_RS);
					}
					
					if(state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.R))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.BUTTON_LS);
					}
					
					if(state.IsKeyDown(Keys.Up))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_UP);
					}
					
					if(state.IsKeyDown(Keys.Down))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_DOWN);
					}
					
					if(state.IsKeyDown(Keys.Left))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_LEFT);
					}
					
					if(state.IsKeyDown(Keys.Right))
					{
						istate |= 1 << Convert.ToInt32(InputEvent.Type.DPAD_RIGHT);
					}
					break;
				}
				case 1:
				{
					break;
				}
				case 2:
				{
					break;
				}
				case 3:
				{
					break;
				}
			}
			
			return istate;
		}
		
		// Update, this function will run every frame and interpret the input states
		public void Update(GameTime time)
		{
			// look at all controllers
			for(PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four; player++)
			{
				// controller
				int index = Convert.ToInt32(player);
				
				// check if the player is already active
				bool inactive = true;
				foreach(int con in m_active_controllers)
				{
					if(con == index)
					{ 
						// player is already active
						inactive = false;
						break;
					}
				}
				
				// no controller will be used if an active controller has been set
				if(m_num_active_controllers > 0 && inactive == true)
				{
					continue;
				}
				
				// update analog delayer
				if(m_left_stick_delay[index] > 0)
				{
					m_left_stick_delay[index] -= (float)time.ElapsedGameTime.TotalSeconds;
				}
				
				if(m_right_stick_delay[index] > 0)
				{
					m_right_stick_delay[index] -= (float)time.ElapsedGameTime.TotalSeconds;
				}
				
				m_old_state[index] = m_cur_state[index];
				
				// determine motions
				m_cur_state[index] = ButtonStateToInt(GamePad.GetState(player).DPad, GamePad.GetState(player).Buttons, GamePad.GetState(player).DPad) | KeyboardStateToInt(Keyboard.GetState(), index);
				
				m_old_ls[index] = m_cur_ls[index];
				m_cur_ls[index] = GamePad.GetState(player).ThumbSticks.Left;
	
				m_old_rs[index] = m_cur_rs[index];
				m_cur_rs[index] = GamePad.GetState(player).ThumbSticks.Right;
				
				m_old_lt[index] = m_cur_lt[index];
				m_cur_lt[index] = GamePad.GetState(player).Triggers.Left;
	
				m_old_rt[index] = m_cur_rt[index];
				m_cur_rt[index] = GamePad.GetState(player).Triggers.Right;
				
				// get button up states
				m_button_up[index] = m_old_state[index] & ~m_cur_state[index];
				
				// get button down states
				m_button_down[index] = (~m_old_state[index]) & m_cur_state[index];
				
				int button_up = m_button_up[index];
				int button_down = m_button_down[index];
				
				float old_lt = m_old_lt[index];
				float old_lsx = m_old_ls[index].X;
				float old_lsy = m_old_ls[index].Y;
				
				float cur_lt = m_cur_lt[index];
				float cur_lsx = m_cur_ls[index].X;
				float cur_lsy = m_cur_ls[index].Y;
				
				float old_rt = m_old_rt[index];
				float old_rsx = m_old_rs[index].X;
				float old_rsy = m_old_rs[index].Y;
				
				float cur_rt = m_cur_rt[index];
				float cur_rsx = m_cur_rs[index].X;
				float cur_rsy = m_cur_rs[index].Y;
				
				// say if motion is press or release
				var m_motion_press = InputEvent.Motion.PRESS;
				var m_motion_release = InputEvent.Motion.RELEASE;
				
				/////
				// Send release input events
				////
				
				// buttons
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_A))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_A);
				}	
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_B))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_B);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_X))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_X);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_Y))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_Y);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_LB))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_LB);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_RB))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_RB);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_LS))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_LS);
				}	
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_RS))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_RS);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_BACK))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_BACK);
				}
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_START))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_START);
				}
				
				// dpad
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.DPAD_UP))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.DPAD_UP);
				}	
	
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.DPAD_DOWN))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.DPAD_DOWN);
				}	
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.DPAD_LEFT))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.DPAD_LEFT);
				}	
				
				if((button_up & (1 << Convert.ToInt32(InputEvent.Type.DPAD_RIGHT))) != 0)
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.DPAD_RIGHT);
				}
				
				/////
				// Send press input events
				////
				
				// buttons
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_A))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_A);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_B))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_B);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_X))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_X);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_Y))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_Y);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_LB))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_LB);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_RB))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_RB);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_LS))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_LS);
				}	
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_RS))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_RS);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_BACK))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_BACK);
				}
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.BUTTON_START))) != 0)
				{
					// get active controller
					if(m_obtaining_active_controller == true)
					{
						m_active_controllers.Add(index);
						m_num_active_controllers++;
						m_obtaining_active_controller = false;
					}
					
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_START);
				}
				
				// dpad
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.DPAD_UP))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_UP);
				}	
	
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.DPAD_DOWN))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_DOWN);
				}	
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.DPAD_LEFT))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_LEFT);
				}	
				
				if((button_down & (1 << Convert.ToInt32(InputEvent.Type.DPAD_RIGHT))) != 0)
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_RIGHT);
				}
				
				// analogs
				if((cur_lt >= m_deadzone) && (old_lt < m_deadzone))
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_LS);
				}
				else if((cur_lt < m_deadzone) && (old_lt >= m_deadzone))
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_LS);		
				}
				
				if((cur_rt >= m_deadzone) && (old_rt < m_deadzone))
				{
					DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_RS);
				}
				else if((cur_rt < m_deadzone) && (old_rt >= m_deadzone))
				{
					DispatchEvent(player, m_motion_release, InputEvent.Type.BUTTON_RS);		
				}
				
				/////
				// left stick is dpad
				////
				if(m_left_stick_delay[(int)player] <= 0.0f)
				{
					bool active_ls = false;
			
					if(cur_lsy >= m_deadzone)
					{
						active_ls = true;
						DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_UP);
					}
				
					if(cur_lsy <= -m_deadzone)
					{
						active_ls = true;
						DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_DOWN);
					}
			
					if(cur_lsx <= -m_deadzone)
					{
						active_ls = true;
						DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_LEFT);
					}
			
					if(cur_lsx >= m_deadzone)
					{
						active_ls = true;
						DispatchEvent(player, m_motion_press, InputEvent.Type.DPAD_RIGHT);
					}
				
					// if active, set m_left_stick_delay
					if(active_ls == true)
					{
						m_left_stick_delay[(int)player] = m_analog_delay;
					}
				}
			
			
				/////
				// right stick is space
				////
				if(m_right_stick_delay[(int)player] <= 0.0f)
				{
					bool active_rs = false;
			
					if(cur_rsy >= m_deadzone)
					{
						active_rs = true;
					}
				
					if(cur_rsy <= -m_deadzone)
					{
						active_rs = true;
						DispatchEvent(player, m_motion_press, InputEvent.Type.BUTTON_RS);
						m_right_stick_delay[(int)player] = m_analog_delay;
					}
			
					if(cur_rsx <= -m_deadzone)
					{
						active_rs = true;
					}
			
					if(cur_rsx >= m_deadzone)
					{
						active_rs = true;
					}
				}
			}
		}
	}
}
#endif
