/*
 * Draws a string in a sprite font, with an optional drop shadow, using animated position, scale,
 * origin, rotation, colour and depth parameters held in fields from ScreenElement. Update advances
 * those parameters and a wrapping phase clock. Draw reads their current values, scales the colour
 * by brightness and issues one or two DrawString calls.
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
    public class TextElement : ScreenElement
    {
        private SpriteFont m_font;
        private string m_text;
        private bool m_drop;
        private TextAnimCallback m_anim_done;
        private ScreenElementMgr m_mgr;
        private float m_time_x = 0f;
        /// <summary>
        /// Defaults to 0, so m_time_x stays at 0 until SetTimeScale gives it a rate.
        /// </summary>
        private float m_time_scale;
        public void SetTimeScale(float scale) { m_time_scale = scale; }
        public float           GetTimeScale() { return m_time_scale; }
        public void SetAnimUpdate(TextAnimCallback callback)  { m_anim_done = callback; }
        /// <summary>
        /// Width and height come from the source scissor passed at construction, not from measuring
        /// the text.
        /// </summary>
        public int GetWidth () { return m_src_scissor.Width;  }
        public int GetHeight() { return m_src_scissor.Height; }
        public string GetText(){ return m_text; }
        public SpriteFont GetFont() { return m_font; }
        public void SetParent(ScreenElementMgr mgr) { m_mgr  = mgr ; }
        public void SetText(string text)            { m_text = text; }
        public void SetFont(SpriteFont font)        { m_font = font; }

        /// <summary>
        /// Loads the font by asset name. The animated size starts at the scissor's width and
        /// height, and brightness starts at 1 so the colour is unchanged.
        /// </summary>
        public TextElement(ContentManager content, 
        string id, string font, Vector2 pos, Vector2 scale,
        Vector2 origin, float rot, Color color, 
        Rectangle src_scissor, SpriteEffects effects, float depth, bool drop)
        {
            m_brightness = new FloatAnimParam(1f);
            m_id = id; m_font = content.Load<SpriteFont>(font); 
            m_pos        = new Vector2AnimParam(pos); 
            m_dims       = new Vector2AnimParam(
                new Vector2(src_scissor.Width, src_scissor.Height)); 
            m_scale      = new Vector2AnimParam(scale);
            m_origin     = new Vector2AnimParam(origin);     
            m_rot        = new FloatAnimParam(rot); 
            m_color      = new ColorAnimParam(color);
            m_src_scissor = src_scissor; 
            m_effects    = effects; 
            m_depth      = new FloatAnimParam(depth);
            m_drop = drop;
        }

        public TextElement(ContentManager content, string id, SpriteFont font, 
        Vector2 pos, Vector2 scale, Vector2 origin, float rot, 
        Color color, Rectangle src_scissor, SpriteEffects effects, 
        float depth, bool drop)
        {
           // create a text element with a pre-made SpriteFont object,
           // this is good when you need many objects that use
           // a single SpriteFont object because SpriteFonts take
           // up a goodly amount of texture memory
           m_brightness = new FloatAnimParam(1f);
           m_id = id; m_font = font; 
           m_pos        = new Vector2AnimParam(pos); 
           m_dims       = new Vector2AnimParam(new Vector2(src_scissor.Width, src_scissor.Height)); 
           m_scale      = new Vector2AnimParam(scale);
           m_origin     = new Vector2AnimParam(origin);     
           m_rot        = new FloatAnimParam(rot); 
           m_color      = new ColorAnimParam(color);
           m_src_scissor = src_scissor; 
           m_effects = effects; 
           m_depth      = new FloatAnimParam(depth);
           m_drop = drop;
        }

        public override void Update(GameTime time)
        {
           // Brightness isn't advanced here, so it keeps whatever value it was last given.
           m_pos.Update(time);      m_scale.Update(time);
           m_dims.Update(time);     m_origin.Update(time); 
           m_rot.Update(time);      m_color.Update(time);    
           m_depth.Update(time);    
           // Wraps the phase into [0,1), e.g. 0.9 plus 0.25 s at scale 2 gives 1.4, then 0.4; the
           // loop handles any number of whole wraps in one frame.
           m_time_x += (float)time.ElapsedGameTime.TotalSeconds 
                                        * m_time_scale; 
           while (m_time_x >= 1f) { m_time_x -= 1f;}
        }

        public void ApplyPosDiff(Vector2 diff)
        {
            // Shifts both the current value and the destination, so a move already in progress
            // keeps the same path, offset by diff.
            m_pos.SetCurr(m_pos.Get() + diff);
            m_pos.SetDest(m_pos.GetDest() + diff);
        }

        public override void Draw(GraphicsDevice gd, SpriteBatch batch, Effect effect)
        {
           // Brightness scales all four channels, alpha included.
           Vector4 new_light = m_color.Get().ToVector4();
           new_light *= m_brightness.Get();

           // The shadow is drawn first, 3 pixels right and down, with the colour vector halved
           // (alpha too) and a layer depth 0.001 greater than the text.
           if (m_drop)
           {
                batch.DrawString(m_font, m_text, m_pos.Get() + 
                    new Vector2(3f, 3f), new Color(new_light / 2), 
                    m_rot.Get(), 
                    m_origin.Get(), m_scale.Get(), 
                    m_effects, m_depth.Get() + 0.001f);
           }
           batch.DrawString(m_font, m_text, m_pos.Get(),
                   new Color(new_light),
                   m_rot.Get(), 
                   m_origin.Get(), m_scale.Get(), 
                   m_effects, m_depth.Get());
        }
    }
}
