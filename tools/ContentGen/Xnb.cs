// Writes the .xnb container that MonoGame's ContentManager reads: the header, the table of
// content type readers, then the asset itself.
using System;
using System.IO;
using System.Text;

namespace ContentGen
{
    public static class Xnb
    {
        // One asset, read by a single reader, with no shared resources.
        public static void Write(string path, string reader, Action<BinaryWriter> asset)
        {
            Write(path, new[] { reader }, w => { w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(1); asset(w); });
        }

        // body writes the shared resource count, the primary asset's reader index (1-based) and what follows.
        public static void Write(string path, string[] readers, Action<BinaryWriter> body)
        {
            var data = new MemoryStream();
            var w = new BinaryWriter(data, Encoding.UTF8);
            w.Write7BitEncodedInt(readers.Length);
            foreach (string r in readers)
            {
                w.Write(r);
                w.Write(0);
            }
            body(w);
            w.Flush();

            using var file = new BinaryWriter(File.Create(path));
            file.Write(Encoding.ASCII.GetBytes("XNBd"));
            file.Write((byte)5);
            file.Write((byte)0);
            file.Write((uint)(10 + data.Length));
            data.WriteTo(file.BaseStream);
        }
    }
}
