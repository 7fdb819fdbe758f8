// Stand-in for Microsoft.Xna.Framework.Storage, the Xbox save-game storage of XNA 4.0 that MonoGame lacks.
// The one device is a folder under the user's data directory ($XDG_DATA_HOME or ~/.local/share) named
// after the game; each container is a sub-folder of it, and files in it are real files.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string root;

        private StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected { get { return true; } }

        /// <summary>There is one device and nothing to choose: the callback runs before this returns.</summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string title = (Assembly.GetEntryAssembly() ?? typeof(StorageDevice).Assembly).GetName().Name;
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), title);
            return Complete(new StorageDevice(root), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(root, displayName);
            Directory.CreateDirectory(folder);
            return Complete(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult Complete<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream OpenFile(string file, FileMode mode, FileAccess access)
        {
            return File.Open(Path.Combine(folder, file), mode, access);
        }

        public void Dispose()
        {
        }
    }
}
