using System;
using System.Threading.Tasks;
using System.IO;

namespace PELSARA.Abstractions.Data
{
    public interface IAttachmentStorage
    {
        /// <summary>
        /// Read a stream from storage
        /// </summary>
        Stream Read(long attachmentId);

        /// <summary>
        /// Read and  provide a stream to  a zip file that contains many attachments
        /// </summary>
        Stream ReadMany(long[] attachmentIds);

        /// <summary>
        /// Reads an image from storage and resize it
        /// </summary>
        Stream ReadImage(long attachmentId, long width, long height);

        /// <summary>
        /// Create new storage entry
        /// </summary>
        /// <param name="progress">Report progress in terms of value copied to storage</param>
        Task Create(byte[] data, IAttachment properties, IProgress<long> progress);

        /// <summary>
        /// Delete an attachement
        /// </summary>
        void Delete(long attachmentId);

        /// <summary>
        /// Update an existing attachment
        /// </summary>
        /// <param name="progress">Report progress in terms of value copied to storage</param>
        Task Update(long attachmentId, byte[] data, IAttachment properties, IProgress<long> progress);
    }
}
