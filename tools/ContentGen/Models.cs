// Writes a Model .xnb: a 2x2x2 cube (-1..1) as one mesh with one part and one bone. Vertices are
// VertexPositionNormalTexture (24), indices 16-bit (36), each face clockwise seen from outside, which is
// XNA's front face. The part's effect is null: the game gives every part its own effect before drawing.
using System.IO;

namespace ContentGen
{
    public static class Models
    {
        static readonly string[] Readers =
        {
            "Microsoft.Xna.Framework.Content.ModelReader",
            "Microsoft.Xna.Framework.Content.StringReader",
            "Microsoft.Xna.Framework.Content.VertexBufferReader",
            "Microsoft.Xna.Framework.Content.IndexBufferReader",
            "Microsoft.Xna.Framework.Content.VertexDeclarationReader",
        };

        public static void Write(string path)
        {
            Xnb.Write(path, Readers, w =>
            {
                w.Write7BitEncodedInt(2);
                w.Write7BitEncodedInt(1);

                // One bone, the root: name, identity transform, no parent, no children.
                w.Write(1u);
                w.Write7BitEncodedInt(2);
                w.Write("Root");
                for (int i = 0; i < 16; i++)
                {
                    w.Write(i % 5 == 0 ? 1f : 0f);
                }
                w.Write((byte)0);
                w.Write(0u);

                // One mesh on bone 0: name, bounding sphere, no tag, one part.
                w.Write(1);
                w.Write7BitEncodedInt(2);
                w.Write("Cube");
                w.Write((byte)1);
                w.Write(0f);
                w.Write(0f);
                w.Write(0f);
                w.Write(1.7320508f);
                w.Write7BitEncodedInt(0);
                w.Write(1);
                w.Write(0);
                w.Write(24);
                w.Write(0);
                w.Write(12);
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                w.Write7BitEncodedInt(0);

                // Root bone 0, no tag.
                w.Write((byte)1);
                w.Write7BitEncodedInt(0);

                WriteVertices(w);
                WriteIndices(w);
            });
        }

        // Shared resource 1: the declaration (stride 32: Position, Normal, TextureCoordinate) and vertices.
        static void WriteVertices(BinaryWriter w)
        {
            w.Write7BitEncodedInt(3);
            w.Write(32);
            w.Write(3);
            WriteElement(w, 0, 2, 0);
            WriteElement(w, 12, 2, 3);
            WriteElement(w, 24, 1, 2);
            w.Write(24u);
            float[][] normals =
            {
                new float[] { 0, 0, 1 }, new float[] { 0, 0, -1 }, new float[] { 1, 0, 0 },
                new float[] { -1, 0, 0 }, new float[] { 0, 1, 0 }, new float[] { 0, -1, 0 },
            };
            float[] su = { -1, -1, 1, 1 };
            float[] sv = { -1, 1, 1, -1 };
            foreach (float[] n in normals)
            {
                // u and v span the face; corners n-u-v, n-u+v, n+u+v, n+u-v run clockwise from outside.
                float[] u = { n[1], n[2], n[0] };
                float[] v = { n[1] * u[2] - n[2] * u[1], n[2] * u[0] - n[0] * u[2], n[0] * u[1] - n[1] * u[0] };
                for (int c = 0; c < 4; c++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        w.Write(n[k] + su[c] * u[k] + sv[c] * v[k]);
                    }
                    w.Write(n[0]);
                    w.Write(n[1]);
                    w.Write(n[2]);
                    w.Write(c == 1 || c == 2 ? 1f : 0f);
                    w.Write(c >= 2 ? 0f : 1f);
                }
            }
        }

        // Shared resource 2: 16-bit indices, two triangles a face.
        static void WriteIndices(BinaryWriter w)
        {
            w.Write7BitEncodedInt(4);
            w.Write(true);
            w.Write(36 * 2);
            for (int f = 0; f < 6; f++)
            {
                foreach (int i in new[] { 0, 1, 2, 0, 2, 3 })
                {
                    w.Write((short)(f * 4 + i));
                }
            }
        }

        static void WriteElement(BinaryWriter w, int offset, int format, int usage)
        {
            w.Write(offset);
            w.Write(format);
            w.Write(usage);
            w.Write(0);
        }
    }
}
