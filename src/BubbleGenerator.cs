using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
    /// <summary>
    /// Keeps NUM_BUBBLES sprites rising from the bottom to the top of m_rect, each one restarting
    /// when its animation completes.
    /// </summary>
    public class BubbleGenerator
    {
        private ScreenElementMgr m_se_mgr;
        private ContentManager m_content;
        private Rectangle m_rect;
        private List<SpriteElement> m_bubbles;
        private List<float> m_populate_delay;

        private float m_z;
        private float m_z_spread;
        private float m_speed;
        private float m_speed_spread;
        private System.Random m_random;

        private const int NUM_BUBBLES = 32;
        private Color m_color;
        private string m_id;
        private bool m_disposed = false;

        public void Dispose()
        {
            // Set first so that Update, PopulateBubble and BubbleDone all stop acting before the
            // sprites are destroyed.
            m_disposed = true;
            for (int b = 0; b < NUM_BUBBLES; b++)
            {
                // These names must match the ones built in the constructor.
                m_se_mgr.DestroyScreenElement("bubble" + m_id + "_" + b.ToString());
            }
        }

        /// <summary>
        /// Sprite names are built from id, so each generator sharing a manager needs its own id.
        /// </summary>
        public BubbleGenerator(string id, ref ScreenElementMgr se, ref ContentManager content, Rectangle rect, float z, float z_spread, float speed, float speed_spread, Color color)
        {
            m_se_mgr = se;
            m_content = content;
            m_rect = rect;
            m_z = z;

            // This reduces to z_spread itself, e.g. 0.5 * 2 - 0.5 = 0.5.
            m_z_spread = z_spread * 2.0f - (z_spread * 1.0f);

            m_speed = speed;

            // This likewise equals speed_spread, so speed falls in [speed, speed + speed_spread).
            m_speed_spread = speed_spread * 2.0f - (speed_spread * 1.0f);
            m_random = new System.Random();

            m_bubbles = new List<SpriteElement>(NUM_BUBBLES);
            m_populate_delay = new List<float>(NUM_BUBBLES);

            m_color = color;
            m_id = id;

            for (int i = 0; i < NUM_BUBBLES; i++)
            {
                SpriteElement se_bubble = m_se_mgr.CreateSpriteElement("bubble" + id + "_" + i.ToString(),
                    "bubble",
                    new Vector2(0.0f), new Vector2(1.0f), new Vector2(0.0f), 0.0f,
                    m_color,
                    m_rect, SpriteEffects.None, 0.1f);

                // add it to the list
                m_bubbles.Add(se_bubble);

                // add it to a list of bubble delay populate counters -- have to do it in a round robin
                // otherwise the bubbles will be bunched up at the bottom and top of the screen (which is what
                // happens if you just assign a random value without using the delay populate mechanism)
                m_populate_delay.Add((float)m_random.NextDouble() * (m_speed + m_speed_spread));
            }
        }

        public void Update(GameTime time)
        {
            if(m_disposed)
            {
                return;
            }

            for (int i = 0; i < NUM_BUBBLES; i++)
            {
                // perform populate delay, if has delay
                if (m_populate_delay[i] > 0.0f)
                {
                    m_populate_delay[i] -= (float)time.ElapsedGameTime.TotalSeconds;
                    // This fires once per bubble, and later restarts come from BubbleDone.
                    if (m_populate_delay[i] <= 0.0f)
                    {
                        PopulateBubble(i);
                    }
                }
            }
        }

        private void PopulateBubble(int index)
        {
            if(m_disposed)
            {
                return;
            }

            // random values
            float rand = (float)m_random.NextDouble() * (float)m_rect.Width;
            // Depth falls in [m_z, m_z + m_z_spread).
            float z = m_z + ((float)m_random.NextDouble() * m_z_spread);
            float speed = m_speed + ((float)m_random.NextDouble() * m_speed_spread);

            // set depth and animate, set callback to trigger regeneration for that bubble
            m_bubbles[index].SetDepth(z);
            // Both ends share the same x, so the bubble rises straight up.
            m_bubbles[index].SetPositionAnim(new Vector2AnimParam(new Vector2(m_rect.Left + rand, m_rect.Bottom), new Vector2(0.0f, 0.0f), new Vector2(m_rect.Left + rand, m_rect.Top), speed), BubbleDone);
        }

        public void BubbleDone(string id)
        {
            if(m_disposed)
            {
                return;
            }

            // figure out the bubble that it was, and re-populate that bubble
            for (int i = 0; i < m_bubbles.Count; i++)
            {
                // There is no break, so every element with a matching id is restarted.
                if (m_bubbles[i].GetID() == id)
                    PopulateBubble(i);
            }
        }
    }
}
