// Writes every asset named in assets.txt (beside the generator's assembly): textures, fonts, sounds,
// songs, models and the video, as placeholder .xnb files.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace ContentGen
{
    /// <summary>
    /// Reads assets.txt from the generator's own directory one line at a time and writes one .xnb
    /// into dir for each line, named by the second field. The first field picks the writer, and the
    /// remaining fields give sizes and hex colours. Texture rows are built here with Fill or
    /// BlockMap, while fonts and models are passed to Fonts and Models, which reuse WriteTexture
    /// and Xnb.Write. Blank lines and lines starting with # are skipped. An unknown type throws
    /// InvalidDataException after the earlier lines' files have already been written.
    /// </summary>
    public static class Assets
    {
        const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader";

        public static void Write(string dir)
        {
            string home = AppContext.BaseDirectory;
            foreach (string line in File.ReadAllLines(Path.Combine(home, "assets.txt")))
            {
                string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // RemoveEmptyEntries makes a line of only spaces count as blank, and runs of
                // spaces between fields count as one.
                if (f.Length == 0 || f[0].StartsWith("#"))
                {
                    continue;
                }
                string path = Path.Combine(dir, f[1] + ".xnb");
                switch (f[0])
                {
                    case "Texture2D":
                    case "BlockMap":
                    {
                        int width = Int(f[2]);
                        int height = Int(f[3]);
                        // For example, "Texture2D name 4 2 FF0000FF" gives 8 pixels, so 32 bytes,
                        // each pixel being the hex bytes in R, G, B, A order.
                        byte[] rgba = f[0] == "BlockMap" ? BlockMap(width, height, Rgba(f[4])) : Fill(width * height, Rgba(f[4]));
                        Xnb.Write(path, Texture2DReader, w => WriteTexture(w, rgba, width, height));
                        break;
                    }
                    case "Texture3D":
                        WriteTexture3D(path, Int(f[2]), Rgba(f[3]));
                        break;
                    case "SpriteFont":
                        Fonts.Write(path, Int(f[2]));
                        break;
                    case "SoundEffect":
                        WriteSoundEffect(path);
                        break;
                    case "Song":
                        // Needs silence.ogg beside the assembly; it is copied next to the .xnb
                        // under the asset's name.
                        WriteSong(path, f[1], Path.Combine(home, "silence.ogg"), Path.Combine(dir, f[1] + ".ogg"));
                        break;
                    case "Model":
                        Models.Write(path);
                        break;
                    case "Video":
                        Xnb.Write(path, "Microsoft.Xna.Framework.Media.VideoReader, AardBloxX", w =>
                        {
                            w.Write(Int(f[2]));
                            w.Write(Int(f[3]));
                            // The invariant culture makes "1.5" parse with a dot whatever the
                            // machine's locale.
                            w.Write(float.Parse(f[4], CultureInfo.InvariantCulture));
                        });
                        break;
                    default:
                        throw new InvalidDataException("assets.txt: unknown type " + f[0]);
                }
            }
        }

        // Texture2DReader's body: format Color, width, height, one level of RGBA bytes.
        public static void WriteTexture(BinaryWriter w, byte[] rgba, int width, int height)
        {
            w.Write(0);
            w.Write(width);
            w.Write(height);
            // The level count is 1, followed by that level's byte size, which is width*height*4.
            w.Write(1);
            w.Write(rgba.Length);
            w.Write(rgba);
        }

        static void WriteTexture3D(string path, int size, byte[] colour)
        {
            Xnb.Write(path, "Microsoft.Xna.Framework.Content.Texture3DReader", w =>
            {
                byte[] rgba = Fill(size * size * size, colour);
                w.Write(0);
                w.Write(size);
                w.Write(size);
                w.Write(size);
                w.Write(1);
                w.Write(rgba.Length);
                w.Write(rgba);
            });
        }

        // A checker of 2x2 cells in the colour, some cells grey (64,64,64,255), the rest clear.
        static byte[] BlockMap(int width, int height, byte[] colour)
        {
            byte[] grey = { 64, 64, 64, 255 };
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Cells are 2x2 pixels, and only cells whose column and row indices sum to an
                    // even number are painted. For example, pixel (2,2) is in cell (1,1): 1+1 is
                    // even, column 1%3 is 1 and row 1 is odd, so it is grey.
                    if ((x / 2 + y / 2) % 2 == 0)
                    {
                        byte[] c = (x / 2) % 3 == 1 && (y / 2) % 2 == 1 ? grey : colour;
                        Array.Copy(c, 0, rgba, (y * width + x) * 4, 4);
                    }
                }
            }
            return rgba;
        }

        // PCM, 16 bits, mono, 22050 Hz: a WAVEFORMATEX header, the samples, the loop and the length.
        static void WriteSoundEffect(string path)
        {
            const int Rate = 22050;
            // 2205 samples, which is a tenth of a second.
            const int Samples = Rate / 10;
            Xnb.Write(path, "Microsoft.Xna.Framework.Content.SoundEffectReader", w =>
            {
                // The WAVEFORMATEX size (18), then PCM tag 1, one channel, the rate, 44100 bytes
                // per second, block align 2, 16 bits and no extra bytes.
                w.Write(18);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(Rate);
                w.Write(Rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                w.Write(Samples * 2);
                // Zeroed samples, so the sound is silent.
                w.Write(new byte[Samples * 2]);
                // The loop starts at 0 and spans all 2205 samples, and the duration is 100 ms,
                // which matches 2205/22050 s.
                w.Write(0);
                w.Write(Samples);
                w.Write(100);
            });
        }

        // SongReader: the audio file's path relative to the .xnb, then the length in ms as an Int32 object.
        static void WriteSong(string path, string name, string ogg, string copy)
        {
            File.Copy(ogg, copy, true);
            string[] readers = { "Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader" };
            Xnb.Write(path, readers, w =>
            {
                // No shared resources, then the primary object tagged with reader 1.
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                w.Write(name + ".ogg");
                // Reader 2 tags the boxed Int32 length: 1000 ms.
                w.Write7BitEncodedInt(2);
                w.Write(1000);
            });
        }

        static byte[] Fill(int pixels, byte[] colour)
        {
            byte[] rgba = new byte[pixels * 4];
            // The colour's four bytes are read as one uint and stamped into each pixel; the cast
            // and BitConverter use the same byte order, so each pixel keeps R, G, B, A. Fewer than
            // 4 colour bytes throws.
            MemoryMarshal.Cast<byte, uint>(rgba.AsSpan()).Fill(BitConverter.ToUInt32(colour));
            return rgba;
        }

        static byte[] Rgba(string hex)
        {
            // "FF00FF80" gives {255,0,255,128}; odd lengths or non-hex characters throw
            // FormatException.
            return Convert.FromHexString(hex);
        }

        static int Int(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
