// Works around a slip in MonoGame DesktopGL 3.8.3 (MonoGame issue 5455): it calls glClearDepth, which takes a
// double, through a delegate that passes a float. On arm64 every depth clear then writes about 0, so no depth
// test passes and nothing that tests depth is drawn. Once the device exists, this points MonoGame's ClearDepth
// at glClearDepthf, which takes the float.
using System;
using System.Reflection;

namespace Microsoft.Xna.Framework
{
    public static class ClearDepthFix
    {
        public static void Apply(object sender, EventArgs e)
        {
            Type gl = typeof(Game).Assembly.GetType("MonoGame.OpenGL.GL");
            FieldInfo field = gl.GetField("ClearDepth", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo load = gl.GetMethod("LoadFunction", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(field.FieldType);
            object clear_depth = load.Invoke(null, new object[] { "glClearDepthf", false });
            if (clear_depth != null)
            {
                field.SetValue(null, clear_depth);
            }
        }
    }
}
