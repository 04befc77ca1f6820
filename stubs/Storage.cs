// Replacement for Microsoft.Xna.Framework.Storage, the XNA 3.1 storage API: the device is a real
// folder (the user's local application data folder unless a test points RootPath elsewhere) and
// each container a folder inside it, made when opened.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public static string RootPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// Connected while its folder exists.
        /// </summary>
        public bool IsConnected
        {
            get { return Directory.Exists(RootPath); }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The storage device is not connected.");
            }
            return new StorageContainer(System.IO.Path.Combine(RootPath, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; }

        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        /// <summary>
        /// Files are written straight to the folder, so there is nothing left to commit.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
