/*
 * Stand-in for Microsoft.Xna.Framework.Storage, the Xbox 360 storage devices (hard drive, memory
 * unit). Here the one device is a folder on this machine's disk and a container is a folder in it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string root;

        public StorageDevice(string root)
        {
            this.root = root;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            Task<StorageContainer> task = new Task<StorageContainer>(
                s => new StorageContainer(Path.Combine(root, displayName)), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            task.Start();
            return task;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }
    }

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
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public void Dispose()
        {
        }
    }
}
