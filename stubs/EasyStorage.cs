/*
 * Stand-in for EasyStorage, the save-device library that no package registry serves. One device is
 * offered, this machine's disk: the folder named by the environment variable ROCRIDER_SAVE_DIR, else
 * RocRider under the user's local application data. Each container is a folder in it.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace EasyStorage
{
    public enum Language
    {
        German
    }

    public static class EasyStorageSettings
    {
        /// <summary>The disk device shows no prompts, so it has no text to translate.</summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public enum SaveDeviceEventResponse
    {
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public delegate void FileAction(Stream stream);

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void Save(string containerName, string fileName, FileAction saveAction);
        void Load(string containerName, string fileName, FileAction loadAction);
    }

    public class SharedSaveDevice : GameComponent, IAsyncSaveDevice
    {
        private StorageDevice device;

        public event EventHandler DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public SharedSaveDevice() : base(null)
        {
        }

        public bool IsReady { get { return device != null; } }

        /// <summary>There is one device, so it is selected at once.</summary>
        public void PromptForDevice()
        {
            string root = Environment.GetEnvironmentVariable("ROCRIDER_SAVE_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RocRider");
            device = new StorageDevice(root);
            if (DeviceSelected != null)
                DeviceSelected(this, EventArgs.Empty);
        }

        public bool FileExists(string containerName, string fileName)
        {
            using (StorageContainer container = Open(containerName))
                return container.FileExists(fileName);
        }

        public void Save(string containerName, string fileName, FileAction saveAction)
        {
            using (StorageContainer container = Open(containerName))
            using (Stream stream = container.OpenFile(fileName, FileMode.Create))
                saveAction(stream);
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (StorageContainer container = Open(containerName))
            using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                loadAction(stream);
        }

        private StorageContainer Open(string containerName)
        {
            if (device == null)
                throw new InvalidOperationException("No storage device has been selected.");
            return device.EndOpenContainer(device.BeginOpenContainer(containerName, null, null));
        }
    }
}
