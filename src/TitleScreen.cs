/*
 * Builds and runs the title menu. The constructor loads the sounds, starts the title song, creates
 * the background, three menu rows, a highlight sprite and, in trial mode, a tint over the second
 * row, then wires them into a UIMenu with up/down links and select callbacks. Each frame, Update
 * refreshes the purchase prompt, advances an idle timer and returns the current EReturnCode, which
 * the select callbacks, Suspend, Resume and the idle timeout change. Focus changes move the
 * highlight and reset the idle timer. Dispose removes the menu and its elements by id.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace EvmeRo
{
    public class TitleScreen 
    {
        /// <summary>
        /// Result that Update hands back to the caller. WAITING means no choice has been made yet,
        /// and a code stays until a callback, Suspend, Resume or the idle timeout replaces it.
        /// </summary>
        public enum EReturnCode
        {
            WAITING,
            GAMEPLAY,
            INFINITE,
            OPTIONS,
            QUIT,
            DEMO,
            BUY,
            SUSPENDED,

            CODE_COUNT
        };

        /// <summary>
        /// Lifecycle state: INITIALIZING at construction, SUSPENDED after the options or buy
        /// callbacks, and DISPOSED after Dispose.
        /// </summary>
        private enum ETitleScreenState
        {
            INITIALIZING,
            ANIMATING_IN,
            WAITING,
            ANIMATING_OUT,
            SUSPENDED,
            DISPOSED,

            STATE_COUNT
        };

        private ScreenElementMgr m_se_mgr;
        private ContentManager m_content;

        private InputManager m_input;

        private UIMenu m_title_menu;

        private EReturnCode m_return;
        private ETitleScreenState m_state;
        private bool m_disposed;

        private SoundEffect m_selected_sfx;
        private SoundEffect m_select_sfx;

        private Song m_song;

        /// <summary>
        /// Seconds of idle time since construction or the last focus change. When it reaches
        /// m_demo_cutoff, Update returns DEMO.
        /// </summary>
        private float m_demo_time;
        private float m_demo_cutoff;

        /// <summary>
        /// Previous and current purchase eligibility. UpdateBuyAllowed compares them so that the
        /// purchase sprite is created or destroyed only when the value changes.
        /// </summary>
        private bool m_old_buy_allowed;
        private bool m_buy_allowed;

        public bool Disposed()
        {
            return m_disposed;
        }

        /// <summary>
        /// Suspension is read from m_return alone, so it ends as soon as Resume or any callback
        /// overwrites that code.
        /// </summary>
        public bool Suspended()
        {
            return (m_return == EReturnCode.SUSPENDED);
        }

        /// <summary>
        /// Setting SUSPENDED also pauses the idle timer in Update and forces purchase eligibility
        /// off on the next refresh.
        /// </summary>
        public void Suspend()
        {
            m_return = EReturnCode.SUSPENDED;
            m_title_menu.Suspend();
        }

        /// <summary>
        /// Back to WAITING, so Update counts idle time again from the value it had when suspended,
        /// since the timer is not reset here.
        /// </summary>
        public void Resume()
        {
            m_return = EReturnCode.WAITING;
            m_title_menu.Resume();
        }

        public bool GetBuyAllowed()
        {
            return m_buy_allowed;
        }

        /// <summary>
        /// Recomputes whether the gamer on the active controller may purchase content, then shows
        /// or hides the purchase sprite. No active controller (-1), no signed-in gamers or a
        /// suspended screen each force false.
        /// </summary>
        private void UpdateBuyAllowed()
        {
            m_old_buy_allowed = m_buy_allowed;

            int active_idx = m_input.GetActiveController();
            if (active_idx == -1)
            {
                m_buy_allowed = false;
            }
            else if (Gamer.SignedInGamers.Count == 0)
            {
                // nobody signed in
                m_buy_allowed = false;
            }
            else if (m_return == EReturnCode.SUSPENDED)
            {
                // suspended screen
                m_buy_allowed = false;
            }
            else
            {
                // make sure signed in gamer is the active player and can buy content
                foreach (SignedInGamer g in Gamer.SignedInGamers)
                {
                    // Becomes true when a signed-in gamer's PlayerIndex equals the active
                    // controller index and that gamer has purchase privilege.
                    if ((int)(g.PlayerIndex) == m_input.GetActiveController() && g.Privileges.AllowPurchaseContent)
                        m_buy_allowed = true;
                }
            }

            // Outside trial mode the purchase sprite is removed on every call. In trial mode it is
            // created on a false-to-true change and destroyed on a true-to-false change, and an
            // unchanged flag leaves it as it is.
            if (!Guide.IsTrialMode)
            {
                m_se_mgr.DestroyScreenElement("purchase");
            }
            else if (m_old_buy_allowed == false && m_buy_allowed == true)
            {
                // create screen element
                m_se_mgr.CreateSpriteElement("purchase", "purchase",
                    new Vector2(40.0f, 640.0f), new Vector2(1.0f), new Vector2(0.0f), 0.0f,
                    new Color(255, 255, 255, 255),
                    new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.2f);
            }
            else if (m_old_buy_allowed == true && m_buy_allowed == false)
            {
                // destory screen element
                m_se_mgr.DestroyScreenElement("purchase");
            }
        }

        /// <summary>
        /// Sprite and text elements are created before the menu items that name them. Items are
        /// then added before they are linked, hooked to callbacks and focused.
        /// </summary>
        public TitleScreen(ref ScreenElementMgr se, ref ContentManager content, ref InputManager input)
        {
            m_demo_time = 0.0f;
            // Sixty seconds without a focus change before Update switches to DEMO.
            m_demo_cutoff = 60.0f;

            m_selected_sfx = content.Load<SoundEffect>("Selection");
            m_select_sfx = content.Load<SoundEffect>("Select");

            MediaPlayer.Play(content.Load<Song>("title"));
            MediaPlayer.Volume = 0.75f;

            m_return = EReturnCode.WAITING;
            m_state = ETitleScreenState.INITIALIZING;

            m_se_mgr = se;
            m_content = content;
            m_input = input;

            m_title_menu = new UIMenu(ref input, ref se);


            // The background is centred through its 0.5 origin and scaled by 1280/1024 = 1.25
            // across and 720/512 = 1.40625 down. Its layer depth of 0.999 is the largest used
            // here.
            se.CreateSpriteElement("titlebg", "brushed2",
                new Vector2(1280.0f / 2.0f, 720.0f / 2.0f), new Vector2(1280.0f / 1024.0f, 720.0f / 512.0f), new Vector2(0.5f, 0.5f), 0.0f,
                new Color(255, 255, 255, 255),
                new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.999f);


            // Rows sit row_height apart, starting one row below menu_origin: title1 at y 464,
            // title2 at 544 and title3 at 624, all at x 384.
            float row_height = 80.0f;
            float menu_origin = 384.0f;

            // Each row is a black bar with alpha 160, made from the white texture scaled 16 by 2,
            // plus a text element that shares the bar's id.
            se.CreateSpriteElement("title1", "white",
                new Vector2(menu_origin, menu_origin + row_height), 0.996f);
            se.GetSpriteElement("title1").SetScale(new Vector2(16.0f, 2.0f));
            se.GetSpriteElement("title1").SetColor(new Color(0, 0, 0, 160));
            se.CreateTextElement("title1", "tsbb48", "New Game", new Vector2(menu_origin + 66.0f, menu_origin + row_height + 8.0f), new Vector2(0.7f, 0.7f), new Vector2(0.5f, 0.5f), 0.0f,
                new Color(0, 255, 0, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.995f, true);
            se.GetSpriteElement("title1").Update(new GameTime());

            se.CreateSpriteElement("title2", "white",
                new Vector2(menu_origin, menu_origin + (row_height * 2)), 0.994f);
            se.GetSpriteElement("title2").SetScale(new Vector2(16.0f, 2.0f));
            se.GetSpriteElement("title2").SetColor(new Color(0, 0, 0, 160));
            se.CreateTextElement("title2", "tsbb48", "Advanced", new Vector2(menu_origin + 56.0f, menu_origin + (row_height * 2) + 8.0f), new Vector2(0.71f, 0.71f), new Vector2(0.5f, 0.5f), 0.0f,
                new Color(0, 255, 0, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.993f, true);
            se.GetSpriteElement("title2").Update(new GameTime());

            // In trial mode a dark red translucent bar is layered over the Advanced row, and the
            // links below skip that row.
            if (Guide.IsTrialMode)
            {
                // apply red tint
                se.CreateSpriteElement("title2trial", "white",
                    new Vector2(menu_origin, menu_origin + (row_height * 2)), 0.991f);
                se.GetSpriteElement("title2trial").SetScale(new Vector2(16.0f, 2.0f));
                se.GetSpriteElement("title2trial").SetColor(new Color(32, 0, 0, 128));
                se.GetSpriteElement("title2trial").Update(new GameTime());
            }

            // First eligibility check. m_buy_allowed starts false, so if purchase is already
            // allowed in trial mode the purchase sprite is created here.
            UpdateBuyAllowed();

            se.CreateSpriteElement("title3", "white",
                new Vector2(menu_origin, menu_origin + (row_height * 3)), 0.994f);
            se.GetSpriteElement("title3").SetScale(new Vector2(16.0f, 2.0f));
            se.GetSpriteElement("title3").SetColor(new Color(0, 0, 0, 160));
            se.CreateTextElement("title3", "tsbb48", "Exit", new Vector2(menu_origin + 160.0f, menu_origin + (row_height * 3)), new Vector2(0.9f, 0.9f), new Vector2(0.5f, 0.5f), 0.0f,
                new Color(0, 255, 0, 255), new Rectangle(0, 0, 1280, 720), SpriteEffects.None, 0.993f, true);
            se.GetSpriteElement("title3").Update(new GameTime());

            // The highlight starts on the title1 row, which matches the default focus set at the
            // end of the constructor.
            se.CreateSpriteElement("title_highlight", "title_highlight",
                new Vector2(menu_origin, menu_origin + row_height), 0.9f);
            se.GetSpriteElement("title_highlight").SetColor(new Color(255, 255, 255, 192));
            se.GetSpriteElement("title_highlight").Update(new GameTime());

            // configure menu 
            m_title_menu.AddItem("title1", "title1", "title1", 1.0f, 0.8f, 0.7f, 0.7f, 0.0f);
            m_title_menu.AddItem("title2", "title2", "title2", 1.0f, 0.8f, 0.71f, 0.71f, 0.0f);
            m_title_menu.AddItem("title3", "title3", "title3", 1.0f, 0.8f, 0.9f, 0.9f, 0.0f);

            // link the items, skipping the locked one in trial mode
            if(Guide.IsTrialMode)
            {
                // Trial mode links title1 and title3 to each other in both directions, so neither
                // Up nor Down reaches title2.
                m_title_menu.LinkItems("title3", "title1", UIMenu.EMenuEventType.DIR_DOWN);
                m_title_menu.LinkItems("title1", "title3", UIMenu.EMenuEventType.DIR_DOWN);

                m_title_menu.LinkItems("title1", "title3", UIMenu.EMenuEventType.DIR_UP);
                m_title_menu.LinkItems("title3", "title1", UIMenu.EMenuEventType.DIR_UP);
            }
            else
            {
                // Full mode wraps around: Down goes from title1 to title2 to title3 and back to
                // title1, and Up goes the reverse way.
                m_title_menu.LinkItems("title3", "title1", UIMenu.EMenuEventType.DIR_DOWN);
                m_title_menu.LinkItems("title1", "title2", UIMenu.EMenuEventType.DIR_DOWN);
                m_title_menu.LinkItems("title2", "title3", UIMenu.EMenuEventType.DIR_DOWN);

                m_title_menu.LinkItems("title1", "title3", UIMenu.EMenuEventType.DIR_UP);
                m_title_menu.LinkItems("title3", "title2", UIMenu.EMenuEventType.DIR_UP);                
                m_title_menu.LinkItems("title2", "title1", UIMenu.EMenuEventType.DIR_UP);
            }

            // hook callbacks
            m_title_menu.GetItem("title1").RegisterEvent(UIMenu.EMenuEventType.BTN_SELECT, InfiniteSelected);
            // Advanced makes Update return OPTIONS and suspends the menu, New Game returns
            // INFINITE, and Exit returns QUIT.
            m_title_menu.GetItem("title2").RegisterEvent(UIMenu.EMenuEventType.BTN_SELECT, PowerPlaySelected);
            m_title_menu.GetItem("title3").RegisterEvent(UIMenu.EMenuEventType.BTN_SELECT, QuitSelected);
            m_title_menu.SetFocusChangedCallback(FocusChanged);

            // focus on default item
            m_title_menu.FocusItem("title1", true);
        }

        /// <summary>
        /// Moves the highlight to the position of the newly focused row's sprite, restarts the idle
        /// timer to postpone the demo, and plays the focus sound at 0.6 volume.
        /// </summary>
        public void FocusChanged(string focus_id, string unfocus_id)
        {
            // move the selection box to the location of the focus box
            SpriteElement seFocus = m_title_menu.GetItem(focus_id).GetSprite();
            SpriteElement seUnfocus = m_title_menu.GetItem(unfocus_id).GetSprite();

            seUnfocus.GetPosition();
            Vector2 posFocus = seFocus.GetPosition();

            SpriteElement seHighlight = m_se_mgr.GetSpriteElement("title_highlight");
            seHighlight.SetPosition(posFocus);

            // reset demo timer
            m_demo_time = 0.0f;

            m_select_sfx.Play(0.6f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Disposes the menu first, then destroys the title sprites, text elements and purchase
        /// sprite by id, including title2trial, which exists only in trial mode. Afterwards
        /// Disposed reports true.
        /// </summary>
        public void Dispose()
        {
            m_title_menu.Dispose();

            m_se_mgr.DestroyScreenElement("title_highlight");
            m_se_mgr.DestroyScreenElement("titlebg");
            m_se_mgr.DestroyScreenElement("title0");
            m_se_mgr.DestroyScreenElement("title1");
            m_se_mgr.DestroyScreenElement("title2");
            m_se_mgr.DestroyScreenElement("title2trial");
            m_se_mgr.DestroyScreenElement("title3");
            m_se_mgr.DestroyScreenElement("title4");

            m_se_mgr.DestroyTextElement("title0");
            m_se_mgr.DestroyTextElement("title1");
            m_se_mgr.DestroyTextElement("title2");
            m_se_mgr.DestroyTextElement("title3");
            m_se_mgr.DestroyTextElement("title4");

            m_se_mgr.DestroyScreenElement("purchase");

            m_title_menu = null;

            m_disposed = true;
            m_state = ETitleScreenState.DISPOSED;
        }

        /// <summary>
        /// Stops the title song and makes Update return GAMEPLAY.
        /// </summary>
        public void GameplaySelected(UIMenu.EMenuEventType type, string id)
        {
            MediaPlayer.Stop();
            m_return = EReturnCode.GAMEPLAY;
        }
        
        /// <summary>
        /// Stops the title song, plays the confirm sound and makes Update return INFINITE.
        /// </summary>
        public void InfiniteSelected(UIMenu.EMenuEventType type, string id)
        {
            MediaPlayer.Stop();
            m_selected_sfx.Play(0.6f, 0.0f, 0.0f);
            m_return = EReturnCode.INFINITE;
        }

        /// <summary>
        /// Unlike New Game and Exit, this leaves the song playing. m_return becomes OPTIONS rather
        /// than SUSPENDED, so Update keeps counting idle time.
        /// </summary>
        public void PowerPlaySelected(UIMenu.EMenuEventType type, string id)
        {
            m_return = EReturnCode.OPTIONS;
            m_state = ETitleScreenState.SUSPENDED;
            m_selected_sfx.Play(0.6f, 0.0f, 0.0f);
            m_title_menu.Suspend();
        }

        public void QuitSelected(UIMenu.EMenuEventType type, string id)
        {
            MediaPlayer.Stop();
            m_return = EReturnCode.QUIT;
        }

        /// <summary>
        /// Handled like PowerPlaySelected, except that Update returns BUY.
        /// </summary>
        public void BuySelected(UIMenu.EMenuEventType type, string id)
        {
            m_return = EReturnCode.BUY;
            m_state = ETitleScreenState.SUSPENDED;
            m_selected_sfx.Play(0.6f, 0.0f, 0.0f);
            m_title_menu.Suspend();
        }

        /// <summary>
        /// Called each frame: refreshes the purchase state, then adds the elapsed seconds unless
        /// suspended. For example, with 59.99 s accumulated and a 16 ms frame the total reaches
        /// 60.006, the song stops and DEMO is returned.
        /// </summary>
        public EReturnCode Update(GameTime time)
        {
            UpdateBuyAllowed();

            // update it when not suspended, so that we don't go into demo mode prematurely
            if(m_return != EReturnCode.SUSPENDED)
            {
                m_demo_time += (float)time.ElapsedGameTime.TotalSeconds;
                if (m_demo_time >= m_demo_cutoff)
                {
                    MediaPlayer.Stop();
                    m_return = EReturnCode.DEMO;
                }
            }

            // Returns the latest code, so a choice made in a menu callback shows up on the next
            // call.
            return m_return;
        }
    }
}
