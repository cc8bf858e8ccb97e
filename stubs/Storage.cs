// Stand-in for XNA's Storage (storage device selector and save containers):
// MonoGame has no Microsoft.Xna.Framework.Storage, so this is a small working
// replacement with only what the game calls.
// - There is one device; the selector completes at once with it.
// - A container is a real folder named by its display name, under the user's
//   local application data folder (on Linux this follows XDG_DATA_HOME). Its
//   files are real files, so a save written in one run loads in the next.
//   Each file is written when its stream closes, so disposing a container
//   has nothing left to commit.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private static readonly StorageDevice s_device = new StorageDevice();

        private StorageDevice()
        {
        }

        /// <summary>
        /// Callback and state are ignored here, as in BeginOpenContainer, while XNA calls the
        /// callback once the operation completes.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Task.FromResult(s_device);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Task.FromResult(displayName);
        }

        // Creates the container's folder if it is missing.
        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                                    Environment.SpecialFolderOption.Create);
            string path = Path.Combine(root, ((Task<string>)result).Result);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string m_path;

        internal StorageContainer(string path)
        {
            m_path = path;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(m_path, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(m_path, file), fileMode);
        }

        public void Dispose()
        {
        }
    }
}
