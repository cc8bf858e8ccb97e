// Stand-in for XNA's Storage (storage device selector and save containers):
// MonoGame has no Microsoft.Xna.Framework.Storage, so this is a small working
// replacement with only what the game calls.
// - There is one device; the selector completes at once with it.
// - A container is a real folder named by its display name, under the user's
//   local application data folder (created if missing; on Linux this follows
//   XDG_DATA_HOME). Its files are real files, so a save written in one run
//   loads in the next.
// - Every Begin call completes at once; a callback, if given, is invoked
//   before Begin returns.

using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private static readonly StorageDevice s_device = new StorageDevice();

        private StorageDevice()
        {
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(s_device, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)CompletedAsyncResult.GetValue(result, typeof(StorageDevice));
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }
            if ((displayName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) ||
                (displayName == ".") || (displayName == ".."))
            {
                throw new ArgumentException("Not a valid container name: " + displayName, "displayName");
            }
            return CompletedAsyncResult.Complete(displayName, callback, state);
        }

        // Creates the container's folder if it is missing.
        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            string display_name = (string)CompletedAsyncResult.GetValue(result, typeof(string));
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                                    Environment.SpecialFolderOption.Create);
            if (string.IsNullOrEmpty(root))
            {
                throw new IOException("There is no local application data folder.");
            }
            string path = Path.Combine(root, display_name);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer
    {
        private readonly string m_path;

        internal StorageContainer(string path)
        {
            m_path = path;
        }

        public bool FileExists(string file)
        {
            return File.Exists(GetFilePath(file));
        }

        // Read/write access (write only for FileMode.Append), no sharing.
        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(GetFilePath(file), fileMode);
        }

        private string GetFilePath(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("file");
            }
            if (Path.IsPathRooted(file))
            {
                throw new ArgumentException("The file must be a path inside the container: " + file, "file");
            }
            return Path.Combine(m_path, file);
        }
    }

    // An IAsyncResult that is complete when made.
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        private readonly object m_value;
        private readonly object m_state;
        private ManualResetEvent m_wait_handle;

        private CompletedAsyncResult(object value, object state)
        {
            m_value = value;
            m_state = state;
        }

        public static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            CompletedAsyncResult result = new CompletedAsyncResult(value, state);
            if (null != callback)
            {
                callback(result);
            }
            return result;
        }

        public static object GetValue(IAsyncResult result, Type type)
        {
            CompletedAsyncResult completed = result as CompletedAsyncResult;
            if ((null == completed) || !type.IsInstanceOfType(completed.m_value))
            {
                throw new ArgumentException("The result did not come from the matching Begin call.", "result");
            }
            return completed.m_value;
        }

        public object AsyncState
        {
            get
            {
                return m_state;
            }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (null == m_wait_handle)
                {
                    ManualResetEvent wait_handle = new ManualResetEvent(true);
                    if (null != Interlocked.CompareExchange(ref m_wait_handle, wait_handle, null))
                    {
                        wait_handle.Dispose();
                    }
                }
                return m_wait_handle;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                return true;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return true;
            }
        }
    }
}
