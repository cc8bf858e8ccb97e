// Writes the placeholder effects: MonoGame effect files (MGFX version 10, OpenGL profile) inside .xnb
// containers. Each has one technique with one pass, lists every parameter the game sets on it with the
// type it is set with, and draws with one of two small GLSL programs: sprite quads, or meshes and the well.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
    public static class Effects
    {
        const string Reader = "Microsoft.Xna.Framework.Content.EffectReader";

        // Name, program, parameters. Programs: S sprite quad (texel * vertex colour); E the same for the edge
        // effects, whose DiffuseColor is the colour of the edges they would draw, not a tint; M mesh coloured by
        // DiffuseColor (the models carry no vertex colour); W mesh coloured by vertex colour * DiffuseColor
        // (the well, whose empty cells have vertex alpha 0). Clear pixels are discarded, so that they leave the
        // depth buffer alone: empty well cells hide nothing. Where DiffuseColor is listed the pixel colour is
        // also multiplied by it; it starts as (1,1,1,1).
        // Types: f float, f2/f3/f4 floatN, m float4x4, t2 Texture2D, t3 Texture3D.
        const string Plain = "Diffuse:t2 Transform:m";
        const string Fx = "Diffuse:t2 Time:f Transform:m";
        const string Lit = "Scale:f4 Diffuse:t2 Transform:m DiffuseColor:f4 AmbientColor:f4 LightPosition:f3";
        const string Wall = Lit + " Normal:t2 EdgeMap:t2 WipeMap:t2 ViewPosition:f4 matWorldView:m matView:m"
            + " Time:f FeedbackScale:f";

        static readonly string[] Table =
        {
            "sprite S " + Plain,
            "titleedge E " + Fx + " DiffuseColor:f4",
            "pieceedge E " + Fx + " DiffuseColor:f4",
            "hblur S " + Fx + " Dimensions:f2",
            "vblur S " + Fx + " Dimensions:f2",
            "wobbly S " + Fx + " CosAmount:f CosWidth:f CosWavelength:f CosBottomTop:f2 NoiseAmount:f"
                + " NoiseScrollSpeed:f3 NoiseUVTile:f3 NoiseScale:f2 NoiseBottomTop:f2 Noise:t3",
            "rotozoom S " + Fx,
            "noisysprite S " + Fx + " NoiseScrollSpeed:f3 NoiseUVTile:f3 NoiseScale:f2 NoiseBottomTop:f2"
                + " NoiseBottomCutoff:f Noise:t3 NoiseAtten:t2",
            "visualizer S " + Fx + " Tile:f2 Palette:t2",
            "lutsprite S " + Fx + " LutMap:t2",
            "blender S " + Fx + " Texture0:t2 Texture1:t2 EdgeScale:f InvertScale:f FirstScale:f SecondScale:f"
                + " LayerSeparation:f2",
            "tunnel S " + Fx + " DiffuseColor:f4",
            "dirt M " + Lit + " matWorldView:m matView:m",
            "ubertitleblock M " + Lit + " ZWrite:f Time:f Normal:t2 EdgeMap:t2 WipeMap:t2",
            "gbmspiece M " + Lit + " Normal:t2 EdgeMap:t2 WipeMap:t2 matWorldView:m matView:m Time:f FeedbackScale:f",
            "gbmswellblock W " + Wall + " WellDepth:f",
            "wirewell W " + Wall + " AlphaScale:f",
            "tilemap S " + Plain,
            "uberpiece S " + Plain,
            "ubertitlez S " + Plain,
            "ubertorus S " + Plain,
            "uberwellblock S " + Plain,
            "wellblock S " + Plain,
            "wellpiece S " + Plain,
            "zclear S " + Plain,
            "zset S " + Plain,
        };

        // Vertex shader. Transform arrives as four vec4s, the columns of the XNA (row-vector) matrix, so
        // mul(p, Transform) is four dot products. Sprite quads come out of Transform in 0..1 (y up, z depth).
        // The last three lines are MonoGame's posFixup (flip y inside render targets, half pixel, depth range).
        const string VertexSource = """
            #ifdef GL_ES
            precision highp float;
            #endif
            #ifdef MESH
            uniform vec4 vs_uniforms_vec4[5];
            #else
            uniform vec4 vs_uniforms_vec4[4];
            #endif
            uniform vec4 posFixup;
            attribute vec4 vs_v0;
            attribute vec4 vs_v1;
            attribute vec4 vs_v2;
            varying vec4 vColor;
            varying vec2 vTexCoord;
            void main()
            {
            #ifdef MESH
                vec4 p = vec4(vs_v0.xyz * vs_uniforms_vec4[4].xyz, 1.0);
            #else
                vec4 p = vs_v0;
            #endif
                vec4 q = vec4(dot(p, vs_uniforms_vec4[0]), dot(p, vs_uniforms_vec4[1]),
                    dot(p, vs_uniforms_vec4[2]), dot(p, vs_uniforms_vec4[3]));
            #ifdef MESH
                gl_Position = q;
            #else
                gl_Position = vec4(q.xy * 2.0 - 1.0, q.z, 1.0);
            #endif
            #ifdef VERTEX_COLOR
                vColor = vs_v1;
            #else
                vColor = vec4(1.0);
            #endif
                vTexCoord = vs_v2.xy;
                gl_Position.y = gl_Position.y * posFixup.y;
                gl_Position.xy += posFixup.zw * gl_Position.ww;
                gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
            }

            """;

        const string PixelSource = """
            #ifdef GL_ES
            precision mediump float;
            #endif
            uniform sampler2D ps_s0;
            #ifdef DIFFUSE_COLOR
            uniform vec4 ps_uniforms_vec4[1];
            #endif
            varying vec4 vColor;
            varying vec2 vTexCoord;
            void main()
            {
                gl_FragColor = texture2D(ps_s0, vTexCoord) * vColor;
            #ifdef DIFFUSE_COLOR
                gl_FragColor *= ps_uniforms_vec4[0];
            #endif
                if (gl_FragColor.a == 0.0)
                {
                    discard;
                }
            }

            """;

        public static void Write(string dir)
        {
            foreach (string row in Table)
            {
                string[] f = row.Split(' ');
                byte[] mgfx = Build(f[0], f[1], f[2..]);
                Xnb.Write(Path.Combine(dir, f[0] + ".xnb"), Reader, w => { w.Write(mgfx.Length); w.Write(mgfx); });
            }
        }

        static byte[] Build(string name, string program, string[] parameters)
        {
            var names = new List<string>();
            var types = new List<string>();
            foreach (string p in parameters)
            {
                string[] nt = p.Split(':');
                names.Add(nt[0]);
                types.Add(nt[1]);
            }
            bool mesh = program != "S" && program != "E";
            int transform = names.IndexOf("Transform");
            int colour = program == "E" ? -1 : names.IndexOf("DiffuseColor");

            var body = new MemoryStream();
            var w = new BinaryWriter(body, Encoding.UTF8);

            // Constant buffers: the vertex shader's (Transform, then Scale for meshes) and the pixel shader's.
            w.Write(colour >= 0 ? 2 : 1);
            if (mesh)
            {
                WriteBuffer(w, "vs_uniforms_vec4", 80, new[] { transform, names.IndexOf("Scale") }, new[] { 0, 64 });
            }
            else
            {
                WriteBuffer(w, "vs_uniforms_vec4", 64, new[] { transform }, new[] { 0 });
            }
            if (colour >= 0)
            {
                WriteBuffer(w, "ps_uniforms_vec4", 16, new[] { colour }, new[] { 0 });
            }

            // Shaders: 0 vertex, 1 pixel (sampler ps_s0 reads Diffuse on texture slot 0). MonoGame links one GL
            // program per distinct pair of shader texts and reads the attribute locations into the Shader objects
            // of the first effect only, so the effect's name in a comment keeps each effect's text distinct.
            w.Write(2);
            string defines = "// " + name + "\n" + (mesh ? "#define MESH\n" : "")
                + (program != "M" ? "#define VERTEX_COLOR\n" : "");
            WriteShader(w, true, defines + VertexSource, -1, new byte[] { 0 });
            WriteShader(w, false, (colour >= 0 ? "#define DIFFUSE_COLOR\n" : "") + PixelSource,
                names.IndexOf("Diffuse"), colour >= 0 ? new byte[] { 1 } : new byte[0]);

            // Parameters: class, type, name, semantic, annotations, rows, columns, elements, members, data.
            w.Write(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                string t = types[i];
                int cls = t == "f" ? 0 : t == "m" ? 2 : t[0] == 't' ? 3 : 1;
                int rows = t == "m" ? 4 : t[0] == 't' ? 0 : 1;
                int columns = t == "m" ? 4 : t == "f" ? 1 : t[1] - '0';
                w.Write((byte)cls);
                w.Write((byte)(t == "t2" ? 7 : t == "t3" ? 8 : 3));
                w.Write(names[i]);
                w.Write("");
                w.Write(0);
                w.Write((byte)rows);
                w.Write((byte)columns);
                w.Write(0);
                w.Write(0);
                for (int k = 0; k < rows * columns; k++)
                {
                    // Matrices start as identity, float4s (DiffuseColor, Scale, ...) as (1,1,1,1).
                    w.Write(t == "m" ? (k % 5 == 0 ? 1f : 0f) : t == "f4" ? 1f : 0f);
                }
            }

            // One technique with one pass, no render states of its own.
            w.Write(1);
            w.Write("Main");
            w.Write(0);
            w.Write(1);
            w.Write("P0");
            w.Write(0);
            w.Write(0);
            w.Write(1);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Flush();

            // Header: signature, version, profile (0 = OpenGL), and a key MonoGame caches the parsed effect by.
            byte[] data = body.ToArray();
            uint key = 2166136261;
            foreach (byte b in data)
            {
                key = (key ^ b) * 16777619;
            }
            var result = new MemoryStream();
            var h = new BinaryWriter(result);
            h.Write(Encoding.ASCII.GetBytes("MGFX"));
            h.Write((byte)10);
            h.Write((byte)0);
            h.Write(key);
            h.Write(data);
            h.Flush();
            return result.ToArray();
        }

        static void WriteBuffer(BinaryWriter w, string name, int size, int[] parameters, int[] offsets)
        {
            w.Write(name);
            w.Write((short)size);
            w.Write(parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
            {
                w.Write(parameters[i]);
                w.Write((ushort)offsets[i]);
            }
        }

        static void WriteShader(BinaryWriter w, bool vertex, string glsl, int sampler, byte[] buffers)
        {
            byte[] code = Encoding.ASCII.GetBytes(glsl);
            w.Write(vertex);
            w.Write(code.Length);
            w.Write(code);
            w.Write((byte)(sampler >= 0 ? 1 : 0));
            if (sampler >= 0)
            {
                // 2D sampler, texture slot 0, sampler slot 0, no sampler state of its own.
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(false);
                w.Write("ps_s0");
                w.Write((byte)sampler);
            }
            w.Write((byte)buffers.Length);
            w.Write(buffers);
            // Vertex inputs: POSITION0, COLOR0, TEXCOORD0 (usage, index; GL finds the locations at link time).
            string[] attributes = vertex ? new[] { "vs_v0", "vs_v1", "vs_v2" } : new string[0];
            w.Write((byte)attributes.Length);
            for (int i = 0; i < attributes.Length; i++)
            {
                w.Write(attributes[i]);
                w.Write((byte)i);
                w.Write((byte)0);
                w.Write((short)0);
            }
        }
    }
}
