/*
 * Abstracts a store of byte arrays that are written, read and deleted under string keys.
 */
namespace IXREMEX.ManagementService.Core.BlobStorage
{
    public interface IBlobStorage
    {
        byte[] ReadData(string key);

        void WriteData(string key, byte[] data);

        void DeleteData(string key);
    }
}
