// Stands in for Microsoft.Xna.Framework.Storage of XNA 4.0, which MonoGame lacks. The device is
// this machine; a container is a folder named after the container, in the user's data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private StorageDevice()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// No selector is shown: the one local device is chosen at once and the callback runs.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), displayName);
            return new CompletedAsyncResult(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedAsyncResult)result).Result;
        }
    }

    /// <summary>
    /// A folder whose files are the container's files. Names may use '\' as separator.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool FileExists(string file)
        {
            return File.Exists(GetPath(file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(GetPath(file), fileMode);
        }

        public Stream CreateFile(string file)
        {
            string path = GetPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public void DeleteFile(string file)
        {
            File.Delete(GetPath(file));
        }

        public void Dispose()
        {
        }

        private string GetPath(string file)
        {
            return Path.Combine(folder, file.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
