// Writes placeholder content for AardBloxX: every asset the game loads, as .xnb files,
// into the folder named by the first argument.
using System.IO;

namespace ContentGen
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dir = args[0];
            Directory.CreateDirectory(dir);
            Assets.Write(dir);
            Effects.Write(dir);
        }
    }
}
