/*
 * Runs the game as the XNA entry point at a preferred 1280 by 720 back buffer. LoadContent builds
 * the input manager, screen element manager, UI manager and physics world, in that order, because
 * the later objects take references to the earlier ones. Each frame polls input first, then
 * updates the element manager and the world, and exits when the world's Update returns true.
 * Drawing is passed to the world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EvmeRo
{
   /// <summary>
   /// This is the main type for your game
   /// </summary>
   public class Game1 : Microsoft.Xna.Framework.Game
   {
      public Game1()
      {
         Components.Add( new GamerServicesComponent( this ) );
         m_gfx = new GraphicsDeviceManager( this );
         // ClearDepthFix.Apply runs each time the graphics manager creates a device.
         m_gfx.DeviceCreated += ClearDepthFix.Apply;
         m_gfx.PreferredBackBufferWidth = 1280;
         m_gfx.PreferredBackBufferHeight = 720;
         m_content = Content;
         Content.RootDirectory = "Content";
         // Trial mode simulation is turned off, so Guide reports the full version during testing.
         Guide.SimulateTrialMode = false;
      }

      protected override void Initialize()
      {
         base.Initialize();
      }

      protected override void LoadContent()
      {
         m_input = new InputManager();
         // Registers this game's HandleInput as a listener, which returns false for every event.
         m_input.RegisterListener( new HandleInput( HandleInput ) );
         m_element_mgr = new ScreenElementMgr( ref m_gfx, ref m_content );
         m_ui = new UIManager( ref m_element_mgr );
         m_world = new PhysicsWorld( ref m_element_mgr, ref m_input, ref m_gfx, ref m_content );
      }

      protected override void UnloadContent()
      {
      }

      public bool HandleInput( InputEvent input_event )
      {
         return false;
      }

      protected override void Update( GameTime gameTime )
      {
         m_input.Update( gameTime );
         // IsActive is passed along so the element manager and world know whether the window has
         // focus.
         m_element_mgr.Update( gameTime, IsActive );
         // The world's return value decides whether the game exits this frame.
         bool exit = m_world.Update( gameTime, IsActive );
         if( exit )
         {
            Exit();
         }

         base.Update( gameTime );
      }

      protected override void Draw( GameTime gameTime )
      {
         m_world.Draw();
         base.Draw( gameTime );
      }

      private ScreenElementMgr m_element_mgr;
      private GraphicsDeviceManager m_gfx;
      private ContentManager m_content;
      private UIManager m_ui;
      private InputManager m_input;
      private PhysicsWorld m_world;
      private StorageDeviceManager m_storage;
   }
}
