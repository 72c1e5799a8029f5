/*
 * Stores blobs as files in one local directory, which the constructor creates if it is absent.
 * Each key becomes a file named key plus ".blob", and read, write and delete all resolve the path
 * through GetFilePath. Writing replaces an existing file, and deleting a missing key does nothing.
 */
using System.IO;

namespace IXREMEX.ManagementService.Core.BlobStorage
{
    public class LocalFileSystemBlobStorage : IBlobStorage
    {
        private readonly string _locationPath;

        public LocalFileSystemBlobStorage(string localFileBlobStorageLocation)
        {
            _locationPath = localFileBlobStorageLocation;
            if (!Directory.Exists(_locationPath))
            {
                Directory.CreateDirectory(_locationPath);
            }
        }

        public byte[] ReadData(string key)
        {
            return File.ReadAllBytes(GetFilePath(key));
        }

        public void WriteData(string key, byte[] data)
        {
            File.WriteAllBytes(GetFilePath(key), data);
        }

        public void DeleteData(string key)
        {
            var path = GetFilePath(key);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private string GetFilePath(string key)
        {
            // Example: location "data" and key "a1" give "data/a1.blob", with the platform's
            // directory separator.
            return Path.Combine(_locationPath, key + ".blob");
        }
    }
}
