// Stands in for Microsoft.Xna.Framework.Storage, the Xbox 360's storage device: a container is
// a real folder <root>/<titleName>, the root coming from the DANCE_STORAGE_ROOT setting
// (default ~/.local/share/AvatarDance/storage).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string szRoot = Environment.GetEnvironmentVariable("DANCE_STORAGE_ROOT");
            if (string.IsNullOrEmpty(szRoot))
            {
                szRoot = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AvatarDance", "storage");
            }
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(szRoot, titleName)).FullName);
        }
    }

    /// <summary>
    /// Files are written straight into the folder, so disposing has nothing left to commit.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string szPath)
        {
            Path = szPath;
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
