/*
 * Draws one textured quad with an XNA Effect, taking its image from either a Texture2D or a
 * RenderTarget2D. Each constructor stores the animated parameters and then calls Init, which
 * allocates a four-vertex unit square placed around the element's position. Update advances the
 * animations and rewrites those vertices every frame. Draw picks a blend state and an effect,
 * binds the image as "Diffuse" along with any custom effect parameters, and builds a matrix that
 * scales the unit square to the image size, rotates it about the position and divides by the
 * target size. Y is flipped against the destination height, which is 720 unless SetDestRTDims gave
 * a nonzero width.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace EvmeRo
{
    public class SpriteElement : ScreenElement
    {
            /// <summary>
            /// Tells Draw which SetValue overload to use when pushing an SSpriteFXParam into the
            /// custom effect.
            /// </summary>
            public enum ESpriteFXParamType
            {
                FLOAT,
                FLOAT2,
                FLOAT3,
                FLOAT4,
                FLOAT4X4,
                TEXTURE2D,
                TEXTURE3D
            };

            /// <summary>
            /// One named shader parameter for the custom effect. m_value is boxed and must hold
            /// exactly the type m_type names (float for FLOAT, Vector2 for FLOAT2, Matrix for
            /// FLOAT4X4 and so on), because Draw unboxes it with a direct cast that throws on any
            /// other type.
            /// </summary>
            public struct SSpriteFXParam
            {
                public string m_id;
                public ESpriteFXParamType m_type;
                public Object m_value;

                public SSpriteFXParam(string id, ESpriteFXParamType type, Object val)
                {
                    m_id = id;
                    m_type = type;
                    m_value = val;
                }
            }

            bool m_snazzy;
            /// <summary>
            /// Size of the render target being drawn into. A zero X means none was set, and the
            /// code then flips Y against 720 and normalizes by the viewport size instead.
            /// </summary>
            Vector2 m_dest_rt_dims;
            Texture2D m_texture;
            Texture2D m_normal;
            Texture2D m_emissive;
            RenderTarget2D m_src_rt;
            /// <summary>
            /// Custom effect parameters keyed by parameter name, so each name holds one value and
            /// is pushed once per Draw with its latest value.
            /// </summary>
            Dictionary<string, SSpriteFXParam> m_effect_param_list;
            Effect m_custom_effect;
            ScreenAnimCallback m_anim_done;

            ScreenElementMgr m_mgr;

            /// <summary>
            /// Four corners of a 1x1 quad in pixel space, ordered for a triangle strip; Draw's
            /// matrix scales the quad up to the image size.
            /// </summary>
            VertexPositionColorTexture[] m_verts;
            /// <summary>
            /// Seconds of scaled time, fed to the custom effect's "Time" parameter when the effect
            /// declares it.
            /// </summary>
            float m_time_x;
            /// <summary>
            /// No constructor sets this, so it starts at zero and m_time_x stays at zero until
            /// SetTimeScale is called.
            /// </summary>
            float m_time_scale;

            /// <summary>
            /// Makes Draw choose additive blending instead of non-premultiplied alpha blending.
            /// </summary>
            bool m_additive;

            public bool IsVisible() { return m_visible; }
            public void SetVisible( bool visible ) { m_visible = visible; }
            public void SetTimeScale( float scale ) { m_time_scale = scale; }
            public float GetTimeScale() { return m_time_scale; }
            public void SetAnimUpdate( ScreenAnimCallback callback ) { m_anim_done = callback; }

            /// <summary>
            /// Prefers the texture, falls back to the render target, and returns 0 when neither is
            /// set; the height getter below follows the same order.
            /// </summary>
            public int GetTextureWidth() { if( m_texture == null ) { if( m_src_rt != null ) { return m_src_rt.Width; } else { return 0; } } else { return m_texture.Width; } }
            public int GetTextureHeight() { if( m_texture == null ) { if( m_src_rt != null ) { return m_src_rt.Height; } else { return 0; } } else { return m_texture.Height; } }

            public RenderTarget2D GetTarget() { return m_src_rt; }
            public void SetTarget(RenderTarget2D target) { m_src_rt = target; }

            public Effect GetEffect() { return m_custom_effect; }
            public void SetEffect(Effect effect) { m_custom_effect = effect; }
            public Texture2D GetTexture() { return m_texture; }
            public Texture2D GetNormal() { return m_normal; }
            public Texture2D GetEmissive() { return m_emissive; }
            public bool GetSnazzy() { return m_snazzy; }

            public void SetParent( ScreenElementMgr mgr )
            {
                m_mgr = mgr;
            }

            public void SetTexture(Texture2D texture) { m_texture = texture; }
            public void SetNormal(Texture2D normal) { m_normal = normal; }
            public void SetEmissive(Texture2D emissive) { m_emissive = emissive; }

            public void SetSnazzy(bool snazzy)
            {
                m_snazzy = snazzy;
            }

            public void SetDestRTDims(Vector2 dims) { m_dest_rt_dims = dims; }

            public void SetAdditive( bool additive )
            {
                m_additive = additive;
            }

            /// <summary>
            /// Allocates m_verts and fills it from the current animated values. Update only
            /// rewrites the array, so this must run first, and every constructor calls it last.
            /// With pos (100,100), origin (0.5,0.5) and the default 720 height, Y becomes 620 and
            /// the corners land at X 99.5 or 100.5 and Y 619.5 or 620.5: a unit square centred on
            /// the position.
            /// </summary>
            void Init()
            {

                Vector2 origin = m_origin.Get();
                Vector2 pos = m_pos.Get();
                // A nonzero destination width means drawing into a render target, so Y is flipped
                // against its height; otherwise Y is flipped against a 720-pixel-high screen.
                if (m_dest_rt_dims.X != 0)
                {
                    pos.Y = m_dest_rt_dims.Y - pos.Y;
                }
                else
                {
                    pos.Y = 720 - pos.Y;
                }

                m_verts = new VertexPositionColorTexture[4];

                // Origin is a fraction of the quad. With origin X 0 the square spans pos.X to
                // pos.X+1, and with origin X 1 it spans pos.X-1 to pos.X.
                m_verts[0].Position.X = pos.X + (1.0f - origin.X);
                m_verts[0].Position.Y = pos.Y + (origin.Y);

                m_verts[1].Position.X = pos.X - (origin.X);
                m_verts[1].Position.Y = pos.Y + (origin.Y);

                m_verts[2].Position.X = pos.X + (1.0f - origin.X);
                m_verts[2].Position.Y = pos.Y - (1.0f - origin.Y);

                m_verts[3].Position.X = pos.X - (origin.X);
                m_verts[3].Position.Y = pos.Y - (1.0f - origin.Y);

                m_verts[0].Position.Z = m_verts[1].Position.Z = m_verts[2].Position.Z = m_verts[3].Position.Z = m_depth.Get();

                // Brightness multiplies every colour channel including alpha, so 0.5 halves both
                // colour and opacity.
                m_verts[0].Color = m_color.Get() * m_brightness.Get();
                m_verts[1].Color = m_color.Get() * m_brightness.Get();
                m_verts[2].Color = m_color.Get() * m_brightness.Get();
                m_verts[3].Color = m_color.Get() * m_brightness.Get();

                // V is 0 on the corners with the larger flipped Y and 1 on the smaller, so the
                // image's top row lands on the corners that had the smaller screen Y before the
                // flip.
                m_verts[0].TextureCoordinate = new Vector2(1.0f, 0.0f);
                m_verts[1].TextureCoordinate = new Vector2(0.0f, 0.0f);
                m_verts[2].TextureCoordinate = new Vector2(1.0f, 1.0f);
                m_verts[3].TextureCoordinate = new Vector2(0.0f, 1.0f);
            }

            #region Avoid
            /// <summary>
            /// Loads the texture by asset name through the content manager. m_dims starts at the
            /// texture's pixel size, which Draw later multiplies by the scale.
            /// </summary>
            public SpriteElement( ContentManager content, string id, string texture, Vector2 pos, Vector2 scale, Vector2 origin,
                                  float rot, Color color, Rectangle src_scissor, SpriteEffects effects, float depth )
            {
                m_additive = false;
                m_dest_rt_dims = new Vector2(0);

                m_visible = true;
                // Brightness starts at 1, which leaves the colour unchanged.
                m_brightness = new FloatAnimParam(1.0f);
                m_time_x = 0.0f;

                m_id = id;
                m_texture = content.Load<Texture2D>(texture);
                m_pos = new Vector2AnimParam(pos);
                Vector2 dims = new Vector2(m_texture.Width, m_texture.Height);
                m_dims = new Vector2AnimParam(dims);
                m_scale = new Vector2AnimParam(scale);
                m_origin = new Vector2AnimParam(origin);
                m_rot = new FloatAnimParam(rot);
                m_color = new ColorAnimParam(color);
                m_src_scissor = src_scissor;
                m_effects = effects;
                m_depth = new FloatAnimParam(depth);
                m_snazzy = false;
                m_custom_effect = null;

                m_type = EElementType.SPRITE_ELEMENT;

                // Starts with an empty parameter list; a custom effect draws with only Diffuse and
                // Time until AddFXParam is called.
                m_effect_param_list = new Dictionary<string, SSpriteFXParam>(8);

                Init();
            }

            /// <summary>
            /// Inserts the parameter or replaces the one with the same id, so calling it twice with
            /// one id keeps only the later value.
            /// </summary>
            public void AddFXParam(SSpriteFXParam param)
            {
                if (!m_effect_param_list.ContainsKey(param.m_id))
                    m_effect_param_list.Add(param.m_id, param);
                else
                    m_effect_param_list[param.m_id] = param;
            }

            /// <summary>
            /// Only replaces an id that AddFXParam already added; an unknown id is ignored.
            /// </summary>
            public void SetFXParam(SSpriteFXParam param)
            {
                if (m_effect_param_list.ContainsKey(param.m_id))
                {
                    m_effect_param_list[param.m_id] = param;
                }
            }

            /// <summary>
            /// Same as the asset-name constructor but takes a texture that is already loaded; it
            /// must not be null, since its size is read immediately.
            /// </summary>
            public SpriteElement( ContentManager content, string id, Texture2D texture, Vector2 pos, Vector2 scale, Vector2 origin,
                                    float rot, Color color, Rectangle src_scissor, SpriteEffects effects, float depth )
            {
                m_additive = false;
                m_dest_rt_dims = new Vector2(0);

                m_visible = true;
                m_brightness = new FloatAnimParam(1.0f);
                m_time_x = 0.0f;

                m_id = id;
                m_texture = texture;
                m_pos = new Vector2AnimParam(pos);
                Vector2 dims = new Vector2(m_texture.Width, m_texture.Height);
                m_dims = new Vector2AnimParam(dims);
                m_scale = new Vector2AnimParam(scale);
                m_origin = new Vector2AnimParam(origin);
                m_rot = new FloatAnimParam(rot);
                m_color = new ColorAnimParam(color);
                m_src_scissor = src_scissor;
                m_effects = effects;
                m_depth = new FloatAnimParam(depth);
                m_snazzy = false;
                m_custom_effect = null;

                m_type = EElementType.SPRITE_ELEMENT;

                m_effect_param_list = new Dictionary<string, SSpriteFXParam>(8);

                Init();
            }

            /// <summary>
            /// Draws from a render target instead of a texture. m_texture is set to null so the
            /// getters and Draw fall through to m_src_rt, whose size becomes the initial dims.
            /// </summary>
            public SpriteElement( ContentManager content, string id, RenderTarget2D target, Vector2 pos, Vector2 scale, Vector2 origin,
                                    float rot, Color color, Rectangle src_scissor, SpriteEffects effects, float depth )
            {
                m_additive = false;
                m_dest_rt_dims = new Vector2(0);

                m_visible = true;
                m_brightness = new FloatAnimParam(1.0f);
                m_time_x = 0.0f;

                m_id = id;
                m_src_rt = target;
                m_texture = null;
                m_pos = new Vector2AnimParam(pos);
                Vector2 dims = new Vector2(m_src_rt.Width, m_src_rt.Height);
                m_dims = new Vector2AnimParam(dims);
                m_scale = new Vector2AnimParam(scale);
                m_origin = new Vector2AnimParam(origin);
                m_rot = new FloatAnimParam(rot);
                m_color = new ColorAnimParam(color);
                m_src_scissor = src_scissor;
                m_effects = effects;
                m_depth = new FloatAnimParam(depth);
                m_snazzy = false;
                m_custom_effect = null;

                m_type = EElementType.SPRITE_ELEMENT;

                m_effect_param_list = new Dictionary<string, SSpriteFXParam>(8);

                Init();
            }
            #endregion

            /// <summary>
            /// Advances the animated parameters once per frame, then recomputes vertex positions,
            /// depth and colour the same way Init does, so animated values reach the vertices.
            /// </summary>
            public override void Update( GameTime time )
            {
                m_pos.Update( time );
                m_scale.Update( time );
                m_dims.Update( time );
                m_origin.Update( time );
                m_rot.Update( time );
                m_color.Update( time );
                m_depth.Update( time );
                // At 60 frames per second with a time scale of 2, m_time_x grows by about 0.033
                // per frame.
                m_time_x += (float)time.ElapsedGameTime.TotalSeconds * m_time_scale;

                Vector2 origin = m_origin.Get();
                Vector2 pos = m_pos.Get();
                if (m_dest_rt_dims.X != 0)
                {
                    pos.Y = m_dest_rt_dims.Y - pos.Y;
                }
                else
                {
                    pos.Y = 720 - pos.Y;
                }

                m_verts[0].Position.X = pos.X + (1.0f - origin.X);
                m_verts[0].Position.Y = pos.Y + (origin.Y);

                m_verts[1].Position.X = pos.X - (origin.X);
                m_verts[1].Position.Y = pos.Y + (origin.Y);

                m_verts[2].Position.X = pos.X + (1.0f - origin.X);
                m_verts[2].Position.Y = pos.Y - (1.0f - origin.Y);

                m_verts[3].Position.X = pos.X - (origin.X);
                m_verts[3].Position.Y = pos.Y - (1.0f - origin.Y);

                m_verts[0].Position.Z = m_verts[1].Position.Z = m_verts[2].Position.Z = m_verts[3].Position.Z = m_depth.Get();

                m_verts[0].Color = m_color.Get() * m_brightness.Get();
                m_verts[1].Color = m_color.Get() * m_brightness.Get();
                m_verts[2].Color = m_color.Get() * m_brightness.Get();
                m_verts[3].Color = m_color.Get() * m_brightness.Get();
            }

            /// <summary>
            /// Shifts both the current position and the animation's destination, so a move in
            /// progress keeps its path, just offset by diff.
            /// </summary>
            public void ApplyPosDiff( Vector2 diff )
            {
                m_pos.SetCurr( m_pos.Get() + diff );
                m_pos.SetDest( m_pos.GetDest() + diff );
            }

            /// <summary>
            /// The effect passed in is used only when no custom effect is set. On that path it must
            /// declare both "Diffuse" and "Transform", since both are set without a null check.
            /// </summary>
            public override void Draw( GraphicsDevice gd, SpriteBatch batch, Effect effect )
            {
                if( !m_visible )
                {
                    return;
                }

                if( m_custom_effect != null )
                {
                    effect = m_custom_effect;
                }

                // Set before the image check, so the blend state changes even when the element
                // ends up drawing nothing.
                gd.BlendState = m_additive ? BlendState.Additive : BlendState.NonPremultiplied;

                // The texture takes priority over the render target; with neither, Draw returns
                // without drawing.
                if( m_custom_effect == null )
                {
                    if( m_texture == null )
                    {
                        if (m_src_rt != null)
                        {
                            effect.Parameters["Diffuse"].SetValue(m_src_rt);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        effect.Parameters["Diffuse"].SetValue(m_texture);
                    }
                }
                else
                {
                    if (m_texture == null)
                    {
                        if (m_src_rt != null)
                        {
                            effect.Parameters["Diffuse"].SetValue(m_src_rt);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // For a texture, Diffuse is set only if the custom effect declares it.
                        if (effect.Parameters["Diffuse"] != null)
                        {
                            effect.Parameters["Diffuse"].SetValue(m_texture);
                        }
                    }
                    // Each stored parameter is pushed to the custom effect by its id, so every id
                    // must name a parameter that effect declares.
                    foreach (SSpriteFXParam param in m_effect_param_list.Values)
                    {
                        switch (param.m_type)
                        {
                            case ESpriteFXParamType.FLOAT:
                                m_custom_effect.Parameters[param.m_id].SetValue((float)param.m_value);
                                break;
                            case ESpriteFXParamType.FLOAT2:
                                m_custom_effect.Parameters[param.m_id].SetValue((Vector2)param.m_value);
                                break;
                            case ESpriteFXParamType.FLOAT3:
                                m_custom_effect.Parameters[param.m_id].SetValue((Vector3)param.m_value);
                                break;
                            case ESpriteFXParamType.FLOAT4:
                                m_custom_effect.Parameters[param.m_id].SetValue((Vector4)param.m_value);
                                break;
                            case ESpriteFXParamType.FLOAT4X4:
                                m_custom_effect.Parameters[param.m_id].SetValue((Matrix)param.m_value);
                                break;
                            case ESpriteFXParamType.TEXTURE2D:
                                m_custom_effect.Parameters[param.m_id].SetValue((Texture2D)param.m_value);
                                break;
                            case ESpriteFXParamType.TEXTURE3D:
                                m_custom_effect.Parameters[param.m_id].SetValue((Texture3D)param.m_value);
                                break;
                        }
                    }
                    // Time is optional, so effects without it still draw.
                    if (m_custom_effect.Parameters["Time"] != null)
                    {
                        m_custom_effect.Parameters["Time"].SetValue(m_time_x);
                    }
                }

                // Converts pixel coordinates to fractions of the viewport size, or of the
                // destination render target's size when one was set.
                Vector3 dimscale = new Vector3(1.0f / gd.Viewport.Width, 1.0f / gd.Viewport.Height, 1.0f);
                if (m_dest_rt_dims.X != 0)
                {
                    dimscale = new Vector3(1.0f / m_dest_rt_dims.X, 1.0f / m_dest_rt_dims.Y, 1.0f);
                }

                Vector2 scale = m_scale.Get();

                // The unit quad is scaled to scale times dims pixels; a 64x32 image at scale (2,1)
                // becomes 128x32.
                Vector2 scalefactors = scale * m_dims.Get();

                // This local holds the element's position, not its origin. After the same Y flip
                // used for the vertices, it becomes the pivot for scaling and rotation.
                Vector2 origin = m_pos.Get();

                Matrix mscale = Matrix.CreateScale(new Vector3(scalefactors.X, scalefactors.Y, 1.0f));

                if (m_dest_rt_dims.X != 0)
                {
                    origin.Y = m_dest_rt_dims.Y - origin.Y;
                }
                else
                {
                    origin.Y = 720 - origin.Y;
                }
                Matrix mtrans = Matrix.CreateTranslation(new Vector3(-origin.X, -origin.Y, 0));
                Matrix mantitrans = Matrix.CreateTranslation(new Vector3(origin.X, origin.Y, 0));

                Matrix mrot = Matrix.CreateRotationZ( m_rot.Get() );

                Matrix mnorm = Matrix.CreateScale(dimscale);

                // With XNA's row-vector matrices the steps apply left to right: move the pivot to
                // zero, scale, rotate, move back, then divide by the target size. For example,
                // with position X 100, origin X 0.5, dims 64, scale 1, no rotation and a 1280-wide
                // viewport, corner X 100.5 becomes 0.5, then 32, then 132, then 0.103.
                Matrix mfinal = Matrix.Identity;
                mfinal = mfinal * mtrans;
                mfinal = mfinal * mscale;
                mfinal = mfinal * mrot;
                mfinal = mfinal * mantitrans;
                mfinal = mfinal * mnorm;

                effect.Parameters["Transform"].SetValue( mfinal );
                // Four strip vertices give Length - 2 = 2 triangles, drawn once for each pass of
                // the current technique.
                foreach( EffectPass pass in effect.CurrentTechnique.Passes )
                {
                    pass.Apply();
                    gd.DrawUserPrimitives<VertexPositionColorTexture>( PrimitiveType.TriangleStrip, m_verts, 0, m_verts.Length - 2 );
                }
            }
    }
}
