using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Owns the on-screen 2D elements, keyed by string id per kind, and draws them in depth order.
    /// </summary>
    public class ScreenElementMgr
    {
        ContentManager m_content_mgr;
        GraphicsDeviceManager m_graphics_mgr;
        GraphicsDevice m_gd;
        SpriteBatch m_batch;
        Effect m_sprite_effect;

        Dictionary<string, SpriteElement> m_sprites;
        Dictionary<string, TextElement> m_texts;
        Dictionary<string, ScrimElement> m_scrims;
        Dictionary<string, Texture2D> m_textures;

        VertexBuffer m_sprite_buffer;

        public SpriteBatch GetBatch()
        {
            return m_batch;
        }

        public ScreenElementMgr(ref GraphicsDeviceManager graphics, ref ContentManager content)
        {
            m_content_mgr = content;
            m_graphics_mgr = graphics;

            m_gd = graphics.GraphicsDevice;
            m_batch = new SpriteBatch(m_gd);

            // The capacities are initial sizes only; the dictionaries grow past them.
            m_sprites = new Dictionary<string, SpriteElement>(256);
            m_texts = new Dictionary<string, TextElement>(256);
            m_scrims = new Dictionary<string, ScrimElement>(16);
            m_textures = new Dictionary<string, Texture2D>(32);
            
            m_sprite_effect = m_content_mgr.Load<Effect>("sprite");
            m_sprite_buffer = new VertexBuffer(m_gd, typeof(UberVertex), 20000, BufferUsage.None);

        }
        
        /// <summary>
        /// Removing an id that is not present does nothing. A null id throws.
        /// </summary>
        public void DestroyScreenElement(string id)
        {
            m_sprites.Remove(id);
        }

        public void DestroyTextElement(string id)
        {
            m_texts.Remove(id);
        }

        public void DestroyScrimElement(string id)
        {
            m_scrims.Remove(id);
        }

        /// <summary>
        /// The handle is assigned with the indexer, so reusing a handle replaces the earlier
        /// texture in the map.
        /// </summary>
        public Texture2D CreateTexture2D(string handle, string name)
        {
            Texture2D texture = m_content_mgr.Load<Texture2D>(name);
            m_textures[handle] = texture;
            return texture;
        }

        public Texture2D CreateTexture2D(string handle, int width, int height, SurfaceFormat fmt)
        {
            Texture2D texture = new Texture2D(m_gd, width, height, false, fmt);
            m_textures[handle] = texture;
            return texture;
        }

        public TextElement CreateTextElement(string id, 
                                             string font, 
                                             string text,
                                             Vector2 pos,
                                             Vector2 scale,
                                             Vector2 origin,
                                             float rot,
                                             Color color,
                                             Rectangle src_scissor,
                                             SpriteEffects effects,
                                             float depth,
                                             bool drop)
        {
            TextElement element = new TextElement(m_content_mgr,
                                                  id,
                                                  font,
                                                  pos,
                                                  scale,
                                                  origin,
                                                  rot,
                                                  color,
                                                  src_scissor,
                                                  effects,
                                                  depth, drop);

            // An all-zero rectangle means "no scissor given". The element's full width and height
            // are used instead.
            if (src_scissor.X == 0 &&
                src_scissor.Y == 0 && 
                src_scissor.Width == 0 &&
                src_scissor.Height == 0)
            {
                element.SetScissor(new Rectangle(0, 0, element.GetWidth(), element.GetHeight()));
            }

            element.SetText(text);

            // Add throws on a duplicate id. By then the element is already built, but it is never
            // registered or parented.
            m_texts.Add(id, element);
            element.SetParent(this);

            return element;
        }

        /// <summary>
        /// Scrims get no parent and no default scissor, unlike sprites and texts.
        /// </summary>
        public ScrimElement CreateScrimElement(string id,
                                               string texture,
                                               Vector2 center,
                                               Vector2 dims,
                                               Color color,
                                               float depth)
        {
            ScrimElement element = new ScrimElement(m_content_mgr,
                                                    id,
                                                    texture,
                                                    center,
                                                    dims,
                                                    color,
                                                    depth);

            m_scrims.Add(id, element);

            return element;

        }

        public SpriteElement CreateSpriteElement(string id,
                                                 string texture, 
                                                 Vector2 pos, 
                                                 Vector2 scale,
                                                 Vector2 origin,
                                                 float rot, 
                                                 Color color,
                                                 Rectangle src_scissor, 
                                                 SpriteEffects effects,
                                                 float depth)
        {

            SpriteElement element = new SpriteElement(m_content_mgr,
                                                      id,
                                                      texture,
                                                      pos, 
                                                      scale,
                                                      origin,
                                                      rot,
                                                      color,
                                                      src_scissor, 
                                                      effects,
                                                      depth); 

            if (src_scissor.X == 0 &&
                src_scissor.Y == 0 && 
                src_scissor.Width == 0 &&
                src_scissor.Height == 0)
            {
                element.SetScissor(new Rectangle(0, 0, element.GetTextureWidth(), element.GetTextureHeight()));
            }

            m_sprites.Add(id, element);
            element.SetParent(this);

            return element;
        }

        public SpriteElement CreateSpriteElement(string id,
                                                 Texture2D texture, 
                                                 Vector2 pos, 
                                                 Vector2 scale,
                                                 Vector2 origin,
                                                 float rot, 
                                                 Color color,
                                                 Rectangle src_scissor, 
                                                 SpriteEffects effects,
                                                 float depth)
        {

            SpriteElement element = new SpriteElement(m_content_mgr,
                                                      id,
                                                      texture,
                                                      pos, 
                                                      scale,
                                                      origin,
                                                      rot,
                                                      color,
                                                      src_scissor, 
                                                      effects,
                                                      depth); 

            if (src_scissor.X == 0 &&
                src_scissor.Y == 0 && 
                src_scissor.Width == 0 &&
                src_scissor.Height == 0)
            {
                element.SetScissor(new Rectangle(0, 0, element.GetTextureWidth(), element.GetTextureHeight()));
            }

            m_sprites.Add(id, element);
            element.SetParent(this);

            return element;
        }

        public SpriteElement CreateSpriteElement(string id,
                                                 string texture,
                                                 Vector2 pos,
                                                 float depth)
        {
            SpriteElement element = new SpriteElement(m_content_mgr,
                                        id,
                                        texture,
                                        pos,
                                        new Vector2(1),
                                        new Vector2(0),
                                        0,
                                        Color.White,
                                        new Rectangle(0, 0, 0, 0),
                                        SpriteEffects.None,
                                        depth);
            // These short overloads always scissor to the full texture.
            element.SetScissor(new Rectangle(0, 0, element.GetTextureWidth(), element.GetTextureHeight()));

            m_sprites.Add(id, element);
            element.SetParent(this);
            return element;
        }

        public SpriteElement CreateSpriteElement(string id,
                                                 RenderTarget2D texture,
                                                 Vector2 pos,
                                                 float depth)
        {
            SpriteElement element = new SpriteElement(m_content_mgr,
                                        id,
                                        texture,
                                        pos,
                                        new Vector2(1),
                                        new Vector2(0),
                                        0,
                                        Color.White,
                                        new Rectangle(0, 0, 0, 0),
                                        SpriteEffects.None,
                                        depth);
            element.SetScissor(new Rectangle(0, 0, element.GetTextureWidth(), element.GetTextureHeight()));

            m_sprites.Add(id, element);
            element.SetParent(this);
            return element;
        }
        
        public SpriteElement CreateSpriteElement(string id,
                                         RenderTarget2D texture,
                                         Vector2 pos,
                                         Vector2 scale,
                                         Vector2 origin,
                                         float rot,
                                         Color color,
                                         Rectangle src_scissor,
                                         SpriteEffects effects,
                                         float depth)
        {

            SpriteElement element = new SpriteElement(m_content_mgr,
                                                      id,
                                                      texture,
                                                      pos,
                                                      scale,
                                                      origin,
                                                      rot,
                                                      color,
                                                      src_scissor,
                                                      effects,
                                                      depth);

            if (src_scissor.X == 0 &&
                src_scissor.Y == 0 &&
                src_scissor.Width == 0 &&
                src_scissor.Height == 0)
            {
                element.SetScissor(new Rectangle(0, 0, element.GetTextureWidth(), element.GetTextureHeight()));
            }

            m_sprites.Add(id, element);
            element.SetParent(this);

            return element;
        }

        public TextElement GetTextElement(string id)
        {
            // A null or unknown id yields null rather than throwing.
            if (id == null)
                return null;
            if (!m_texts.ContainsKey(id))
                return null;
            return m_texts[id];
        }

        public SpriteElement GetSpriteElement(string id)
        {
            if (id == null)
                return null;
            if (!m_sprites.ContainsKey(id))
                return null;
            return m_sprites[id];
        }

        public void Update(GameTime time, bool active)
        {
            // When inactive, no element is updated this frame.
            if (!active)
                return;
            // The values are snapshotted into a list before updating. An element update that adds
            // or removes entries would otherwise invalidate the dictionary enumeration and throw.
            // Scrims are never updated here.
            var sprites = new List<SpriteElement>();
            int sprite_count = 0;
            foreach (SpriteElement sprite in m_sprites.Values)
            {
                sprites.Add(sprite);
                sprite_count++;
            }
            for (int i = 0; i < sprite_count; i++)
            {
                var s = sprites[i];
                s.Update(time);
            }

            // The counter from the sprite pass is reused for texts.
            var texts = new List<TextElement>();
            sprite_count = 0;
            foreach (TextElement text in m_texts.Values)
            {
                texts.Add(text);
                sprite_count++;
            }
            for (int i = 0; i < sprite_count; i++)
            {
                var t = texts[i];
                t.Update(time);
            }
        }

        public void Draw()
        {
            // chain all of these together
            var ordered_list = new List<ScreenElement>(m_sprites.Count + m_texts.Count);
            // Sorting by 1 - depth puts higher depth first. Depths 0.8 and 0.2 give keys 0.2 and
            // 0.8, so 0.8 is drawn first.
            var sprite_depths = from sprite in m_sprites.Values orderby 1 - sprite.GetDepth() select sprite;
            var text_depths = from text in m_texts.Values orderby 1 - text.GetDepth() select text;
            var scrim_depths = from scrim in m_scrims.Values orderby 1 - scrim.GetDepth() select scrim;

            foreach (var sprite in sprite_depths)
                ordered_list.Add(sprite);
            foreach (var text in text_depths)
                ordered_list.Add(text);
            foreach (var scrim in scrim_depths)
                ordered_list.Add(scrim);

            // OrderBy is stable, so elements of equal depth keep the concatenation order: sprites,
            // then texts, then scrims, each already depth-sorted.
            var sorted = from element in ordered_list orderby 1 - element.GetDepth() select element;

            foreach (ScreenElement element in sorted)
            {
                // Exact type comparison: an instance of a subclass of these types matches no
                // branch and is not drawn.
                if (element.GetType() == typeof(SpriteElement))
                {
                    SpriteElement sprite = (SpriteElement)element;

                    m_gd.RasterizerState = RasterizerState.CullNone;

                    sprite.Draw(m_gd, m_batch, m_sprite_effect);
                }
                else if (element.GetType() == typeof(TextElement))
                {
                    TextElement text = (TextElement)element;

                    // Each text gets its own immediate-mode Begin/End with no depth test. Sprites
                    // and scrims are given the batch and effect and manage batching themselves.
                    m_batch.Begin(SpriteSortMode.Immediate,
                                  BlendState.NonPremultiplied,
                                  SamplerState.LinearWrap,
                                  DepthStencilState.None,
                                  RasterizerState.CullNone);
                    text.Draw(m_gd, m_batch, null);
                    m_batch.End();
                }
                else if (element.GetType() == typeof(ScrimElement))
                {
                    ScrimElement scrim = (ScrimElement)element;

                    scrim.Draw(m_gd, m_batch, m_sprite_effect);
                }
            }

        }
    }

    /// <summary>
    /// Vertex with position, normal, color and texture coordinate, laid out to match the
    /// declaration below.
    /// </summary>
    public struct UberVertex : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector4 Color;
        public Vector2 TexCoord;
        
        /// <summary>
        /// Byte offsets are float counts times 4: position at 0, normal at 12, color at 24,
        /// texcoord at 40, for a 48-byte stride. Field order and types must stay in step with these
        /// offsets.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(3 * 4, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(6 * 4, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            new VertexElement(10 * 4, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );

        VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
    }
}
