// Writes a SpriteFont .xnb: the characters 0x20-0x7E of DejaVu Sans rendered at a pixel height into one
// texture, white with the coverage in alpha (not premultiplied: the game draws text with
// BlendState.NonPremultiplied), and '?' as the default character.
using System;
using System.IO;
using static StbTrueTypeSharp.StbTrueType;

namespace ContentGen
{
    /// <summary>
    /// Renders printable ASCII from the font file at a given pixel height and packs the glyphs into
    /// a 512-wide atlas, wrapping to new rows as needed. The font is loaded once and cached in
    /// s_font, so each size asked for by assets.txt reuses it. The coverage is then widened to
    /// white RGBA and written as the texture. Next come the glyph rectangles in the atlas, each
    /// glyph's crop relative to the line top, the character list, line spacing, per-glyph bearings
    /// and the default character.
    /// </summary>
    public static class Fonts
    {
        const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        const char First = ' ';
        const char Last = '~';
        const int AtlasWidth = 512;

        static stbtt_fontinfo s_font;

        static readonly string[] Readers =
        {
            "Microsoft.Xna.Framework.Content.SpriteFontReader",
            "Microsoft.Xna.Framework.Content.Texture2DReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]",
            "Microsoft.Xna.Framework.Content.RectangleReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib]]",
            "Microsoft.Xna.Framework.Content.CharReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]",
            "Microsoft.Xna.Framework.Content.Vector3Reader",
        };

        public static unsafe void Write(string path, int pixels)
        {
            // Offset 0 selects the first font in the file.
            s_font ??= CreateFont(File.ReadAllBytes(FontFile), 0);
            float scale = stbtt_ScaleForPixelHeight(s_font, pixels);
            int ascent, descent, gap;
            stbtt_GetFontVMetrics(s_font, &ascent, &descent, &gap);
            int baseline = (int)MathF.Round(ascent * scale);
            // stb's descent is negative, so this is the full line height. For example, with ascent
            // 800, descent -200, gap 0 and scale 0.02, baseline is 16 and lineSpacing is 20.
            int lineSpacing = (int)MathF.Round((ascent - descent + gap) * scale);
            // 95 characters, from ' ' to '~'.
            int count = Last - First + 1;

            // Lay the glyphs out in rows, one pixel apart.
            int[] box = new int[count * 4];
            // place holds each glyph's atlas x,y; box holds its x0,y0 offset from the pen and
            // baseline, then width and height.
            int[] place = new int[count * 2];
            float[] advance = new float[count];
            int x = 1;
            int y = 1;
            int row = 0;
            for (int i = 0; i < count; i++)
            {
                int x0, y0, x1, y1, adv, lsb;
                stbtt_GetCodepointBitmapBox(s_font, First + i, scale, scale, &x0, &y0, &x1, &y1);
                stbtt_GetCodepointHMetrics(s_font, First + i, &adv, &lsb);
                // Wraps when the glyph plus its one-pixel gap would pass the atlas edge; the next
                // row starts below the tallest glyph so far.
                if (x + x1 - x0 + 1 > AtlasWidth)
                {
                    x = 1;
                    y += row + 1;
                    row = 0;
                }
                box[i * 4] = x0;
                box[i * 4 + 1] = y0;
                box[i * 4 + 2] = x1 - x0;
                box[i * 4 + 3] = y1 - y0;
                place[i * 2] = x;
                place[i * 2 + 1] = y;
                // Advance is kept as unrounded pixels for the kerning's right bearing.
                advance[i] = adv * scale;
                x += x1 - x0 + 1;
                row = Math.Max(row, y1 - y0);
            }
            // The last row's top, its tallest glyph, and a one-pixel bottom margin.
            int height = y + row + 1;

            byte[] alpha = new byte[AtlasWidth * height];
            fixed (byte* a = alpha)
            {
                for (int i = 0; i < count; i++)
                {
                    // Points at the glyph's slot; stride AtlasWidth makes stb draw straight into
                    // the atlas.
                    byte* at = a + place[i * 2 + 1] * AtlasWidth + place[i * 2];
                    stbtt_MakeCodepointBitmap(s_font, at, box[i * 4 + 2], box[i * 4 + 3], AtlasWidth, scale, scale, First + i);
                }
            }
            byte[] rgba = new byte[alpha.Length * 4];
            for (int i = 0; i < alpha.Length; i++)
            {
                rgba[i * 4] = 255;
                rgba[i * 4 + 1] = 255;
                rgba[i * 4 + 2] = 255;
                rgba[i * 4 + 3] = alpha[i];
            }

            Xnb.Write(path, Readers, w =>
            {
                // No shared resources, object of reader 1 (SpriteFontReader), then its texture
                // tagged with reader 2.
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                Assets.WriteTexture(w, rgba, AtlasWidth, height);
                w.Write7BitEncodedInt(3);
                w.Write(count);
                for (int i = 0; i < count; i++)
                {
                    WriteRect(w, place[i * 2], place[i * 2 + 1], box[i * 4 + 2], box[i * 4 + 3]);
                }
                w.Write7BitEncodedInt(3);
                w.Write(count);
                for (int i = 0; i < count; i++)
                {
                    // Crop y is baseline + y0, where y0 is negative above the baseline. For
                    // example, with baseline 16 and y0 -12, the glyph's top sits 4 pixels below
                    // the line top.
                    WriteRect(w, 0, baseline + box[i * 4 + 1], box[i * 4 + 2], box[i * 4 + 3]);
                }
                w.Write7BitEncodedInt(5);
                w.Write(count);
                for (int i = 0; i < count; i++)
                {
                    w.Write((char)(First + i));
                }
                w.Write(lineSpacing);
                // Zero extra spacing between characters.
                w.Write(0f);
                w.Write7BitEncodedInt(7);
                w.Write(count);
                for (int i = 0; i < count; i++)
                {
                    w.Write((float)box[i * 4]);
                    w.Write((float)box[i * 4 + 2]);
                    // Left bearing, width, and right bearing sum to the advance: with advance 9.6,
                    // x0 1 and width 7, the right bearing is 1.6.
                    w.Write(advance[i] - box[i * 4] - box[i * 4 + 2]);
                }
                // true announces that a default character follows; '?' is drawn for characters
                // outside the list.
                w.Write(true);
                w.Write('?');
            });
        }

        static void WriteRect(BinaryWriter w, int x, int y, int width, int height)
        {
            w.Write(x);
            w.Write(y);
            w.Write(width);
            w.Write(height);
        }
    }
}
